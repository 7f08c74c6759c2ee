/*
 * Runs Form1's config, report and firmware jobs over /tmp/ttyV0 against a device process that
 * keeps its memories as files in DEVICE_DIR, and compares those files with what was sent. Tests
 * run one at a time, set by the assembly attribute, because they share the port, the device files
 * and names in the temp directory. Saved runs a config read so that the device has finished saving
 * the previous job before its file is read. The Hex class builds Intel HEX text for these tests
 * and for BarePortTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENTEVIA.Tests
{
    // The jobs through Form1 against the device stand-in on /tmp/ttyV0 (stubs/device/env.sh), its memories in $DEVICE_DIR.
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Left null when the variable is unset, which makes every Path.Combine with Dir throw.
        /// </summary>
        static readonly string Dir = Environment.GetEnvironmentVariable("DEVICE_DIR");
        readonly Form1 form = new Form1();

        public DeviceTests()
        {
            form.PortRS232.PortName = "/tmp/ttyV0";
            form.PortRS232.Open();
        }

        public void Dispose()
        {
            form.PortRS232.Close();
            form.Dispose();
        }

        /// <summary>
        /// A fixed seed gives the same bytes on every run. Each test uses its own seed so its data
        /// differs from the others'.
        /// </summary>
        internal static byte[] Random(int size, int seed)
        {
            byte[] data = new byte[size];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Overwrites any file of that name in the temp directory.
        /// </summary>
        internal static string Temp(string name, byte[] data)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, data);
            return path;
        }

        // The stand-in answers one command after another: once a read is done, the file of the job before is saved.
        byte[] Saved(string name)
        {
            // Besides syncing, the read leaves the device's normal config in cfg_read.bin, which
            // the config tests look at afterwards.
            Assert.Equal(0, form.CzytajKonfig(Path.Combine(Path.GetTempPath(), "cfg_read.bin")));
            return File.ReadAllBytes(Path.Combine(Dir, name));
        }

        [Fact]
        public void Konfiguracja_ZapisanaOdczytanaTaSama()
        {
            byte[] cfg = Random(1024, 1);
            // Target 0 writes konfig.bin, and reading the normal config back gives the same bytes.
            Assert.Equal(0, form.ZapiszKonfig(Temp("cfg.bin", cfg), 0));
            Assert.Equal(cfg, Saved("konfig.bin"));
            Assert.Equal(cfg, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "cfg_read.bin")));
        }

        [Fact]
        public void Administrator_ZapisDoKonfiguracjiAdministratora()
        {
            byte[] cfg = Random(1024, 2);
            // Target 1 writes admfig.bin, and the normal config read back must differ from the
            // data just written.
            Assert.Equal(0, form.ZapiszKonfig(Temp("adm.bin", cfg), 1));
            Assert.Equal(cfg, Saved("admfig.bin"));
            Assert.NotEqual(cfg, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "cfg_read.bin")));
        }

        [Fact]
        public void Raporty_OdczytaneJakWUrzadzeniu()
        {
            byte[] reports = Random(64000, 3);
            // The reports are put straight into the device's file, and then the read must return
            // all 64000 bytes unchanged.
            File.WriteAllBytes(Path.Combine(Dir, "raporty.bin"), reports);
            string read = Path.Combine(Path.GetTempPath(), "raporty_read.bin");
            Assert.Equal(0, form.CzytajRaporty(read));
            Assert.Equal(reports, File.ReadAllBytes(read));
        }

        [Theory]
        [InlineData(false, "fw.bin")]
        [InlineData(true, "fw2.bin")]
        public void WymianaFW_UrzadzenieMaObrazPoSzyfrowaniu(bool slave, string saved)
        {
            string hex = Path.Combine(Path.GetTempPath(), "fw.hex");
            File.WriteAllText(hex, Hex.File(Random(300, 4)));
            // The target file is deleted first, so only this transfer can produce it: fw.bin for
            // the main device and fw2.bin for the slave.
            File.Delete(Path.Combine(Dir, saved));
            Assert.Equal(0, form.WymianaFW(hex, slave));

            var bootloader = new Bootloader();
            byte[] image, encrypted;
            long size;
            bootloader.LoadHexBin(hex, out image, out size);
            bootloader.szyfrowanie(ref image, out encrypted, ref size);
            // The expected bytes come from the same LoadHexBin and szyfrowanie calls Form1 uses,
            // so this checks the transfer rather than the cipher.
            Assert.Equal(encrypted, Saved(saved));
        }

        // Records land at their addresses, past 64 KiB through an extended linear address record; gaps stay erased.
        [Fact]
        public void WymianaFW_ObrazWedlugAdresowRekordow()
        {
            byte[] low = Random(20, 6), high = Random(20, 7), image;
            string hex = Path.Combine(Path.GetTempPath(), "fw_adresy.hex");
            // 20 bytes land at 0x100. A type 04 record with 00 01 sets the upper address to
            // 0x10000, so data at 0x20 lands at 0x10020 to 0x10033. The size is 0x10033 + 1 =
            // 0x10034, and bytes never written, such as 0 and 0x10000, stay 255.
            File.WriteAllText(hex, Hex.Line(0, 0x100, low) + Hex.Line(4, 0, new byte[] { 0, 1 }) + Hex.Line(0, 0x20, high) + Hex.Line(1, 0, new byte[0]));
            long size;
            new Bootloader().LoadHexBin(hex, out image, out size);
            Assert.Equal(0x10034, size);
            Assert.Equal(low, image.Skip(0x100).Take(20));
            Assert.Equal(high, image.Skip(0x10020).Take(20));
            Assert.Equal(new byte[] { 255, 255 }, new[] { image[0], image[0x10000] });
        }

        [Fact]
        public void WymianaFW_NieobslugiwanyFormat()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            var shown = new List<string>();
            // The Tick handler runs on this thread, so it only fires while a message loop runs
            // inside WymianaFW, such as that of a modal dialog. It records and closes every form
            // except Form1.
            timer.Tick += (s, e) =>
            {
                var open = new List<Form>();
                // Forms are copied out first because closing one changes Application.OpenForms
                // while it is being walked.
                foreach (Form f in Application.OpenForms) if (f != form) open.Add(f);
                foreach (Form f in open) { shown.Add(f.Text); f.Close(); }
            };
            timer.Start();
            File.Delete(Path.Combine(Dir, "fw.bin"));
            Assert.Equal(-1, form.WymianaFW(Temp("x.bin", Random(300, 5)), false));
            timer.Stop();
            // Exactly one window must have opened, and no fw.bin may exist, showing nothing
            // reached the device.
            Assert.Single(shown);
            Assert.False(File.Exists(Path.Combine(Dir, "fw.bin")));
        }
    }

    static class Hex
    {
        internal static string Line(int type, int address, byte[] data)
        {
            // A record is length, address high byte, address low byte, type, the data, and then a
            // checksum; only the low 16 bits of the address are kept.
            var rec = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            rec.AddRange(data);
            byte sum = 0;
            // Subtracting every byte makes the whole record, checksum included, sum to 0 mod 256.
            // For example, Line(1, 0, empty) gives 00 00 00 01 plus the sum 0xFF, which is
            // ":00000001FF".
            foreach (byte b in rec) sum -= b;
            rec.Add(sum);
            return ":" + BitConverter.ToString(rec.ToArray()).Replace("-", "") + "\r\n";
        }

        internal static string Data(byte[] data)
        {
            string text = "";
            for (int i = 0; i < data.Length; i += 16)
            {
                // Records hold 16 bytes each at their offset, so 20 bytes become 16 at 0x0000 and
                // 4 at 0x0010.
                byte[] line = new byte[Math.Min(16, data.Length - i)];
                Array.Copy(data, i, line, 0, line.Length);
                text += Line(0, i, line);
            }
            return text;
        }

        internal static string File(byte[] data)
        {
            // Appends the end-of-file record, type 01 with no data.
            return Data(data) + Line(1, 0, new byte[0]);
        }
    }
}
