/*
 * Checks the packet reader against packets built in the test itself. MakePacket writes an info.xml
 * that describes a firmware file and a text file, then zips it together with both files. The tests
 * open that zip through kPacketReader and compare what it parsed with what was written. Each call
 * uses a fresh temporary directory, which also serves as the reader's work directory. The
 * remaining tests cover file-type mapping by name, KCRC against the standard CRC-16 check values,
 * and the XML round trip of AdvancedParamSet.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using kPacketRead;
using Xunit;

namespace Tests
{
    public class PacketReadTests
    {
        /// <summary>
        /// Builds a packet the way the maker's packer does: info.xml and the files in a zip, a .kpt
        /// with the reader's password, a .kptw without one.
        /// </summary>
        public static string MakePacket(string dir, string extension, string models, byte[] firmware, bool precise = false, Action<AdvancedParamSet> adjust = null, int crcChange = 0)
        {
            // Init runs first so every field has its default. The UDP packet size is then set to
            // 64, and the caller's adjust runs after that, so it can still override the value.
            var set = new AdvancedParamSet();
            set.Init();
            set.UdpParam.PacketSize = 64;
            if (adjust != null)
                adjust(set);
            // The declared CRC is the real KCRC of the image plus crcChange, so any non-zero
            // crcChange makes info.xml disagree with its own firmware; a checksum of 1000 with
            // crcChange 1 is declared as 1001.
            var crc = new KCRC(0).ComputeChecksum(firmware) + crcChange;
            var modelXml = new StringBuilder();
            // Each space-separated name becomes its own Model element; an empty models string
            // still yields one element with an empty name.
            foreach (var m in models.Split(' '))
                modelXml.Append("<Model name=\"" + m + "\"/>");
            var info = "<?xml version=\"1.0\"?><Packet>" + modelXml + "<Version name=\"2.01\"/>"
                + "<PacketSize name=\"200\"/><FSFormat name=\"yes\"/><PreciseModelName name=\"" + (precise ? "yes" : "no") + "\"/>"
                + "<IsLoadDoneSend name=\"yes\"/><SleepTime name=\"2\"/><Files>"
                + "<File name=\"main.kfw\" type=\"FIRMWARE\" crc=\"" + crc + "\" size=\"" + firmware.Length + "\">"
                + "<FileParam EraseStartBlock=\"1\" EraseNumberOfBlocks=\"4\" EraseMemoryDeviceNumber=\"0\" LoadStartAddress=\"\" LoadSize=\"\" LoadMemoryDeviceNumber=\"\"/></File>"
                + "<File name=\"notes.txt\" type=\"TEXT\" crc=\"" + new KCRC(0).ComputeChecksum(Encoding.ASCII.GetBytes("abc")) + "\" size=\"3\"/></Files>"
                + set.GetSerializedXml() + "</Packet>";
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "fw" + extension);
            using (var zip = new ZipFile())
            {
                // Only the .kpt form is encrypted, with the reader's password; any other extension
                // is written without one.
                if (extension == ".kpt")
                    zip.Password = "123";
                zip.AddEntry("info.xml", info);
                zip.AddEntry("main.kfw", firmware);
                zip.AddEntry("notes.txt", Encoding.ASCII.GetBytes("abc"));
                zip.Save(path);
            }
            return path;
        }

        static string TempDir()
        {
            // The N format has no dashes, so each call gets a new directory name of hex digits
            // after the prefix.
            return Path.Combine(Path.GetTempPath(), "kpt_test_" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ReadsPasswordProtectedPacket()
        {
            var dir = TempDir();
            var firmware = Encoding.ASCII.GetBytes("firmware image bytes");
            var reader = new kPacketReader(MakePacket(dir, ".kpt", "VS-42UHD VS-84UHD", firmware), dir);

            // The reader keeps every model followed by a space, hence the space after the last
            // one.
            Assert.Equal("VS-42UHD VS-84UHD ", reader.info_model);
            Assert.Equal("2.01", reader.info_version);
            Assert.Equal(new[] { "main.kfw", "notes.txt" }, reader.files);
            Assert.Equal(new[] { "FIRMWARE", "TEXT" }, reader.types);
            // CRCs and sizes are kept as the strings from info.xml, so they are compared with
            // ToString of the numbers.
            Assert.Equal(new KCRC(0).ComputeChecksum(firmware).ToString(), reader.crcs[0]);
            Assert.Equal(firmware.Length.ToString(), reader.sizes[0]);
            Assert.True(reader.fsformat);
            Assert.True(reader.IsLoadDoneSend);
            Assert.Equal(2, reader.SleepBetweenFilesTimeSec);
            Assert.Equal(64, reader.AdvancedParamSet.UdpParam.PacketSize);
            var param = Assert.Single(reader.PacketFileParamList);
            Assert.True(param.IsApplyEraseToFile("main.bin"));
            Assert.False(param.IsApplyLoadToFile("main.kfw"));
            // Slashes are normalised and a doubled one is collapsed, so the path holds whether or
            // not workDirectory ends in a separator; extracted files land in kpt_temp under it.
            Assert.True(File.Exists(Path.Combine(reader.workDirectory.Replace("\\", "/"), "kpt_temp", "main.kfw").Replace("//", "/")));

            var console = new StringWriter();
            // The console is put back in finally, so a throw from the print cannot leave later
            // output redirected.
            var old = Console.Out;
            Console.SetOut(console);
            try { reader.printDataOnConsole(); } finally { Console.SetOut(old); }
            Assert.Contains("main.kfw                      FIRMWARE", console.ToString());

            reader.deleteFiles();
            // The path is joined without a separator, so this check relies on workDirectory ending
            // in one.
            Assert.False(Directory.Exists(reader.workDirectory.Replace("\\", "/") + "kpt_temp"));
        }

        [Fact]
        public void OpenPacketNeedsNoPasswordAndAWrongOneIsRefused()
        {
            var dir = TempDir();
            var reader = new kPacketReader(MakePacket(dir, ".kptw", "X-100A", new byte[] { 1, 2, 3 }), dir);
            Assert.Equal("2.01", reader.info_version);

            // A .kpt that is not protected with the reader's password cannot be opened.
            var wrong = Path.Combine(dir, "wrong.kpt");
            using (var zip = new ZipFile())
            {
                zip.Password = "other";
                zip.AddEntry("info.xml", "<Packet/>");
                zip.Save(wrong);
            }
            // Any exception type is accepted, as long as the wrongly protected .kpt does not open.
            Assert.ThrowsAny<Exception>(() => new kPacketReader(wrong, dir));
        }

        [Fact]
        public void CheckModelLooseAndPrecise()
        {
            var dir = TempDir();
            // Loose matching ignores case, treats '_' and '-' alike and accepts a prefix: x-100
            // matches X_100A, and VS_84UHD matches VS-84UHD.
            var loose = new kPacketReader(MakePacket(dir, ".kptw", "X_100A VS-84UHD", new byte[] { 1 }), dir);
            Assert.True(loose.checkModel("x-100"));
            Assert.True(loose.checkModel("VS_84UHD"));
            Assert.False(loose.checkModel("Y-200"));

            // With PreciseModelName set to yes the whole name must match, still ignoring case and
            // '_' versus '-', so X-100 fails and x-100a passes. The packet sits in a new directory
            // while the work directory stays dir.
            var precise = new kPacketReader(MakePacket(TempDir(), ".kptw", "X_100A", new byte[] { 1 }, true), dir);
            Assert.False(precise.checkModel("X-100"));
            Assert.True(precise.checkModel("x-100a"));
        }

        [Fact]
        public void FileTypesMapFromExtensionAndName()
        {
            // Case is ignored and only the last extension counts, as a.b.rbf shows; a name without
            // a dot is UNKNOWN.
            Assert.Equal(kPacketReader.FileType.FIRMWARE, kPacketReader.GetFileType("a.KFW"));
            Assert.Equal(kPacketReader.FileType.MEMFILE, kPacketReader.GetFileType("a.mf"));
            Assert.Equal(kPacketReader.FileType.FPGA, kPacketReader.GetFileType("a.b.rbf"));
            Assert.Equal(kPacketReader.FileType.PACKET, kPacketReader.GetFileType("a.kptw"));
            Assert.Equal(kPacketReader.FileType.UNKNOWN, kPacketReader.GetFileType("noextension"));
            Assert.Equal("DANTE", kPacketReader.getFileType("x.dnt"));
            Assert.Equal(kPacketReader.FileType.KBOOT, kPacketReader.FileTypeFromString("KBOOT"));
            // FileTypeFromString accepts only an exact type name, so firmware-x maps to UNKNOWN.
            Assert.Equal(kPacketReader.FileType.UNKNOWN, kPacketReader.FileTypeFromString("firmware-x"));
        }

        [Fact]
        public void KcrcMatchesCrc16AndRunsAcrossCalls()
        {
            var data = Encoding.ASCII.GetBytes("123456789");
            // 0x31C3 and 0x29B1 are the CRC-16 check values of 123456789 for start values 0 and
            // 0xFFFF, that is, the XMODEM and CCITT-FALSE variants.
            Assert.Equal(0x31C3, new KCRC(0).ComputeChecksum(data));
            Assert.Equal(0x29B1, new KCRC(0xFFFF).ComputeChecksum(data));

            var crc = new KCRC(0);
            // ComputeFileChecksum carries its register across calls, so 1234 followed by 56789
            // gives the same 0x31C3 as a single pass. initCrc resets the register, so the whole
            // string gives that value again.
            crc.ComputeFileChecksum(Encoding.ASCII.GetBytes("1234"));
            Assert.Equal(0x31C3, crc.ComputeFileChecksum(Encoding.ASCII.GetBytes("56789")));
            crc.initCrc();
            Assert.Equal(0x31C3, crc.ComputeFileChecksum(data));
        }

        [Fact]
        public void AdvancedParamSetRoundTripAndRejects()
        {
            var set = new AdvancedParamSet();
            set.Init();
            set.UploadFWAndRestart = true;
            set.SerialParam.AvoidUploading = true;
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<Packet>" + set.GetSerializedXml() + "</Packet>");
            var back = AdvancedParamSet.DesrializeXml(file);
            Assert.True(back.UploadFWAndRestart);
            Assert.True(back.SerialParam.AvoidUploading);
            // These fields were never set, so 54 and 20 are Init's defaults coming back through
            // the XML.
            Assert.Equal(54, back.UsbParam.PacketSize);
            Assert.Equal(20, back.SerialParam.AcknowledgmentTimeOutInSec);

            // The block may open the file; a file without it gives null.
            File.WriteAllText(file, set.GetSerializedXml().Trim());
            // The serialized block may be the file's root element; a file without the block yields
            // null rather than throwing.
            Assert.True(AdvancedParamSet.DesrializeXml(file).SerialParam.AvoidUploading);
            File.WriteAllText(file, "<Packet/>");
            Assert.Null(AdvancedParamSet.DesrializeXml(file));
        }
    }
}
