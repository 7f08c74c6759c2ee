/*
 * Moves firmware images between disk and a device's serial bootloader. LoadHexBin turns a raw .she
 * file or an Intel HEX .hex/.eff file into a byte buffer and its length, which the caller then
 * hands to FlashWrite or FlashWriteSlave. Both flash methods use the same handshake ('>' from the
 * device, '<' back, then a 5-byte reply) and then send 128-byte packets, each preceded by a
 * big-endian packet number and followed by an 8-bit sum. They move to the next packet on '!',
 * resend otherwise, and end with two 0xff bytes. szyfrowanie separately makes a 128-byte-aligned
 * XOR-transformed copy of a buffer using the xortab field.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace RENTEVIA
{
    /// <summary>
    /// Its only field is the xortab table; every other piece of state lives in locals or in the
    /// port, buffer and UI items the caller passes in.
    /// </summary>
    public class Bootloader
    {
        /// <summary>
        /// Indexed in szyfrowanie by the low 7 bits of a byte offset, so its size has to stay 128
        /// to match the 0x7f mask.
        /// </summary>
        byte[] xortab = new byte[128];
        
        public Bootloader() 
        {
            // xortab is filled entry by entry from this local 128-byte array; the loop bound has
            // to match the size of both arrays.
            byte[] keyTablePlaceholder = new byte[128];
            for (int t = 0; t < 128; t++)
                xortab[t] = keyTablePlaceholder[t];
        }

        /// <summary>
        /// Wraps the byte in a one-element array because SerialPort.Write has array and string
        /// overloads but none that takes a single byte.
        /// </summary>
        void rs232_write(ref System.IO.Ports.SerialPort PortRS232, byte data)
        {
            byte[] writeData = new byte[1];
            writeData[0] = data;

            // Write( buffer[] data, index, length)
            PortRS232.Write(writeData, 0, 1);
        }

        /// <summary>
        /// Fills the whole response array one byte at a time, each read blocking up to the port's
        /// current ReadTimeout, so callers set that timeout first. It returns 0 when the array is
        /// full and -1 on the first exception, such as a timeout; any bytes already stored stay in
        /// the array. An empty array returns 0 at once.
        /// </summary>
        int rs232_read(ref System.IO.Ports.SerialPort PortRS232, ref byte[] response)
        {
            int i=0;
            while (i < response.Length)
            {
                try
                {
                    response[i] = (byte)PortRS232.ReadByte();
                }
                catch (Exception)
                {
                    return -1;
                }
                ++i;
            }
            return 0;
        }

        /// <summary>
        /// Writes to encyptarray the first bufSize bytes of byteArrayy, rounded up to whole
        /// 128-byte blocks, each XORed with xortab[offset &amp; 0x7f] and a running key. The key
        /// starts at 165. After each block it becomes the low byte of the sum of that block's
        /// output bytes, so each block depends on the one before it and blocks can only be produced
        /// in order.
        /// </summary>
        public void szyfrowanie(ref byte[] byteArrayy, out byte[] encyptarray, ref long bufSize)
        {
            byte key = 165;
            int LenKey = 128;
            long encyptarrayIndex;
            long a;
            long ile;

            encyptarrayIndex = 0;

            a = 0;
            // Rounds bufSize up to whole blocks: 300 gives 2*128 = 256 with remainder 44, so 384;
            // 256 stays 256; 0 gives 0, and then the while loop never runs.
            ile = bufSize / LenKey;
            ile *= LenKey;
            if (bufSize % LenKey != 0)
                ile += LenKey;
            encyptarray = new byte[ile];

            while (a < bufSize)
            {
                int packetSum=0;
                // Stops at the block end or at bufSize, whichever comes first; a is left at the
                // first unprocessed offset, which the outer while then tests against bufSize.
                for (a = encyptarrayIndex; a < encyptarrayIndex + LenKey && a < bufSize; ++a)
                {
                    encyptarray[a] = (byte)(byteArrayy[a] ^ xortab[a & 0x7f] ^ key);
                    packetSum += encyptarray[a];
                }
                // Only the last block can reach bufSize partway through. Its tail up to the block
                // boundary is encoded as if the input were 0xff, and those bytes also count toward
                // packetSum. With bufSize 300, offsets 300..383 are padded; when bufSize is a
                // multiple of 128 the padding loop runs zero times.
                if (a ==  bufSize)
                {
                    for (; a < encyptarrayIndex + LenKey; ++a)
                    {
                        encyptarray[a] = (byte)(0xff ^ xortab[a & 0x7f] ^ key);
                        packetSum += encyptarray[a];
                    }
                }
               
                // The byte cast keeps only the low 8 bits: a packetSum of 300 (0x12C) gives a key
                // of 44 (0x2C) for the next block.
                key = (byte )packetSum;
                encyptarrayIndex += LenKey;
            }
        }
        /// <summary>
        /// Runs the transfer and returns 0 once the end marker is sent. It returns -1 if the port
        /// is closed, if any handshake byte is missing or wrong, if a go byte does not arrive in
        /// time, or after 5 non-'!' replies in a row. The progress bar and the status label are
        /// updated after each accepted packet.
        /// </summary>
        public int FlashWrite(ref System.IO.Ports.SerialPort PortRS232, ref byte[] byteArrayy, ref long bufSize, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status)
        {
            byte[] response = new byte[1];

            // This check comes before ReadTimeout is saved, so nothing has to be restored on this
            // return.
            if (PortRS232.IsOpen == false)
                return -1;
            // Drops stale input so the first byte read is one that arrived after this point.
            PortRS232.DiscardInBuffer();
            int timeOut;
            // Saved here and restored on every later return path, because the method sets
            // ReadTimeout to 1000 ms and then 20000 ms.
            timeOut = PortRS232.ReadTimeout;
            int init = 0;

            // If a '>' is already waiting within 1 s, init becomes 1 and the bootloader command
            // text is not sent; on a timeout or any other byte the command is sent.
            PortRS232.ReadTimeout = 1000;
            if (rs232_read(ref PortRS232, ref response) != -1)
            {
                if (response[0] == '>')
                    init = 1;
            }
            if (init == 0)
            {
                PortRS232.Write(@"bootloader");
            }

            // Allows 20 s for the '>' prompt and for every later reply, including the go byte
            // after each packet.
            PortRS232.ReadTimeout = 20000;

            if (rs232_read(ref PortRS232, ref response) != -1)
            {
                if (response[0] == '>')
                {
                    // Answers the prompt with '<'. Exactly 5 bytes are then read into deviceVer;
                    // their values are never checked, only that all 5 arrive.
                    rs232_write(ref PortRS232, (byte)'<');
                    byte[] deviceVer = new byte[5];
                    if (rs232_read(ref PortRS232, ref deviceVer) != -1)
                    {
                        int LenKey = 128;
                        // Packet count rounded up: bufSize 300 gives (300+127)/128 = 3 packets,
                        // and that count becomes the progress bar Maximum.
                        long ile = (bufSize + LenKey - 1) / LenKey;
                        // stepup is the byte offset of the packet about to be sent. It starts one
                        // packet below zero so that the first '!' moves it to offset 0.
                        long stepup = -LenKey;
                        short packetNo;
                        // j ends up just past the last byte sent. It stays 0 until the first
                        // packet goes out, so for non-empty data the end test cannot fire on the
                        // first '!'.
                        long j = 0;
                        progres.Minimum = 0;
                        progres.Value = 0;
                        progres.Maximum = (int)ile;
                        status.Text = ((int)((double)progres.Value / progres.Maximum * 100)).ToString() + " %";
                        // Counts non-'!' replies in a row; it is reset to 5 on each '!', so 5
                        // consecutive rejections of one packet abort the transfer.
                        int retrans = 5;
                        while (true)
                        {
                            byte[] goResponse = new byte[1];
                            if (rs232_read(ref PortRS232, ref goResponse) != -1)
                            {
                                if (goResponse[0] == '!')
                                {
                                    retrans = 5;
                                    // A '!' moves to the next 128-byte packet and advances the
                                    // progress bar by its Step.
                                    stepup += LenKey;
                                    progres.PerformStep();
                                    status.Text = ((int)((double)progres.Value / progres.Maximum * 100)).ToString() + " %";
                                    // Raises the status label's Click event after each accepted
                                    // packet, so any handler the caller attached runs at this
                                    // point.
                                    status.PerformClick();
                                    // When j has reached bufSize, the '!' acknowledges the last
                                    // packet. Two 0xff bytes are then sent where a packet number
                                    // would otherwise go, and the loop exits.
                                    if (j >= bufSize)/*koniec*/
                                    {
                                        rs232_write(ref PortRS232, 0xff);//koniec transmisji
                                        rs232_write(ref PortRS232, 0xff);
                                        break;
                                    }
                                }
                                else
                                {
                                    // On any other byte stepup is left as it is and the same
                                    // packet is sent again. Before the first '!', -128 is raised
                                    // to 0 so that packet 0 is sent.
                                    if (stepup < 0)
                                        stepup = 0;
                                    retrans--;
                                }
                                if (retrans == 0)
                                {
                                    PortRS232.ReadTimeout = timeOut;
                                    return -1;
                                }
                                // Offset divided by 128, sent high byte first: offset 384 gives
                                // packet 3, sent as 0x00 then 0x03.
                                packetNo = (short)(stepup / LenKey);
                                rs232_write(ref PortRS232, (byte)(packetNo >> 8));
                                rs232_write(ref PortRS232, (byte)(packetNo));
                                // checksum is a byte, so the sum wraps modulo 256; it covers only
                                // the 128 data bytes, not the packet number.
                                byte checksum = 0;
                                for (j = stepup; j < stepup + LenKey && j < bufSize; ++j)
                                {
                                    rs232_write(ref PortRS232, byteArrayy[j]);
                                    checksum += byteArrayy[j];
                                }
                                // A short last packet is padded with 0xff up to 128 bytes, so
                                // every packet is 2+128+1 bytes on the wire. With bufSize 300 the
                                // third packet carries 44 data bytes and 84 padding bytes.
                                if (j == bufSize)
                                    for (; j < stepup + LenKey; ++j)
                                    {
                                        rs232_write(ref PortRS232, 0xff);
                                        checksum += 0xff;
                                    }
                                // Clears bytes received while the packet was being written, so the
                                // next read only sees bytes that arrive after the checksum is
                                // sent.
                                PortRS232.DiscardInBuffer();
                                rs232_write(ref PortRS232, checksum);
                            }
                            else
                            {
                                PortRS232.ReadTimeout = timeOut;
                                return -1;
                            }
                        }//while
                    }
                    else
                    {
                        PortRS232.ReadTimeout = timeOut;
                        return -1;
                    }
                }
                else
                {
                    PortRS232.ReadTimeout = timeOut;
                    return -1;
                }
            }
            else
            {
                PortRS232.ReadTimeout = timeOut;
                return -1;
            }
            // Reached only through the break after the end marker.
            PortRS232.ReadTimeout = timeOut;
            return 0;
        }

        /// <summary>
        /// Uses the same packet protocol and return codes as FlashWrite, but it always sends the
        /// bootslave command, pulsing DTR low and waiting between two sends of it. Before reading
        /// every go byte, and again after the end marker, it pauses and holds DTR low for 200 ms.
        /// Each reply is given 6 s.
        /// </summary>
        public int FlashWriteSlave(ref System.IO.Ports.SerialPort PortRS232, ref byte[] byteArrayy, ref long bufSize, ref ToolStripProgressBar progres, ref ToolStripStatusLabel status)
        {
            byte[] response = new byte[1];

            if (PortRS232.IsOpen == false)
                return -1;
            PortRS232.DiscardInBuffer();
            int timeOut;
            timeOut = PortRS232.ReadTimeout;

            PortRS232.ReadTimeout = 1000;

            // After the command, DTR is held low for 250 ms between two pauses, followed by a 3 s
            // sleep; the calling thread blocks for about 3.5 s before anything is read.
            PortRS232.Write(@"bootslave");
            System.Threading.Thread.Sleep(250);
            PortRS232.DtrEnable = false;
            System.Threading.Thread.Sleep(250);
            PortRS232.DtrEnable = true;
            System.Threading.Thread.Sleep(3000);


            PortRS232.ReadTimeout = 6000;
            // Input that arrived during the pulse and the wait is dropped before the command is
            // sent a second time, so the '>' is read only from bytes that arrive afterwards.
            PortRS232.DiscardInBuffer();
            PortRS232.Write(@"bootslave");


            if (rs232_read(ref PortRS232, ref response) != -1)
            {
                if (response[0] == '>')
                {
                    rs232_write(ref PortRS232, (byte)'<');
                    byte[] deviceVer = new byte[5];
                    if (rs232_read(ref PortRS232, ref deviceVer) != -1)
                    {
                        int LenKey = 128;
                        long ile = (bufSize + LenKey - 1) / LenKey;
                        long stepup = -LenKey;
                        short packetNo;
                        long j = 0;
                        progres.Minimum = 0;
                        progres.Value = 0;
                        progres.Maximum = (int)ile;
                        status.Text = ((int)((double)progres.Value / progres.Maximum * 100)).ToString() + " %";
                        int retrans = 5;
                        while (true)
                        {
                            int i;
                            // About 30 one-millisecond sleeps (each may last longer, depending on
                            // the system timer) and then a 200 ms DTR low pulse come before each
                            // wait for a go byte, including the first.
                            for (i = 0; i < 30; ++i)
                                System.Threading.Thread.Sleep(1);
                            PortRS232.DtrEnable = false;
                            System.Threading.Thread.Sleep(200);
                            PortRS232.DtrEnable = true;
                        
                            byte[] goResponse = new byte[1];
                            if (rs232_read(ref PortRS232, ref goResponse) != -1)
                            {
                                if (goResponse[0] == '!')
                                {
                                    retrans = 5;
                                    stepup += LenKey;
                                    progres.PerformStep();
                                    status.Text = ((int)((double)progres.Value / progres.Maximum * 100)).ToString() + " %";
                                    status.PerformClick();
                                    if (j >= bufSize)/*koniec*/
                                    {
                                        rs232_write(ref PortRS232, 0xff);//koniec transmisji
                                        rs232_write(ref PortRS232, 0xff);
                                         // The same pause and DTR pulse follow the two 0xff end
                                         // bytes before the loop exits.
                                         for (i = 0; i < 30; ++i)
                                            System.Threading.Thread.Sleep(1);
                                         PortRS232.DtrEnable = false;
                                         System.Threading.Thread.Sleep(200);
                                         PortRS232.DtrEnable = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (stepup < 0)
                                        stepup = 0;
                                    retrans--;
                                }
                                if (retrans == 0)
                                {
                                    PortRS232.ReadTimeout = timeOut;
                                    return -1;
                                }
                                packetNo = (short)(stepup / LenKey);
                                rs232_write(ref PortRS232, (byte)(packetNo >> 8));
                                rs232_write(ref PortRS232, (byte)(packetNo));
                                byte checksum = 0;
                                for (j = stepup; j < stepup + LenKey && j < bufSize; ++j)
                                {
                                    rs232_write(ref PortRS232, byteArrayy[j]);
                                    checksum += byteArrayy[j];
                                }
                                if (j == bufSize)
                                    for (; j < stepup + LenKey; ++j)
                                    {
                                        rs232_write(ref PortRS232, 0xff);
                                        checksum += 0xff;
                                    }
                                PortRS232.DiscardInBuffer();
                                rs232_write(ref PortRS232, checksum);
                            }
                            else
                            {
                                PortRS232.ReadTimeout = timeOut;
                                return -1;
                            }
                        }//while
                    }
                    else
                    {
                        PortRS232.ReadTimeout = timeOut;
                        return -1;
                    }
                }
                else
                {
                    PortRS232.ReadTimeout = timeOut;
                    return -1;
                }
            }
            else
            {
                PortRS232.ReadTimeout = timeOut;
                return -1;
            }
            PortRS232.ReadTimeout = timeOut;
            return 0;
        }



        /// <summary>
        /// Loads fileName into byteArrayy and bufSize according to its extension: .she is read byte
        /// for byte, while .hex and .eff are parsed as Intel HEX. If the file is missing or its
        /// extension is not handled, a message box is shown and the outputs stay null and 0. The
        /// comparison is case-sensitive, so ".HEX" takes the unsupported branch.
        /// </summary>
        public void LoadHexBin(string fileName, out byte[] byteArrayy, out long bufSize)
        {
            
            bufSize = 0;
            byteArrayy = null;
            if (!File.Exists(fileName))
            {
                MessageBox.Show("Brak pliku");
                return;
            }
            FileInfo fileInfo = new FileInfo(fileName);
            string fileTyp = fileInfo.Extension;
            Stream fileStream;
            
            if (fileTyp == ".she")
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                try
                {
                    StreamReader streamReader = new StreamReader(fileStream);
                    // The whole file length is read into a buffer of that size with a single Read
                    // call; closing the StreamReader also closes fileStream.
                    bufSize = fileInfo.Length;
                    byteArrayy = new byte[bufSize];
                    fileStream.Read(byteArrayy, 0, (int)bufSize);
                    streamReader.Close();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                }
            }
            else if (fileTyp == ".hex" || fileTyp == ".eff")
            {
                string hex;
                long lenFile;
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                try
                {
                    StreamReader streamReader = new StreamReader(fileStream);
                    hex = streamReader.ReadToEnd();/*wczytanie pliku*/
                    // lenFile seeds buffLen, a countdown of remaining characters kept alongside
                    // buffIndex, the position in hex.
                    lenFile = fileInfo.Length;/*dlugosc pliku*/
                    streamReader.Close();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                    return;
                }
                // The first pass only measures. It walks every record, each laid out as ':' plus 2
                // hex digits of length, 4 of address, 2 of type, the data and 2 of checksum, and
                // records the highest highaddr+lowaddr+dataLen seen in any data record.
                int buffIndex = 0;
                long buffLen = lenFile;
                uint highaddr = 0;
                uint endAddr = 0;
                do
                {
                    byte dataLen;
                    uint lowaddr;
                    byte recType;
                    
                    if (hex.Substring(buffIndex, 1) != ":")/*nagłówek*/
                    {
                        break;
                    }
                    buffIndex++;
                    buffLen--;
                    dataLen = Byte.Parse(hex.Substring(buffIndex, 2), System.Globalization.NumberStyles.HexNumber);//len rekordu
                    buffIndex += 2;
                    buffLen -= 2;
                    
                    lowaddr = uint.Parse(hex.Substring(buffIndex, 4), System.Globalization.NumberStyles.HexNumber);//low addr
                    buffIndex += 4;
                    buffLen -= 4;
                    
                    recType = Byte.Parse(hex.Substring(buffIndex, 2), System.Globalization.NumberStyles.HexNumber);//typ rekordu
                    buffIndex += 2;
                    buffLen -= 2;
                    // A negative buffLen means the record header ran past the file length, so the
                    // pass stops.
                    if (buffLen < 0)
                    {
                        break;
                    }
                    switch (recType)
                    {
                        case 0:/*data0*/
                            // Example: after a type 4 record holding 0001, highaddr is 0x10000,
                            // and a 16-byte data record at 0x0100 moves endAddr up to 0x10110.
                            if (endAddr < highaddr + lowaddr + dataLen)
                                endAddr = highaddr + lowaddr + dataLen;
                            buffIndex += dataLen * 2;
                            buffLen -= dataLen * 2;
                            break;
                        case 1:/*finish*/
                            // An end-of-file record sets buffLen to 2, so subtracting the 2
                            // checksum characters below brings it to 0 and ends the loop; anything
                            // after this record is ignored.
                            buffLen = 2;/*tylko checksum*/
                            break;
                        // The first 4 hex digits of the data field give the base. Type 2 shifts it
                        // left by 4 and type 4 shifts it by 16, so type 2 with 1000 and type 4
                        // with 0001 both give 0x10000.
                        case 2:/*high addr*/
                            highaddr = uint.Parse(hex.Substring(buffIndex, 4), System.Globalization.NumberStyles.HexNumber);//high addr
                            highaddr <<= 4;
                            buffIndex += dataLen * 2;
                            buffLen -= dataLen * 2;
                            break;
                        case 4:/*high addr*/
                            highaddr = uint.Parse(hex.Substring(buffIndex, 4), System.Globalization.NumberStyles.HexNumber);//high addr
                            highaddr <<= 16;
                            buffIndex += dataLen * 2;
                            buffLen -= dataLen * 2;
                            break;
                        // Other record types, such as the start-address types 3 and 5, are skipped
                        // by their data length.
                        default:/*nieobsługiwane wpisy*/
                            buffIndex += dataLen * 2;
                            buffLen -= dataLen * 2;
                            break;
                    }
                    // The checksum characters are skipped without being checked. Then up to two CR
                    // or LF characters are skipped, so both LF and CRLF line ends parse.
                    buffIndex += 2;//checksum
                    buffLen -= 2;
                    /*pomijam CREnLF*/
                    if (buffIndex < hex.Length && (hex.Substring(buffIndex, 1) == "\r" || hex.Substring(buffIndex, 1) == "\n"))
                    {
                        buffIndex++;
                        buffLen--;
                    }
                    if (buffIndex < hex.Length && (hex.Substring(buffIndex, 1) == "\r" || hex.Substring(buffIndex, 1) == "\n"))
                    {
                        buffIndex++;
                        buffLen--;
                    }
                } while (buffLen > 0);
                // bufSize is the highest end address, not a count of data bytes. The buffer covers
                // addresses 0 up to it, and gaps are filled with 0xff. A file whose data starts at
                // 0x10000 still gets a buffer of more than 64 KB.
                bufSize = endAddr;
                byteArrayy = new byte[bufSize];
                for (int i = 0; i < bufSize; i++) byteArrayy[i] = 255;
                /*druga petla z wprowadzenim danych*/
                        buffIndex = 0;
                        // The second pass walks the same text from the start with highaddr reset
                        // and copies each data byte to byteArrayy[highaddr + lowaddr]. The first
                        // pass sized the buffer so that each such index is below endAddr.
                        buffLen = lenFile;
                        highaddr = 0;
                        
                        do
                        {
                            byte dataLen;
                            uint lowaddr;
                            byte recType;
                    
                            if (hex.Substring(buffIndex, 1) != ":")/*nagłówek*/
                            {
                                // In this pass a bad header returns at once, leaving the bytes
                                // already copied and 0xff everywhere else.
                                return;
                            }
                            buffIndex++;
                            buffLen--;
                            dataLen = Byte.Parse(hex.Substring(buffIndex, 2), System.Globalization.NumberStyles.HexNumber);//len rekordu
                            buffIndex += 2;
                            buffLen -= 2;
                            lowaddr = uint.Parse(hex.Substring(buffIndex, 4), System.Globalization.NumberStyles.HexNumber);//low addr
                            buffIndex += 4;
                            buffLen -= 4;
                            recType = Byte.Parse(hex.Substring(buffIndex, 2), System.Globalization.NumberStyles.HexNumber);//typ rekordu
                            buffIndex += 2;
                            buffLen -= 2;
                            if (buffLen < 0)
                            {
                                return;
                            }
                            switch (recType)
                            {
                                case 0:/*data0*/
                                    // The do-while decrements dataLen after each byte, so this
                                    // guard keeps a zero-length record from wrapping to 255 and
                                    // copying 256 bytes.
                                    if (dataLen != 0)
                                    do
                                    {
                                        byteArrayy[highaddr + lowaddr] = Byte.Parse(hex.Substring(buffIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                        lowaddr++;
                                        buffIndex += 2;
                                        buffLen -= 2;
                                    }while(--dataLen>0);
                                    break;
                                case 1:/*finish*/
                                    // Ends the second pass in the same way as the first one.
                                    buffLen = 2;/*tylko checksum*/
                                    break;
                                case 2:/*high addr*/
                                    highaddr = uint.Parse(hex.Substring(buffIndex, 4), System.Globalization.NumberStyles.HexNumber);//high addr
                                    highaddr <<= 4;
                                    buffIndex += dataLen * 2;
                                    buffLen -= dataLen * 2;
                                    break;
                                case 4:/*high addr*/
                                    highaddr = uint.Parse(hex.Substring(buffIndex, 4), System.Globalization.NumberStyles.HexNumber);//high addr
                                    highaddr <<= 16;
                                    buffIndex += dataLen * 2;
                                    buffLen -= dataLen * 2;
                                    break;
                                default:/*nieobsługiwane wpisy*/
                                    buffIndex += dataLen * 2;
                                    buffLen -= dataLen * 2;
                                    break;
                            }
                            buffIndex += 2;//checksum
                            buffLen -= 2;
                            /*pomijam CREnLF*/
                            if (buffIndex < hex.Length && (hex.Substring(buffIndex, 1) == "\r" || hex.Substring(buffIndex, 1) == "\n"))
                            {
                                buffIndex++;
                                buffLen--;
                            }
                            if (buffIndex < hex.Length && (hex.Substring(buffIndex, 1) == "\r" || hex.Substring(buffIndex, 1) == "\n"))
                            {
                                buffIndex++;
                                buffLen--;
                            }
                        } while (buffLen > 0);
            }
            else
            {
                // For an unhandled extension byteArrayy stays null and bufSize stays 0.
                MessageBox.Show("Nie obsługiwany format pliku.");
            }
        }
    }
}
