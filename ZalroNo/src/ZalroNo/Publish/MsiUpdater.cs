/*
 * Checks a download location from app settings for a newer installer package and launches it.
 * CheckUpdate compares the server's Last-Modified time, or a cached copy of it in workDir, with
 * the entry executable's write time. It then downloads or reuses the package in workDir, reads its
 * version from the MSI Property table or a sibling .txt file, and compares that with
 * Application.ProductVersion. The outcome is kept in static flags shared by all callers. Update
 * launches the package only after CheckUpdate has set IsNewVersionAvailable.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WindowsInstaller;
using Microsoft.Win32;
using System.Configuration;
using System.IO;
using System.Net;

namespace ZalroNo.Publish
{
    public class MsiUpdater
    {
        /// <summary>
        /// App settings key holding the package address. When it is empty, every check and update
        /// does nothing.
        /// </summary>
        private const string UPDATE_URI_ADRESS = "UpdateUriAdress";

        /// <summary>
        /// Name of the text file in workDir that holds the server Last-Modified time of the package
        /// last fetched successfully.
        /// </summary>
        private const string URL_FILE_LAST_MODIFIED_TIME = "urlFileLastModifiedTime.txt";

        /// <summary>
        /// Null before a check and whenever no package was found. Empty when the package version
        /// could not be read.
        /// </summary>
        private static string _msiVersion;
        public static string MsiVersion
        {
            get { return _msiVersion; }
        }

        private static bool _isNewVersionAvailable = false;
        /// <summary>
        /// Check this after calling CheckUpdate.
        /// </summary>
        public static bool IsNewVersionAvailable
        {
            get { return _isNewVersionAvailable; }
        }

        private static bool _isUpToDate = false;
        /// <summary>
        /// True when manifest/application is uptodate.
        /// </summary>
        public static bool IsUpToDate
        {
            get { return _isUpToDate; }
        }

        private static bool _isChecking = false;
        /// <summary>
        /// True while CheckUpdate is running.
        /// </summary>
        public static bool IsChecking
        {
            get { return _isChecking; }
        }

        private static bool _wasNewVersionChanged = false;
        /// <summary>
        /// WorkDir needed, to know if this is a new File or not.
        /// </summary>
        public static bool WasNewVersionChanged
        {
            get { return _wasNewVersionChanged; }
        }

        /// <summary>
        /// Runs while the _isChecking flag is clear; a call made during a run returns without doing
        /// anything. workDir holds the downloaded package and the timestamp file. isForceUpdate
        /// reports a new version even when the version numbers show none.
        /// </summary>
        public static void CheckUpdate(string workDir, bool isForceUpdate)
        {
            if (!_isChecking)
            {
                _isChecking = true;

                try
                {
                    // Results of the previous run are cleared first, so a run that fails partway
                    // leaves no stale answer.
                    _msiVersion = null;
                    _isNewVersionAvailable = false;
                    _isUpToDate = false;
                    _wasNewVersionChanged = false;
                    var srcAddress = GetUpdateUriAdress();

                    if (!string.IsNullOrEmpty(srcAddress) && !string.IsNullOrEmpty(workDir))
                    {
                        var appExeLastModifiedTime = GetFileLastModifiedAppExe();
                        var urlFileLastModifiedTime = GetFileLastModifiedByUrl(srcAddress);
                        if (urlFileLastModifiedTime == null)
                        {
                            // If the server cannot be reached, the cached time stands in for it.
                            // In that case IsDownloadedMsiUpdated compares the file with itself
                            // and is true, so the cached package is reused rather than downloaded.
                            urlFileLastModifiedTime = ReadDateTimeFromTextFile(workDir, URL_FILE_LAST_MODIFIED_TIME);
                        }

                        // Taken when forced, when the exe time is unknown, or when the exe is
                        // older than the server file. For example, an exe written at 10:00 with a
                        // package modified at 11:00 goes this way; without any server time nothing
                        // happens.
                        if ((isForceUpdate && urlFileLastModifiedTime.HasValue) ||
                            (!appExeLastModifiedTime.HasValue && urlFileLastModifiedTime.HasValue) ||
                            (appExeLastModifiedTime.HasValue && urlFileLastModifiedTime.HasValue && appExeLastModifiedTime < urlFileLastModifiedTime))
                        {
                            // The package is downloaded again only when the stored time differs
                            // from the server time.
                            var updateFile = IsDownloadedMsiUpdated(workDir, urlFileLastModifiedTime.Value) ? GetDownloadMsiPath(srcAddress, workDir) : DownloadUpdate(srcAddress, workDir);

                            if (!string.IsNullOrEmpty(updateFile) && File.Exists(updateFile))
                            {
                                // The time is stored only after the package exists on disk, so a
                                // failed download is retried on the next check.
                                WriteDateTimeToTextFile(workDir, URL_FILE_LAST_MODIFIED_TIME, urlFileLastModifiedTime.Value);
                                _msiVersion = GetDownloadUpdateFileVersion(updateFile);
                                var productVersion = Application.ProductVersion;
                                if (!string.IsNullOrEmpty(_msiVersion) && !string.IsNullOrEmpty(productVersion))
                                {
                                    var msiVersion = ParseVersion(_msiVersion);
                                    var appVersion = ParseVersion(productVersion);
                                    _isNewVersionAvailable = isForceUpdate || (msiVersion != 0 && appVersion != 0 && msiVersion > appVersion);
                                    if (!_isNewVersionAvailable)
                                    {
                                        _isUpToDate = true;
                                    }

                                }
                                else
                                {
                                    // With either version unknown, the package is offered as new.
                                    _isNewVersionAvailable = true;
                                }

                                if (_isNewVersionAvailable)
                                {
                                    CheckWasNewVersionChanged(workDir, _msiVersion);
                                }
                            }
                        }
                        else if(urlFileLastModifiedTime.HasValue)
                        {
                            var updateFile = IsDownloadedMsiUpdated(workDir, urlFileLastModifiedTime.Value) ? GetDownloadMsiPath(srcAddress, workDir) : DownloadUpdate(srcAddress, workDir);

                            if (!string.IsNullOrEmpty(updateFile) && File.Exists(updateFile))
                            {
                                WriteDateTimeToTextFile(workDir, URL_FILE_LAST_MODIFIED_TIME, urlFileLastModifiedTime.Value);
                                _isUpToDate = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //don't handle
                }

                // Reset outside the try, so an exception thrown anywhere above still allows later
                // checks.
                _isChecking = false;
            }
        }

        /// <summary>
        /// Starts the cached package only if the last CheckUpdate found a new version and the
        /// timestamp file still exists. Errors from starting the process are ignored.
        /// </summary>
        public static void Update(string workDir)
        {
            if (_isNewVersionAvailable)
            {
                var srcAddress = ReadAppSettings(UPDATE_URI_ADRESS);

                if (!string.IsNullOrEmpty(srcAddress))
                {
                    var updateFile = GetDownloadMsiPath(srcAddress, workDir);
                    if (!string.IsNullOrEmpty(updateFile) && File.Exists(updateFile) &&
                        ReadDateTimeFromTextFile(workDir, URL_FILE_LAST_MODIFIED_TIME) != null)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(updateFile);
                        }
                        catch { }
                    }
                }
            }
        }

        public static string GetUpdateUriAdress()
        {
            return ReadAppSettings(UPDATE_URI_ADRESS);
        }

        public static bool IsQA()
        {
            var uriAdress = GetUpdateUriAdress();
            // Case-insensitive match of a "/qa/" segment anywhere in the address.
            return !string.IsNullOrEmpty(uriAdress) && uriAdress.ToLower().Contains("/qa/");
        }

        public static bool IsNotUpdatable()
        {
            var uriAdress = GetUpdateUriAdress();
            return string.IsNullOrEmpty(uriAdress);
        }

        #region Private

        /// <summary>
        /// Returns null when the key is absent or the configuration cannot be read.
        /// </summary>
        private static string ReadAppSettings(string key)
        {
            try
            {
                var appSettings = ConfigurationManager.AppSettings;
                return appSettings[key];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the path of the cached package, or null if the address is empty or anything
        /// fails.
        /// </summary>
        private static string DownloadUpdate(string srcAddress, string workDir)
        {
            if (!string.IsNullOrEmpty(srcAddress))
            {
                try
                {
                    if (!Directory.Exists(workDir))
                    {
                        Directory.CreateDirectory(workDir);
                    }

                    var saveTempPath = GetDownloadMsiPath(srcAddress, workDir);
                    // A .zip source is saved under the package's base name with a .zip extension.
                    // For example, a source ending in Setup.zip with no cached file downloads to
                    // workDir\Setup.zip, and the target stays workDir\Setup.msi.
                    var saveZipPath = Path.GetExtension(srcAddress) == ".zip" ? Path.Combine(Path.GetDirectoryName(saveTempPath), Path.GetFileNameWithoutExtension(saveTempPath) + ".zip") : saveTempPath;
                    var webClient = new WebClient();
                    webClient.DownloadFile(srcAddress, saveZipPath);
                    if (Path.GetExtension(srcAddress) == ".zip")
                    {
                        Unzip(saveZipPath, saveTempPath);
                    }

                    // The path is looked up again because the extracted package may carry an
                    // extension other than .msi.
                    saveTempPath = GetDownloadMsiPath(srcAddress, workDir);
                    if (File.Exists(saveTempPath))
                    {
                        return saveTempPath;
                    }
                }
                catch (Exception)
                {
                    //catch invalidsrcfileaddress...
                }
            }
            return null;
        }

        /// <summary>
        /// saveTempPath is the downloaded zip and savePath the target package path. The zip is
        /// extracted into a sibling folder named after it, then the zip is deleted.
        /// </summary>
        private static void Unzip(string saveTempPath, string savePath)
        {
            var folder = Path.Combine(Path.GetDirectoryName(saveTempPath), Path.GetFileNameWithoutExtension(saveTempPath));
            Utl.Unzip(saveTempPath, folder);

            try
            {
                File.Delete(saveTempPath);
            }
            catch (Exception) { }

            var saveFolder = Path.GetDirectoryName(savePath);
            // Every non-.txt file in the target folder is removed, so packages from earlier
            // downloads do not linger. The .txt files, including the timestamp file, are kept.
            foreach (var file in Directory.GetFiles(saveFolder))
            {
                if (Path.GetExtension(file) != ".txt")
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }

            // Only top-level extracted files are copied, each renamed to the target base name with
            // its own extension. For example, Installer.msi and Installer.txt become Setup.msi and
            // Setup.txt, overwriting older copies.
            foreach (var file in Directory.GetFiles(folder))
            {
                try
                {
                    File.Copy(file, Path.Combine(Path.GetDirectoryName(savePath), Path.GetFileNameWithoutExtension(savePath) + Path.GetExtension(file)), true);
                }
                catch (Exception) { }
            }

            try
            {
                Directory.Delete(folder, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// True only when a stored time exists and equals the given one exactly. A missing workDir
        /// or a missing or unreadable file gives false.
        /// </summary>
        private static bool IsDownloadedMsiUpdated(string workDir, DateTime urlFileLastModifiedTime)
        {
            if (!string.IsNullOrEmpty(workDir))
            {
                var lastTime = ReadDateTimeFromTextFile(workDir, URL_FILE_LAST_MODIFIED_TIME);
                return lastTime == urlFileLastModifiedTime;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Prefers an existing non-.txt, non-.zip file in workDir whose base name matches the
        /// source's. Otherwise it falls back to &lt;name&gt;.msi, so a folder holding only the zip
        /// still gets the .msi path. Returns an empty string if either argument is empty.
        /// </summary>
        private static string GetDownloadMsiPath(string srcAddress, string workDir)
        {
            if (!string.IsNullOrEmpty(srcAddress) && !string.IsNullOrEmpty(workDir))
            {
                string path = null;
                if (Directory.Exists(workDir) && (Directory.GetFiles(workDir)?.Length ?? 0) > 0 && Directory.GetFiles(workDir).Any(x => Path.GetExtension(x) != ".txt" && Path.GetFileNameWithoutExtension(x) == Path.GetFileNameWithoutExtension(srcAddress)))
                {
                                        path = Directory.GetFiles(workDir).FirstOrDefault(x => Path.GetExtension(x) != ".txt" && Path.GetExtension(x) != ".zip" && Path.GetFileNameWithoutExtension(x) == Path.GetFileNameWithoutExtension(srcAddress));
                }

                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(workDir, Path.GetFileNameWithoutExtension(srcAddress) + ".msi");
                }

                return path;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// For .msi files the ProductVersion property gets ".0" appended to form four fields. For
        /// any other package the version is the whole text of the sibling .txt file with the same
        /// base name. Returns empty if neither source works.
        /// </summary>
        private static string GetDownloadUpdateFileVersion(string updateFile)
        {
            if (!string.IsNullOrEmpty(updateFile))
            {
                if (Path.GetExtension(updateFile) == ".msi")
                {
                    var version = GetMsiProperty(updateFile, "ProductVersion");
                    return string.IsNullOrEmpty(version) ? version : version + ".0";
                }

                if (File.Exists(Path.Combine(Path.GetDirectoryName(updateFile), Path.GetFileNameWithoutExtension(updateFile) + ".txt")))
                {
                    try
                    {
                        return File.ReadAllText(Path.Combine(Path.GetDirectoryName(updateFile), Path.GetFileNameWithoutExtension(updateFile) + ".txt"));
                    }
                    catch { }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the Windows Installer COM object to open the database read-only (mode 0). The
        /// property name is bound as parameter 1 of the query. Any COM or query failure gives an
        /// empty string.
        /// </summary>
        private static string GetMsiProperty(string msiFile, string property)
        {
            var version = string.Empty;
            try
            {
                Type classType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
                object installerObj = Activator.CreateInstance(classType);
                Installer installer = installerObj as Installer;
                Database database = installer.OpenDatabase(msiFile, 0);
                string sql = "SELECT Value FROM Property WHERE Property=?";
                WindowsInstaller.View view = database.OpenView(sql);
                Record parameters = installer.CreateRecord(1);
                parameters[1] = property;
                view.Execute(parameters);
                Record record = view.Fetch();
                if (record != null)
                    version = record[1];
                view.Close();
                Marshal.FinalReleaseComObject(database);
            }
            catch (Exception)
            {
            }

            return version;
        }

        private static DateTime? ReadDateTimeFromTextFile(string workDir, string fileName)
        {
            var file = Path.Combine(workDir, fileName);
            if (File.Exists(file))
            {
                StreamReader streamReader = new StreamReader(file);
                var text = streamReader.ReadLine();
                streamReader.Close();
                streamReader.Dispose();
                // Parsed with the current culture, matching how WriteDateTimeToTextFile wrote it.
                // Text that does not parse gives null.
                return DateTime.TryParse(text, out DateTime retVal) ? retVal : (DateTime?)null;
            }
            return null;
        }

        private static void WriteDateTimeToTextFile(string workDir, string fileName, DateTime lastTime)
        {
            var file = Path.Combine(workDir, fileName);
            StreamWriter streamWriter = new StreamWriter(file);
            // Written in the current culture's default format, which keeps whole seconds. That is
            // enough for the exact equality test, because HTTP Last-Modified times carry whole
            // seconds.
            streamWriter.WriteLine(lastTime);
            streamWriter.Close();
            streamWriter.Dispose();
        }

        private static long ParseVersion(string version)
        {
            long retval = 0;
            try
            {
                var digits = version.Split(new char[] { '.' });
                int first = 0, second = 0, third = 0, fourth = 0;
                if (digits.Length >= 1)
                {
                    first = int.Parse(digits[0]);
                }
                if (digits.Length >= 2)
                {
                    second = int.Parse(digits[1]);
                }
                if (digits.Length >= 3)
                {
                    third = int.Parse(digits[2]);
                }
                if (digits.Length >= 4)
                {
                    fourth = int.Parse(digits[3]);
                }
                retval = (((long)first * 65536 + second) * 65536 + third) * 65536 + fourth;
            }
            catch { }

            return retval;
        }

        private static string StandardiseVersion(string version)
        {
            var retval = version;
            try
            {
                var digits = version.Split(new char[] { '.' });
                int first = 0, second = 0, third = 0, fourth = 0;
                if (digits.Length >= 1)
                {
                    first = int.Parse(digits[0]);
                }
                if (digits.Length >= 2)
                {
                    second = int.Parse(digits[1]);
                }
                if (digits.Length >= 3)
                {
                    third = int.Parse(digits[2]);
                }
                if (digits.Length >= 4)
                {
                    fourth = int.Parse(digits[3]);
                }
                retval = first.ToString() + "." + second.ToString() + "." + third.ToString() + "." + fourth.ToString();
            }
            catch { }

            return retval;
        }

        /// <summary>
        /// Sends a plain request and reads only the Last-Modified header before closing the
        /// response. Any network or HTTP error gives null.
        /// </summary>
        private static DateTime? GetFileLastModifiedByUrl(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                DateTime lastModified = response.LastModified;
                response.Close();
                return lastModified;
            }
            catch (Exception)
            {
                //ignore
            }

            return null;
        }

        /// <summary>
        /// Gives null when there is no entry assembly or its file cannot be read.
        /// </summary>
        private static DateTime? GetFileLastModifiedAppExe()
        {
            try
            {
                var fileLocation = Assembly.GetEntryAssembly().Location;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileLocation);
                return fileInfo.LastWriteTime;
            }
            catch
            {
                //ignore
            }

            return null;
        }

        /// <summary>
        /// The version is stored under the last folder name of workDir. The flag is set when the
        /// stored value differs from the new one, and the new one is then saved, so the next run
        /// with the same version clears the flag.
        /// </summary>
        private static void CheckWasNewVersionChanged(string workDir, string newUpdateVersion)
        {
            if (!string.IsNullOrEmpty(workDir))
            {
                var folderName = Path.GetFileName(workDir);
                var oldUpdateVersion = Utl.IsolatedStorageGet(folderName);

                _wasNewVersionChanged = oldUpdateVersion != newUpdateVersion; 

                Utl.IsolatedStorageSet(folderName, newUpdateVersion);
            }
        }

		#endregion
	}
}
