// Device stand-in for RENTEVIA (stubs/device): plays the device on one end of a pseudo-terminal pair,
// answering the commands that Konfiguracja.cs, Raporty.cs and Bootloader.cs send, and keeps its memories
// as files in a folder: konfig.bin, admfig.bin (1024 bytes), raporty.bin (64000 bytes), fw.bin, fw2.bin.
// Usage: mono Device.exe /tmp/ttyV1 <folder>   (with stubs/ptyshim in LD_PRELOAD)
using System;
using System.IO;
using System.IO.Ports;

namespace Device
{
    static class Program
    {
        static SerialPort port;
        static string dir;

        static void Main(string[] args)
        {
            port = new SerialPort(args[0]);
            dir = args[1];
            port.Open();
            string cmd = "";
            string boot = null;
            while (true)
            {
                int b = port.ReadByte();
                if (b == '<' && boot != null)
                {
                    Write(System.Text.Encoding.ASCII.GetBytes("V1.00"));
                    Bootloader(boot);
                    boot = null;
                    continue;
                }
                cmd += (char)b;
                if (cmd.EndsWith("daj_konfig"))
                    Send(Memory("konfig.bin", 1024));
                else if (cmd.EndsWith("daj_raporty"))
                    Send(Memory("raporty.bin", 64000));
                else if (cmd.EndsWith("zapisz_konfig"))
                    Receive("konfig.bin");
                else if (cmd.EndsWith("zapisz_admfig"))
                    Receive("admfig.bin");
                else if (cmd.EndsWith("bootloader") || cmd.EndsWith("bootslave"))
                {
                    boot = cmd.EndsWith("bootloader") ? "fw.bin" : "fw2.bin";
                    Write(new byte[] { 62 });
                }
                else
                {
                    if (cmd.Length > 20) cmd = cmd.Substring(1);
                    continue;
                }
                cmd = "";
            }
        }

        static void Write(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        static byte Read()
        {
            return (byte)port.ReadByte();
        }

        // A memory as kept in its file; all 0xFF where there is none.
        static byte[] Memory(string name, int size)
        {
            byte[] data = new byte[size];
            for (int i = 0; i < size; i++) data[i] = 0xFF;
            string path = Path.Combine(dir, name);
            if (File.Exists(path))
            {
                byte[] kept = File.ReadAllBytes(path);
                Array.Copy(kept, data, Math.Min(size, kept.Length));
            }
            return data;
        }

        // The data, then their sum + 2.
        static void Send(byte[] data)
        {
            byte sum = 2;
            foreach (byte d in data) sum += d;
            Write(data);
            Write(new byte[] { sum });
        }

        // ')' then '!' for each of the 1024 bytes, which come twice.
        static void Receive(string name)
        {
            byte[] data = new byte[1024];
            Write(new byte[] { 41 });
            for (int i = 0; i < data.Length; i++)
            {
                Write(new byte[] { 33 });
                data[i] = Read();
                Read();
            }
            File.WriteAllBytes(Path.Combine(dir, name), data);
        }

        // '!' asks for each packet: number (high, low), 128 bytes, their sum; 0xFFFF ends.
        static void Bootloader(string name)
        {
            byte[] image = new byte[0];
            byte answer = 33;
            while (true)
            {
                Write(new byte[] { answer });
                int number = Read() << 8;
                number |= Read();
                if (number == 0xFFFF) break;
                byte[] packet = new byte[128];
                byte sum = 0;
                for (int i = 0; i < packet.Length; i++)
                {
                    packet[i] = Read();
                    sum += packet[i];
                }
                answer = (byte)(Read() == sum ? 33 : 63);
                if (answer != 33) continue;
                if (image.Length < (number + 1) * 128) Array.Resize(ref image, (number + 1) * 128);
                Array.Copy(packet, 0, image, number * 128, 128);
            }
            File.WriteAllBytes(Path.Combine(dir, name), image);
        }
    }
}
