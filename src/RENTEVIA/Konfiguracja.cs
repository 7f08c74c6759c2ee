/*
 * Reads and writes a fixed 1024-byte configuration block over a serial port, showing progress on a
 * tool strip bar and label. Both transfers discard pending input, set a 100 ms read timeout and
 * send a text command. Both leave ReadTimeout at 0 when they finish past the port check. Reading
 * takes the bytes as a stream and checks a trailing checksum; writing sends one byte for each 33
 * from the device.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace RENTEVIA
{
    class Konfiguracja
    {
        /// <summary>
        /// Block length for both directions and the progress maximum; callers get it through
        /// get_data_size to size buffers.
        /// </summary>
        private int data_size_in_bytes;

        public Konfiguracja()
        {
            data_size_in_bytes = 1024;

        }

        public int get_data_size()
        {
            return data_size_in_bytes;
        }

        private void rs232_write(ref SerialPort PortRS232, byte data)
        {
            Byte[] bytes = new Byte[1];
            bytes[0] = data;
            PortRS232.Write(bytes, 0, 1);
        }

        /// <summary>
        /// Fills the whole array, waiting up to ReadTimeout for each byte; any read exception gives
        /// -1 and a full read gives 0.
        /// </summary>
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
		/// Returns 0 when all 1024 bytes and a matching checksum byte arrive. Returns -1 on a
		/// closed port or a timeout before the checksum byte, and -2 when the checksum differs.
		/// byteArrayy must hold at least 1024 bytes; bytes received before a timeout stay in it.
		/// </summary>
		public int Konfig_czytaj(ref SerialPort PortRS232, ref Byte[] byteArrayy, ref long bufSize, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status)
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
			int i = 0;
            byte checksum = 0;
            PortRS232.Write("daj_konfig");
            // Each byte must arrive within 100 ms; the first timeout ends the loop, and the result
            // becomes -1.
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
            // Expected trailer is the byte sum plus 2, modulo 256; a sum of 0xFE expects 0x00.
            checksum++;
            checksum++;
            if (i == data_size_in_bytes)
            {
                rc = 0;
                if (rs232_read(ref PortRS232, ref response) == 0)
                {
                    if (response[0] == checksum)
                        rc = 0;
                    else
                        rc = -2;
                }
                else
                    rc = -1;
            }
            else
                rc = -1;

            PortRS232.ReadTimeout = 0;
            return rc;
        }


        /// <summary>
        /// Sends zapisz_konfig when command is 0 and zapisz_admfig otherwise, then needs byte 41 as
        /// the first reply: -2 if it differs, -3 on timeout. Returns 0 once all 1024 bytes are
        /// sent. Returns -4 if a timeout or more than 10 non-33 replies in a row stopped the loop.
        /// byteArrayy must hold at least 1024 bytes.
        /// </summary>
        public int Konfig_zapisz( ref SerialPort PortRS232, ref Byte[] byteArrayy, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status, int command)
        {
            int rc = -1;
            int length = byteArrayy.Length;
            Byte[] response = new Byte[1];
            if (!PortRS232.IsOpen) return -1;
            PortRS232.DiscardInBuffer();
            PortRS232.ReadTimeout = 100;
            progres.Minimum = 0;
            progres.Value = 0;
            progres.Maximum = data_size_in_bytes;
            status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
            status.PerformClick();
            int ind = 0;
            if (command == 0)
                PortRS232.Write("zapisz_konfig");
            else
                PortRS232.Write("zapisz_admfig");
            if (rs232_read(ref PortRS232, ref response) == 0)
            {
                if (response[0] != 41) return -2;
            }
            else
                return -3;
            int ind_err_timeouts = 0;
            while (ind < data_size_in_bytes)
            {

                if (rs232_read(ref PortRS232, ref response) == 0)
                {
                    // Each 33 releases one data byte, sent twice in a row, and clears the count of
                    // bad replies.
                    if (response[0] == 33)
                    {
                        rs232_write(ref PortRS232, byteArrayy[ind]);
                        rs232_write(ref PortRS232, byteArrayy[ind]);
                        ind++;
                        progres.Value = progres.Value + 1;
                        status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
                        status.PerformClick();
                        ind_err_timeouts = 0;
                    }
                    else
                    {
                        ind_err_timeouts++;
                        if (ind_err_timeouts > 10)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            if (ind >= data_size_in_bytes)
                rc = 0;
            else
                rc = -4;

            PortRS232.ReadTimeout = 0;
            return (rc);
        }


    }
}
