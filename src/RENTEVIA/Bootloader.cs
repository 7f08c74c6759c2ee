/*
 * Loads firmware images from Intel HEX or raw files and sends them over a serial port to a device
 * bootloader in 128-byte packets, either directly or through a slave path that pulses DTR.
 * LoadHexBin produces the byte buffer and its length, which the caller then passes to FlashWrite
 * or FlashWriteSlave. Both flash methods use the same packet loop: the device sends one byte per
 * step, byte 33 moves on to the next packet, and any other byte makes the current packet go again.
 * Five such misses in a row end the transfer. szyfrowanie separately transforms a buffer using the
 * xortab table and a per-packet chaining byte.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace RENTEVIA
{
	public class Bootloader
	{
		/// <summary>
		/// Indexed by j &amp; 127 in szyfrowanie, so its length must stay at least 128.
		/// </summary>
		private byte[]	xortab;
		public Bootloader()
		{
			xortab = new byte[128]; // 128-byte XOR key table of the device
		}

		/// <summary>
		/// Wraps the byte in a one-element array because SerialPort.Write has no single-byte
		/// overload.
		/// </summary>
		private void rs232_write(ref SerialPort PortRS232, byte data)
		{
			Byte[] bytes = new Byte[ 1 ];
			bytes[ 0 ] = data;
			PortRS232.Write( bytes, 0, 1 );
		}

		/// <summary>
		/// Fills the whole response array one byte at a time, each ReadByte waiting up to the
		/// port's current ReadTimeout. Any exception, including TimeoutException, returns -1 and
		/// leaves bytes read so far in place; a full read returns 0.
		/// </summary>
		private int rs232_read(ref SerialPort PortRS232, byte[] response)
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
		/// Output length is bufSize rounded up to a multiple of 128, so 300 becomes 384. Each
		/// output byte is the input byte XOR xortab[index &amp; 127] XOR a chaining byte, and
		/// positions past bufSize in the last packet use 255 as the input. The chaining byte starts
		/// at 165; for each later packet it is the sum, modulo 256, of the previous packet's output
		/// bytes, so packets must be produced in order. A bufSize of 0 gives an empty array.
		/// </summary>
		public void szyfrowanie(ref byte[] byteArrayy, out byte[] encyptarray, ref long bufSize)
		{
			byte xortab_dat = 165;
			int packet_size = 128;
			long i = 0;
			long j = 0;
			long lengthtoinrease = bufSize / packet_size;
			lengthtoinrease *= packet_size;
			if ((bufSize % packet_size) != 0)
			{
				lengthtoinrease += packet_size;
			}

			encyptarray = new byte[lengthtoinrease];
			while (j < bufSize)
			{
				byte data = 0;
				j = i;
				for (; j < (i + packet_size) && j < bufSize; j++)
				{
					encyptarray[j] = (byte)(byteArrayy[j] ^ xortab[j & 127] ^ xortab_dat);
					data = (byte)(data + encyptarray[j]);
				}
				// Only the last packet can stop at bufSize before its end; padding it makes the
				// output fill the rounded length. When bufSize is a multiple of 128 this inner
				// loop runs zero times.
				if (j == bufSize)
				{
					for (; j < (i + packet_size); j++)
					{
						encyptarray[j] = (byte)(255 ^ xortab[j & 127] ^ xortab_dat);
						data = (byte)(data + encyptarray[j]);
					}
				}
				xortab_dat = data;
				i += packet_size;
			}
		}

		/// <summary>
		/// Returns 0 after the device acknowledges the last packet and the 255,255 end marker is
		/// sent. Returns -1 on a closed port, a timeout, a wrong handshake byte or five non-33
		/// replies in a row. Every path after the IsOpen check puts the saved ReadTimeout back.
		/// </summary>
		public int FlashWrite(ref SerialPort PortRS232, ref Byte[] byteArrayy, ref long bufSize, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status)
		{
			Byte[] response = new Byte[1];
			if (!PortRS232.IsOpen) return -1;
			PortRS232.DiscardInBuffer();
			int t = PortRS232.ReadTimeout;
			int bootloader_act = 0;
			PortRS232.ReadTimeout = 1000;
			// If byte 62 arrives within one second, the device is already in its bootloader and
			// the text command is skipped. A timeout here is not an error and just leads to
			// sending the command.
			if (rs232_read(ref PortRS232, response) != -1)
			{
				if (response[0] == 62)
				{
					bootloader_act = 1;
				}
			}

			if (bootloader_act == 0)
				PortRS232.Write("bootloader");

			// This 20-second limit stays in force for the 62 handshake byte and for every reply in
			// the packet loop until the method exits.
			PortRS232.ReadTimeout = 20000;
			if (rs232_read(ref PortRS232, response) != -1) // komunikat timeout
			{
				if (response[0] == 62)
				{
					rs232_write(ref PortRS232, 60);
					Byte[] device_ver = new Byte[5];
					// The five bytes after the 60 reply are read but not inspected, so the packet
					// loop starts on the byte that follows them.
					if (rs232_read(ref PortRS232, device_ver) != -1)  // komunikat timeout
					{
						int packet_size = 128;
						// Ceiling division: 300 bytes give (300 + 127) / 128 = 3 packets, which
						// sets the progress range.
						long packets = (bufSize + packet_size - 1) / packet_size;
						// Starts one packet before zero so that the first 33 moves it to offset 0.
						long off_set = -packet_size;
						short adres = 0;
						long ind_byte = 0;
						progres.Minimum = 0;
						progres.Value = 0;
						progres.Maximum = (int)(packets);
						status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
						// Retry budget: it is reset to 5 on every 33 and decremented on any other
						// reply, so five bad replies in a row abort the transfer.
						int erreor = 5;
						Byte[] response1;
						byte checksum;
						while (true)
						{
							response1 = new Byte[1];
							if (rs232_read(ref PortRS232, response1) != -1)   //wait for go from device
							{
								if (response1[0] == 33)
								{
									erreor = 5;
									off_set += packet_size;
									progres.PerformStep();
									status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
									status.PerformClick();
									// ind_byte is where the last sent packet ended. Once it has
									// reached bufSize, this 33 acknowledges the final packet and
									// the two 255 bytes close the transfer. With bufSize 300, the
									// fourth 33 arrives with ind_byte at 384.
									if (ind_byte >= bufSize)
									{
										rs232_write(ref PortRS232, 255);
										rs232_write(ref PortRS232, 255);
										break;
									}
								}
								else
								{
									// A non-33 reply leaves off_set unchanged, so the same packet
									// is sent again. Before any 33 it is still -128, and it is
									// clamped so that packet 0 is sent.
									if (off_set < 0) off_set = 0;
									erreor--;
								}
								if (erreor == 0)
								{
									PortRS232.ReadTimeout = t;
									return -1;
								}
								// Packet header is the packet index, high byte first; off_set 256
								// gives index 2, sent as 0x00 then 0x02.
								adres = (short)(off_set / packet_size);
								rs232_write(ref PortRS232, (byte)(adres >> 8));
								rs232_write(ref PortRS232, (byte)(adres & 0xFF));
								// Checksum is the sum of all 128 data bytes sent, padding
								// included, modulo 256.
								checksum = 0;
								ind_byte = off_set;
								for (; ind_byte < (off_set + packet_size) && ind_byte < bufSize; ind_byte++)
								{
									rs232_write(ref PortRS232, byteArrayy[ind_byte]);
									checksum = (byte)(checksum + byteArrayy[ind_byte]);
								}
								// Pads a short final packet with 255 so every packet carries 128
								// data bytes; bytes 256 to 299 are followed by 84 padding bytes.
								if (ind_byte == bufSize)
								{
									for (; ind_byte < (off_set + packet_size); ind_byte++)
									{
										rs232_write(ref PortRS232, 255);
										checksum = (byte)(checksum + 255);
									}
								}
								// Drops anything received while the packet was going out, so the
								// next read waits for the device's reply to this checksum.
								PortRS232.DiscardInBuffer();
								rs232_write(ref PortRS232, checksum);
							}
							else
							{
								PortRS232.ReadTimeout = t;
								return -1; // komunikat timeout
							}
						}
					}
					else
					{
						PortRS232.ReadTimeout = t;
						return -1; // komunikat timeout
					}
				}
				else
				{
					PortRS232.ReadTimeout = t;
					return -1; // komunikat timeout
				}
			}
			else
			{
				PortRS232.ReadTimeout = t;
				return -1; // komunikat timeout
			}
			PortRS232.ReadTimeout = t;
			return (0);

		}
		/// <summary>
		/// Uses the same packet protocol and return codes as FlashWrite, but enters the slave
		/// bootloader differently. It sends bootslave, holds DTR low for 250 ms, waits 3 s, sends
		/// bootslave again and waits up to 6 s for byte 62. It has no check for an already-active
		/// bootloader. Before every reply read, and once after the end marker, it waits about 30 ms
		/// and drops DTR for 200 ms.
		/// </summary>
		public int FlashWriteSlave(ref SerialPort PortRS232, ref Byte[] byteArrayy, ref long bufSize, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status)
		{
			Byte[] response = new Byte[1];
			if (!PortRS232.IsOpen) return -1;
			
			PortRS232.DiscardInBuffer();
			int t = PortRS232.ReadTimeout;
			PortRS232.ReadTimeout = 1000;
			PortRS232.Write("bootslave");
			Thread.Sleep(250);
			PortRS232.DtrEnable = false;
			Thread.Sleep(250);
            PortRS232.DtrEnable = true;
			Thread.Sleep(3000);//duzo czasu na wejscie w tryb programowania

			PortRS232.ReadTimeout = 6000;
			// Clears whatever arrived during the DTR pulse and wait, so the next read sees only
			// the reply to the second bootslave.
			PortRS232.DiscardInBuffer();
			PortRS232.Write("bootslave");

			if (rs232_read(ref PortRS232, response) != -1)
			{
				if (response[0] == 62)
				{
					rs232_write(ref PortRS232, 60);
					Byte[] device_ver = new Byte[5];
					if (rs232_read(ref PortRS232, device_ver) != -1)  // komunikat timeout
					{
						int packet_size = 128;
						long packets = (bufSize + packet_size - 1) / packet_size;
						long off_set = -packet_size;
						short adres = 0;
						long ind_byte = 0;
						progres.Minimum = 0;
						progres.Value = 0;
						progres.Maximum = (int)(packets);
						status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
						int erreor = 5;
						int ind;
						Byte[] response1;
						byte checksum;
						while (true)
						{
							ind = 0;
							while (ind < 30)//opoznienie na zadzialanie bootloadera
							{
								Thread.Sleep(1);
								ind++;
							}
							// This pulse comes before every reply, so each packet step takes at
							// least about 230 ms plus transfer time.
							PortRS232.DtrEnable = false;
							Thread.Sleep(200);
							PortRS232.DtrEnable = true;
							response1 = new Byte[1];
							if (rs232_read(ref PortRS232, response1) != -1)   //wait for go from device
							{
								if (response1[0] == 33)
								{
									erreor = 5;
									off_set += packet_size;
									progres.PerformStep();
									status.Text = ((int)(((double)progres.Value / (double)progres.Maximum) * 100)).ToString() + " %";
									status.PerformClick();
									if (ind_byte >= bufSize)
									{
										rs232_write(ref PortRS232, 255);
										rs232_write(ref PortRS232, 255);
										ind = 0;
										while (ind < 30)//opoznienie na zadzialanie bootloadera
										{
											Thread.Sleep(1);
											ind++;
										}
										PortRS232.DtrEnable = false;
										Thread.Sleep(200);
										PortRS232.DtrEnable = true;
										break;
									}
								}
								else
								{
									if (off_set < 0) off_set = 0;
									erreor--;
								}
								if (erreor == 0)
								{
									PortRS232.ReadTimeout = t;
									return -1;
								}
								adres = (short)(off_set / packet_size);
								rs232_write(ref PortRS232, (byte)(adres >> 8));
								rs232_write(ref PortRS232, (byte)(adres & 0xFF));
								checksum = 0;
								ind_byte = off_set;
								for (; ind_byte < (off_set + packet_size) && ind_byte < bufSize; ind_byte++)
								{
									rs232_write(ref PortRS232, byteArrayy[ind_byte]);
									checksum = (byte)(checksum + byteArrayy[ind_byte]);
								}
								if (ind_byte == bufSize)
								{
									for (; ind_byte < (off_set + packet_size); ind_byte++)
									{
										rs232_write(ref PortRS232, 255);
										checksum = (byte)(checksum + 255);
									}
								}
								PortRS232.DiscardInBuffer();
								rs232_write(ref PortRS232, checksum);
							}
							else
							{
								PortRS232.ReadTimeout = t;
								return -1; // komunikat timeout
							}
						}
					}
					else
					{
						PortRS232.ReadTimeout = t;
						return -1; // komunikat timeout
					}
				}
				else
				{
					PortRS232.ReadTimeout = t;
					return -1; // komunikat timeout
				}
			}
			else
			{
				PortRS232.ReadTimeout = t;
				return -1; // komunikat timeout
			}
			PortRS232.ReadTimeout = t;
			return (0);

		}
		/// <summary>
		/// Returns the image and its length through the out parameters. They stay null and 0 when
		/// the file is missing or its extension is not .she, .hex or .eff; the extension match is
		/// case-sensitive. A .she file is copied byte for byte. .hex and .eff files are parsed as
		/// Intel HEX in two passes: the first finds the highest address written, and the second
		/// fills a buffer of that size that starts as all 255, so gaps stay 255.
		/// </summary>
		public void LoadHexBin(string fileName, out Byte[] byteArrayy, out long bufSize)
		{
			FileStream fs;
			uint segment;
			long datalength;
			int indexStart;

			byteArrayy = null;
			bufSize = 0;

			if (!File.Exists(fileName)) //Check if the file exists
			{
				MessageBox.Show("Brak pliku");
				return;
			}

			var fInfo = new FileInfo(fileName);
			if (fInfo.Extension == ".she")
			{
				fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				try
				{
					var file = new StreamReader(fs);
					// The file length becomes the image size directly, with no parsing.
					bufSize = fInfo.Length;
					byteArrayy = new byte[bufSize];
					fs.Read(byteArrayy, 0, (int)bufSize);
					file.Close();
				}
				catch (Exception e)
				{
					MessageBox.Show(e.ToString());
				}
			}

			else
			{
				if (fInfo.Extension != ".hex" && fInfo.Extension != ".eff")
				{
					MessageBox.Show("Nie obsługiwany format pliku.");
				}
				else
				{
					fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
					string text;
					try
					{
						var file = new StreamReader(fs);
						text = file.ReadToEnd();
						datalength = fInfo.Length;
						file.Close();
					}
					catch (Exception e)
					{
						MessageBox.Show(e.ToString());
						return;
					}
					indexStart = 0;
					// indx counts characters not yet consumed, starting from the file length. The
					// loop ends when indx drops to zero or below, or at a line that does not start
					// with ':'.
					long indx = datalength;
					byte data_in_line;
					uint adrr;
					byte record_type;
					segment = 0;
					uint enddatax = 0;
					do
					{
						if (text.Substring(indexStart, 1) != ":")
							break;
						indexStart++;
						indx--;
						data_in_line = byte.Parse(text.Substring(indexStart, 2), System.Globalization.NumberStyles.HexNumber);
						indexStart += 2;
						indx -= 2;
						adrr = UInt32.Parse(text.Substring(indexStart, 4), System.Globalization.NumberStyles.HexNumber);
						indexStart += 4;
						indx -= 4;
						record_type = byte.Parse(text.Substring(indexStart, 2), System.Globalization.NumberStyles.HexNumber);
						indexStart += 2;
						indx -= 2;
						// Stops if the record header ran past the counted length.
						if (indx < 0) break;
						switch (record_type)
						{
							case 0:
								// Tracks the end of the highest data record. With segment 0,
								// address 0x0100 and 16 bytes, the end is 0x0110, so the buffer is
								// at least 272 bytes.
								if (enddatax < (segment + adrr + data_in_line))
									enddatax = (segment + adrr + data_in_line);
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
							case 1: //end of file
								// Set to 2 so that the checksum step below brings it to 0, or
								// below 0 after a line ending, ending the loop after this record.
								indx = 2;
								break;
							// Type 2 carries a segment that is multiplied by 16, and type 4
							// carries the upper 16 address bits. Later data addresses are segment
							// + address; a type 4 value of 0001 gives segment 0x10000.
							case 2:
								segment = UInt32.Parse(text.Substring(indexStart, 4), System.Globalization.NumberStyles.HexNumber);
								segment <<= 4;
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
							case 4:
								segment = UInt32.Parse(text.Substring(indexStart, 4), System.Globalization.NumberStyles.HexNumber);
								segment <<= 16;
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
							default://nie istotny typ linii
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
						}
						indexStart += 2;//checksum
						indx -= 2;
						// Two optional skips cover CRLF as well as lone CR or LF line endings.
						if (indexStart < text.Length && (text.Substring(indexStart, 1) == "\r" || text.Substring(indexStart, 1) == "\n"))
						{
							indexStart += 1;
							indx -= 1;
						}
						if (indexStart < text.Length && (text.Substring(indexStart, 1) == "\r" || text.Substring(indexStart, 1) == "\n"))
						{
							indexStart += 1;
							indx -= 1;
						}

					} while (indx > 0L);

					bufSize = enddatax;
					byteArrayy = new byte[bufSize];
					for (int i = 0; i < bufSize; i++) byteArrayy[i] = 255;
					// Second pass restarts at the first character with the segment reset, so
					// addresses match those measured in the first pass.
					indexStart = 0;
					indx = datalength;
					segment = 0;
					do
					{
						if (text.Substring(indexStart, 1) != ":")
							return;
						indexStart++;
						indx--;
						data_in_line = byte.Parse(text.Substring(indexStart, 2), System.Globalization.NumberStyles.HexNumber);
						indexStart += 2;
						indx -= 2;
						adrr = UInt32.Parse(text.Substring(indexStart, 4), System.Globalization.NumberStyles.HexNumber);
						indexStart += 4;
						indx -= 4;
						record_type = byte.Parse(text.Substring(indexStart, 2), System.Globalization.NumberStyles.HexNumber);
						indexStart += 2;
						indx -= 2;
						if (indx < 0) return;
						switch (record_type)
						{
							case 0: //data
								// A zero-length data record writes nothing. The do-while tests
								// only after its first pass, and decrementing a byte count of 0
								// would wrap it to 255.
								if (data_in_line != 0)
									do
									{
										byteArrayy[segment + adrr] = byte.Parse(text.Substring(indexStart, 2), System.Globalization.NumberStyles.HexNumber);
										adrr++;
										indexStart += 2;
										indx -= 2;
									} while (--data_in_line > 0);
								break;
							case 1: //end of file
								indx = 2;
								break;
							case 2:
								segment = UInt32.Parse(text.Substring(indexStart, 4), System.Globalization.NumberStyles.HexNumber);
								segment <<= 4;
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
							case 4:
								segment = UInt32.Parse(text.Substring(indexStart, 4), System.Globalization.NumberStyles.HexNumber);
								segment <<= 16;
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
							default://nie istotny typ linii
								indexStart += (data_in_line * 2);
								indx -= (data_in_line * 2);
								break;
						}
						indexStart += 2;
						indx -= 2;
						if (indexStart < text.Length && (text.Substring(indexStart, 1) == "\r" || text.Substring(indexStart, 1) == "\n"))
						{
							indexStart += 1;
							indx -= 1;
						}
						if (indexStart < text.Length && (text.Substring(indexStart, 1) == "\r" || text.Substring(indexStart, 1) == "\n"))
						{
							indexStart += 1;
							indx -= 1;
						}
					} while (indx > 0L);
				}
			}
		}
	}
}
