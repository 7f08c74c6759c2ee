/*
 * Drives a device over an RS-232 serial port from one window. A toggle button opens or closes the
 * port chosen in the combo box. The other buttons read the configuration or reports into a file,
 * write a configuration file back, or send a firmware image to the main or the slave unit. Each
 * transfer goes through the Konfiguracja, Raporty or Bootloader helper, which receives the same
 * port, progress bar and status label by reference. Each returns 0 on success, and the click
 * handlers turn that into a success or failure message.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using RENTEVIA.Lang;

namespace RENTEVIA
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// This one port object serves every transfer. It is opened and closed only by the connect
        /// button.
        /// </summary>
        internal SerialPort PortRS232 = new SerialPort();
        private Konfiguracja konfiguracja = new Konfiguracja();
        private Raporty raporty = new Raporty();
        private Bootloader bootloader = new Bootloader();

        public Form1()
        {
            InitializeComponent();
            // The port list is filled once, so a port plugged in later appears only after a
            // restart. A name can also be typed, because the combo box stays editable.
            comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
            saveFileDialog2.Title = langres.ExportRaportow;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            SplashScr splash = new SplashScr();
            splash.Show();
            // DoEvents lets the splash paint before Sleep blocks the UI thread for two seconds.
            Application.DoEvents();
            Thread.Sleep(2000);
            splash.Close();
        }

        private void buttonPolacz_Click(object sender, EventArgs e)
        {
            // A click on an open port closes it and resets the button and status texts.
            if (PortRS232.IsOpen)
            {
                PortRS232.Close();
                buttonPolacz.Text = langres.Polacz;
                toolStripStatusLabel1.Text = langres.NiePolaczony;
                return;
            }
            if (comboBoxPort.Text == "")
            {
                MessageBox.Show(langres.NieWybranoPortu);
                return;
            }
            PortRS232.PortName = comboBoxPort.Text;
            try
            {
                PortRS232.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            buttonPolacz.Text = langres.Rozlacz;
            toolStripStatusLabel1.Text = langres.Polaczono;
        }

        internal int CzytajKonfig(string fileName)
        {
            byte[] byteArrayy = new byte[konfiguracja.get_data_size()];
            long bufSize = byteArrayy.Length;
            int rc = konfiguracja.Konfig_czytaj(ref PortRS232, ref byteArrayy, ref bufSize, ref toolStripProgressBar1, ref toolStripStatusLabel1);
            // The file is written only when the read returns 0, so a failed read leaves any
            // existing file unchanged.
            if (rc == 0) File.WriteAllBytes(fileName, byteArrayy);
            return rc;
        }

        internal int ZapiszKonfig(string fileName, int command)
        {
            // The whole file is sent as read, with no check of its size against the configuration
            // size.
            byte[] byteArrayy = File.ReadAllBytes(fileName);
            return konfiguracja.Konfig_zapisz(ref PortRS232, ref byteArrayy, ref toolStripProgressBar1, ref toolStripStatusLabel1, command);
        }

        internal int CzytajRaporty(string fileName)
        {
            byte[] byteArrayy = new byte[raporty.get_data_size()];
            long bufSize = byteArrayy.Length;
            int rc = raporty.Raporty_czytaj(ref PortRS232, ref byteArrayy, ref bufSize, ref toolStripProgressBar1, ref toolStripStatusLabel1);
            if (rc == 0) File.WriteAllBytes(fileName, byteArrayy);
            return rc;
        }

        internal int WymianaFW(string fileName, bool slave)
        {
            byte[] byteArrayy;
            long bufSize;
            bootloader.LoadHexBin(fileName, out byteArrayy, out bufSize);
            // LoadHexBin reports failure with a null array. Returning -1 makes the caller show the
            // failure message.
            if (byteArrayy == null) return -1;
            // Files ending in ".she" are sent as they are. Any other file is encrypted first and
            // bufSize is set to the encrypted length. The comparison is case-sensitive, so ".SHE"
            // is encrypted too.
            if (Path.GetExtension(fileName) != ".she")
            {
                byte[] encyptarray;
                bootloader.szyfrowanie(ref byteArrayy, out encyptarray, ref bufSize);
                byteArrayy = encyptarray;
                bufSize = encyptarray.Length;
            }
            if (slave)
                return bootloader.FlashWriteSlave(ref PortRS232, ref byteArrayy, ref bufSize, ref toolStripProgressBar1, ref toolStripStatusLabel1);
            return bootloader.FlashWrite(ref PortRS232, ref byteArrayy, ref bufSize, ref toolStripProgressBar1, ref toolStripStatusLabel1);
        }

        private void buttonOdczytCfg_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
            MessageBox.Show(CzytajKonfig(saveFileDialog1.FileName) == 0 ? langres.OdczytCfgOK : langres.OdczytCfgBlad);
        }

        private void buttonZapisCfg_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            // The ADMINISTRATOR button shares this handler and passes command 1, while the normal
            // write passes 0.
            MessageBox.Show(ZapiszKonfig(openFileDialog1.FileName, sender == buttonAdministrator ? 1 : 0) == 0 ? langres.ZapisCfgOK : langres.ZapisCfgBlad);
        }

        private void buttonRaporty_Click(object sender, EventArgs e)
        {
            if (saveFileDialog2.ShowDialog() != DialogResult.OK) return;
            MessageBox.Show(CzytajRaporty(saveFileDialog2.FileName) == 0 ? langres.OdczytRaportowOK : langres.OdczytRaportowBlad);
        }

        private void buttonFW_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            // Both firmware buttons share this handler. Only buttonFW2 targets the slave unit.
            if (sender == buttonFW2)
                MessageBox.Show(WymianaFW(openFileDialog1.FileName, true) == 0 ? langres.WymianaFW2Sukces : langres.WymianaFW2Blad);
            else
                MessageBox.Show(WymianaFW(openFileDialog1.FileName, false) == 0 ? langres.WymianaFWSukces : langres.WymianaFWBlad);
        }
    }
}
