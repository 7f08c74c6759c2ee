/*
 * Reads a report area of 8000 records of 8 bytes, 64000 bytes in all, over a serial port while
 * updating a progress bar and label. After a daj_raporty command the bytes stream in, each within
 * 100 ms. A checksum byte follows, expected to equal their sum plus 2, modulo 256. Only a matching
 * checksum makes it send ack_raporty.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace RENTEVIA
{
	class Raporty
    {
        private int record_size_bytes;
        private int record_count;
        private int data_size_in_bytes;

        public Raporty()
        {
            record_size_bytes = 8;
            record_count = 8000;
            data_size_in_bytes = record_size_bytes * record_count;

        }

        public int get_data_size()
        {
            return data_size_in_bytes;
        }

        public int get_record_count()
        {
            return record_count;
        }

        private void rs232_write(ref SerialPort PortRS232, byte data)
        {
            Byte[] bytes = new Byte[1];
            bytes[0] = data;
            PortRS232.Write(bytes, 0, 1);
        }

        private int rs232_read(ref SerialPort PortRS232, ref Byte[] response)
        {
            int i = 0;
            while (i < response.Length)
            {
                try
                {
                    response[i] = (byte)PortRS232.ReadByte();
                }
                catch (Exception)
                {
                    return -1;   // Break from the loop because the port has been closed.
                }
                i++;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on a full read with a matching checksum, -1 on a closed port or any timeout,
        /// and -2 on a checksum mismatch. byteArrayy must hold at least 64000 bytes.
        /// </summary>
        public int Raporty_czytaj(ref SerialPort PortRS232, ref Byte[] byteArrayy, ref long bufSize, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status)
        {
            Byte[] response = new Byte[1];
            int rc;
            if (!PortRS232.IsOpen) return -1;
            PortRS232.DiscardInBuffer();
            PortRS232.ReadTimeout = 100;
            progres.Minimum = 0;
            progres.Value = 0;
            progres.Maximum = data_size_in_bytes;
            status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
            status.PerformClick();
            int i = 0;
            byte checksum = 0;
            PortRS232.Write("daj_raporty");
            while (i < data_size_in_bytes)
            {
                if (rs232_read(ref PortRS232, ref response) == 0)
                {
                    byteArrayy[i] = response[0];
                    checksum = (byte)(checksum + response[0]);
                    progres.Value = progres.Value + 1;
                    status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
                    status.PerformClick();
                    i++;
                }
                else
                {
                    break;
                }
            }
            if (i == data_size_in_bytes)
                rc = 0;
            else
                rc = -1;

            checksum = (byte)(checksum + 2);
            // The checksum byte is read only after a complete block, because && skips the read
            // when rc is already -1.
            if (rc == 0 && rs232_read(ref PortRS232, ref response) == 0)
            {
                if (response[0] == checksum)
                    rc = 0;
                else
                    rc = -2;
            }
            else
                rc = -1;

            if (rc == 0)
            {
                // Sent only on success, so after a failed read the device gets no acknowledgement.
                PortRS232.Write("ack_raporty");
            }
            PortRS232.ReadTimeout = 0;
            return rc;
        }
    }
}
