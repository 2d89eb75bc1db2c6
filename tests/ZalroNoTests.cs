/*
 * Tests the ZalroNo list dialog, owner-drawn combo box, backlight colour maths, manifest reader,
 * utility helpers and update dialog with xUnit. The update test serves a zip from a local
 * HttpListener on a fixed port and then reads the static MsiUpdater flags. It also writes to a
 * fixed folder under LocalApplicationData. Parallel test runs are turned off for the whole
 * assembly, so these tests never run side by side over that port, those flags or that folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;
using ZalroNo;
using ZalroNo.KControls;
using ZalroNo.Publish;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ZalroNoTests
    {
        [Fact]
        public void ListDialogSelectsOneItemInItsColumns()
        {
            Ui.Run(() =>
            {
                var dlg = new KListDlg(new List<string> { "One", "Two", "Three", "Four", "Five" }, "Pick", "Choose", true);
                // Two columns are set and index 1 is selected before Show. The check after Show
                // then confirms the preset selection survives building the toggles.
                dlg.SetNumColumns(2);
                dlg.SetCurrentSelection(1);
                dlg.Show();
                Application.DoEvents();

                var toggles = Ui.All(dlg).OfType<KToggle>().ToList();
                Assert.Equal(5, toggles.Count);
                Assert.Equal(1, dlg.GetSelectedIndex());
                var table = (TableLayoutPanel)toggles[0].Parent;
                // TableLayoutPanelCellPosition takes (column, row). With two columns, item 3 at
                // (1, 1) means the items fill row by row: 3 % 2 = 1 gives the column and 3 / 2 = 1
                // gives the row.
                Assert.Equal(new TableLayoutPanelCellPosition(1, 1), table.GetPositionFromControl(toggles[3]));

                Ui.Click(toggles[3]);
                Assert.Equal(3, dlg.GetSelectedIndex());
                // After the click, exactly one toggle may be selected, so choosing item 3 must
                // clear the earlier selection at index 1.
                Assert.Single(toggles, t => t.Selected);

                Ui.Click(Ui.Button(dlg, "OK"));
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
            });
        }

        [Fact]
        public void ComboBoxPaintsItsOwnFace()
        {
            Ui.Run(() =>
            {
                using (var combo = new KComboBox() { Size = new Size(120, 24) })
                using (var bitmap = new Bitmap(120, 24))
                {
                    combo.Items.AddRange(new object[] { "Alpha", "Beta", "Gamma" });
                    combo.SelectedIndex = 1;
                    combo.DrawToBitmap(bitmap, new Rectangle(0, 0, 120, 24));
                    // The point 5 pixels in from the right edge at mid-height must carry the
                    // style's normal button colour. This shows the control paints its own
                    // drop-down area instead of leaving it to the system.
                    Assert.Equal(KStyle.K_STYE_BUTTON_NORMAL.ToArgb(), bitmap.GetPixel(120 - 5, 12).ToArgb());
                    // Near the top middle, the face must be white.
                    Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(60, 3).ToArgb());
                }
            });
        }

        [Fact]
        public void BacklightColorFromStepsAndLevel()
        {
            Assert.Equal(Color.FromArgb(0xAB, 0x00, 0xFF).ToArgb(), new BacklightColor(2, 0, 9, 1).RgbColor.ToArgb());
            var off = new BacklightColor(3, 3, 3, 0);
            // Level 0 gives black even though all three steps are non-zero.
            Assert.Equal(Color.Black.ToArgb(), off.RgbColor.ToArgb());
            // Level is changed on the same instance, so RgbColor must be recomputed from the new
            // level and not cached at construction.
            off.Level = 2;
            Assert.Equal(Color.White.ToArgb(), off.RgbColor.ToArgb());
            // The copy constructor is checked through R; the expected value is 0 although the
            // source was built with a first step of 3.
            Assert.Equal(0, new BacklightColor(new BacklightColor(3, 1, 1, 0)).R);
        }

        [Fact]
        public void ManifestDescriptionReadsTheDescription()
        {
            var file = Path.GetTempFileName();
            // This is a minimal ClickOnce-style manifest. The description attributes are in the
            // asmv2 namespace, so the reader has to resolve them by that namespace.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><asmv1:assembly xmlns:asmv1=\"urn:schemas-microsoft-com:asm.v1\" xmlns:asmv2=\"urn:schemas-microsoft-com:asm.v2\">"
                + "<assemblyIdentity name=\"kUpload.exe\"/><description asmv2:publisher=\"Pub\" asmv2:suiteName=\"Suite\" asmv2:product=\"KUpload\" asmv2:iconFile=\"k.ico\"/></asmv1:assembly>");
            var manifest = new ManifestDescription(file);
            Assert.Equal("Pub", manifest.Publisher);
            Assert.Equal("Suite", manifest.SuiteName);
            Assert.Equal("KUpload", manifest.Product);
            Assert.Equal("k.ico", manifest.IconFile);

            // A manifest path that does not exist must not throw from the constructor; the
            // properties simply come back null.
            var none = new ManifestDescription(Path.Combine(Path.GetTempPath(), "missing.manifest"));
            Assert.Null(none.Product);
        }

        [Fact]
        public void UtlKeepsValuesAndMatchesModelLists()
        {
            // A fresh GUID makes the key new on every run, so the first Get must return null
            // whatever earlier runs stored.
            var key = "test_" + Guid.NewGuid().ToString("N");
            Assert.Null(Utl.IsolatedStorageGet(key));
            Utl.IsolatedStorageSet(key, "/tmp/log.txt");
            Assert.Equal("/tmp/log.txt", Utl.IsolatedStorageGet(key));

            Assert.True(Utl.IsWaitAndHandshakeAfterUploadingDevice("vs-84uhd"));
            Assert.False(Utl.IsWaitAndHandshakeAfterUploadingDevice("VS-84"));
            Assert.True(Utl.IsWaitToUpgradeOKAfterUploadingDevice("VP-440"));
            Assert.False(Utl.IsWaitToUpgradeOKAfterUploadingDevice("VS-42UHD"));
        }

        /// <summary>
        /// Serves kUpload.zip, holding setup.exe and setup.txt with the given version, on the
        /// address of the tests' UpdateUriAdress setting.
        /// </summary>
        static HttpListener ServeUpdate(string version, DateTime modified)
        {
            // The zip is built once into memory, and every request gets the same bytes from
            // ToArray.
            var zipStream = new MemoryStream();
            using (var zip = new ZipFile())
            {
                zip.AddEntry("setup.exe", "installer");
                zip.AddEntry("setup.txt", version);
                zip.Save(zipStream);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18765/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        // The "R" format writes an RFC 1123 date, which must be in UTC, hence
                        // ToUniversalTime.
                        context.Response.Headers.Add("Last-Modified", modified.ToUniversalTime().ToString("R"));
                        var bytes = zipStream.ToArray();
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static string Status(Form dialog)
        {
            // The dialog's first Label in control order is taken as its status line.
            return Ui.All(dialog).OfType<Label>().First().Text;
        }

        [Fact]
        public void UpdateDialogSaysWhatTheCheckFound()
        {
            Ui.Run(() =>
            {
                var workDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Test Publisher", "Test Product Update");
                // Files left over from an earlier run would let the existence checks below pass
                // without a fresh download.
                if (Directory.Exists(workDir))
                    Directory.Delete(workDir, true);

                var dialog = new AppVersionUpdaterDialog("Test Product", "Test Publisher");
                var listener = ServeUpdate("99.0.0.0", DateTime.Now.AddMinutes(-5));
                try
                {
                    dialog.CheckForUpdate();
                    Assert.True(MsiUpdater.IsNewVersionAvailable);
                    Assert.Contains("A new version 99.0.0.0 is available", Status(dialog));
                    // The downloaded setup.txt and setup.exe are expected to be stored as
                    // kUpload.txt and kUpload.exe.
                    Assert.Equal("99.0.0.0", File.ReadAllText(Path.Combine(workDir, "kUpload.txt")));
                    Assert.True(File.Exists(Path.Combine(workDir, "kUpload.exe")));
                    Assert.True(Ui.Button(dialog, "Update").ButtonEnabled);
                }
                finally
                {
                    // The listener is closed in finally, so the fixed port is freed for the second
                    // server even if an assertion fails.
                    listener.Close();
                }

                // The second server offers a lower version with a later Last-Modified than the
                // first. The same dialog must then report up to date and disable Update.
                listener = ServeUpdate("0.0.0.1", DateTime.Now.AddMinutes(-1));
                try
                {
                    dialog.CheckForUpdate();
                    Assert.True(MsiUpdater.IsUpToDate);
                    Assert.Contains("is up to date", Status(dialog));
                    Assert.False(Ui.Button(dialog, "Update").ButtonEnabled);
                }
                finally
                {
                    listener.Close();
                }
            });
        }
    }
}
