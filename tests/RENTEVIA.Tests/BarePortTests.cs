/*
 * Runs Form1's serial jobs against the far end of a socat pty pair, where each test plays the
 * device by hand: it answers with bad sums, stays silent, or rejects packets, and the tests check
 * Form1's return codes. xUnit builds a new instance for each test, so each test gets a fresh socat
 * process and freshly opened ports, and Dispose tears them down again. The device side of a test
 * runs on its own thread while Form1's call blocks the test thread, and Join waits for it before
 * the asserts. HexTests checks how LoadHexBin handles a segment address record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace RENTEVIA.Tests
{
    // Error paths through Form1 on a pty pair of the test's own, whose other end the test plays by hand.
    public class BarePortTests : IDisposable
    {
        readonly Process socat;
        readonly Form1 form = new Form1();
        /// <summary>
        /// A device-side read that gets no byte within 5 s throws a TimeoutException on the
        /// answering thread.
        /// </summary>
        readonly SerialPort device = new SerialPort("/tmp/ttyT1") { ReadTimeout = 5000 };
        readonly string file = Path.Combine(Path.GetTempPath(), "bare.bin");

        public BarePortTests()
        {
            // Old links are removed first so that the wait below only ends once this socat has
            // made its own.
            File.Delete("/tmp/ttyT0");
            File.Delete("/tmp/ttyT1");
            // raw with echo=0 passes bytes through unchanged and sends nothing back to the writer.
            // The loop after this polls every 50 ms until both links exist and has no time limit.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=/tmp/ttyT0 pty,raw,echo=0,link=/tmp/ttyT1") { UseShellExecute = false });
            while (!File.Exists("/tmp/ttyT0") || !File.Exists("/tmp/ttyT1")) Thread.Sleep(50);
            form.PortRS232.PortName = "/tmp/ttyT0";
            form.PortRS232.Open();
            device.Open();
        }

        public void Dispose()
        {
            // Both ports are closed before socat is killed, so neither end is left open on a
            // vanished pty.
            form.PortRS232.Close();
            device.Close();
            form.Dispose();
            socat.Kill();
            socat.WaitForExit();
        }

        byte[] Read(int count)
        {
            byte[] data = new byte[count];
            // Reads one byte at a time, blocking, until count bytes have come; a gap longer than
            // ReadTimeout throws.
            for (int i = 0; i < count; i++) data[i] = (byte)device.ReadByte();
            return data;
        }

        void Write(params byte[] data)
        {
            device.Write(data, 0, data.Length);
        }

        [Fact]
        public void Konfiguracja_ZlaSumaDajeMinus2()
        {
            byte[] cmd = null;
            var answer = new Thread(() =>
            {
                // The 10 bytes read here must be the ASCII command "daj_konfig" (ten characters),
                // which is checked after Join.
                cmd = Read(10);
                // 1024 zero bytes followed by one sum byte of 1 make the sum check fail, and
                // CzytajKonfig has to return -2.
                Write(new byte[1024]);
                Write(1);   // the sum would be 2
            });
            answer.Start();
            Assert.Equal(-2, form.CzytajKonfig(file));
            answer.Join();
            Assert.Equal("daj_konfig", System.Text.Encoding.ASCII.GetString(cmd));
        }

        [Fact]
        public void MilczaceUrzadzenie()
        {
            // Nothing answers on /tmp/ttyT1, so both reads give -1, and writing a 1024-byte config
            // gives -3.
            Assert.Equal(-1, form.CzytajKonfig(file));
            Assert.Equal(-1, form.CzytajRaporty(file));
            File.WriteAllBytes(file, new byte[1024]);
            Assert.Equal(-3, form.ZapiszKonfig(file, 0));
        }

        // A packet answered with another byte than '!' is sent again, at most 5 times.
        [Theory]
        [InlineData(1, 0)]
        [InlineData(5, -1)]
        public void WymianaFW_PakietOdrzuconyWyslanyPonownie(int rejections, int rc)
        {
            string hex = Path.Combine(Path.GetTempPath(), "bare.hex");
            File.WriteAllText(hex, Hex.File(DeviceTests.Random(128, 6)));
            var sent = new List<string>();
            var packets = new Thread(() =>
            {
                // 62 is ASCII '>' and 33 is '!'; the five bytes written after the single byte is
                // read are replayed exactly as the device would send them.
                Read(10);   // "bootloader", after a second without '>'
                Write(62);
                Read(1);
                Write(1, 0, 0, 0, 0);
                Write(33);
                for (int i = 0; i < rejections; i++)
                {
                    // BitConverter.ToString turns each packet into text like "0A-FF-…", so packets
                    // are compared as strings.
                    sent.Add(BitConverter.ToString(Read(131)));
                    Write(63);
                }
                // With one rejection the list holds the rejected packet, the identical resend and
                // the final "FF-FF". With five rejections it holds five packets and the call
                // returns -1.
                if (rc == 0)
                {
                    sent.Add(BitConverter.ToString(Read(131)));
                    Write(33);
                    sent.Add(BitConverter.ToString(Read(2)));
                }
            });
            packets.Start();
            Assert.Equal(rc, form.WymianaFW(hex, false));
            packets.Join();
            Assert.Equal(rc == 0 ? 3 : 5, sent.Count);
            Assert.Equal(sent[0], sent[1]);
            if (rc == 0) Assert.Equal("FF-FF", sent[2]);
        }
    }

    public class HexTests
    {
        [Fact]
        public void LoadHexBin_RekordAdresuSegmentu()
        {
            byte[] first = DeviceTests.Random(32, 7), second = DeviceTests.Random(16, 8);
            string hex = Path.Combine(Path.GetTempPath(), "segment.hex");
            // 32 bytes are laid out as data records from address 0. A type 02 record with 00 02
            // then sets the segment base to 2×16 = 0x20, and the next records restart at 0, so the
            // second block lands at 0x20 right after the first. That gives a size of 48.
            File.WriteAllText(hex, Hex.Data(first) + Hex.Line(2, 0, new byte[] { 0x00, 0x02 }) + Hex.File(second));
            byte[] image;
            long size;
            new Bootloader().LoadHexBin(hex, out image, out size);
            Assert.Equal(48, size);
            Assert.Equal(first.Concat(second), image);
        }
    }
}
