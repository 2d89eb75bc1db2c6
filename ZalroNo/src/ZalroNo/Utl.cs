using System;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Ionic.Zip;

namespace ZalroNo
{
    public static class Utl
    {
        /// <summary>
        /// appSettings keys of the calling program: lists of model names, separated by ',' or ';'.
        /// </summary>
        private const string WAIT_AND_HANDSHAKE_MODELS = "WaitAndHandshakeAfterUploadingModels";
        private const string WAIT_TO_UPGRADE_OK_MODELS = "WaitToUpgradeOKAfterUploadingModels";

        /// <summary>
        /// Returns the value stored under key in the user's isolated storage, or null when there is
        /// none.
        /// </summary>
        public static string IsolatedStorageGet(string key)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    if (!store.FileExists(StorageFileName(key)))
                        return null;
                    using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(StorageFileName(key), FileMode.Open, FileAccess.Read, store)))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps value under key in the user's isolated storage, so it is there after a restart.
        /// </summary>
        public static void IsolatedStorageSet(string key, string value)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(StorageFileName(key), FileMode.Create, FileAccess.Write, store)))
                {
                    writer.Write(value ?? "");
                }
            }
            catch (Exception)
            {
            }
        }

        private static string StorageFileName(string key)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                key = key.Replace(c, '_');
            return key + ".txt";
        }

        /// <summary>
        /// Extracts every entry of a zip file into folder, replacing files already there.
        /// </summary>
        public static void Unzip(string zipFile, string folder)
        {
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// True for the models that must be reconnected, with a handshake, after an upload.
        /// </summary>
        public static bool IsWaitAndHandshakeAfterUploadingDevice(string model)
        {
            return IsModelInSetting(WAIT_AND_HANDSHAKE_MODELS, model);
        }

        /// <summary>
        /// True for the models that answer the upgrade command with OK only after they have upgraded.
        /// </summary>
        public static bool IsWaitToUpgradeOKAfterUploadingDevice(string model)
        {
            return IsModelInSetting(WAIT_TO_UPGRADE_OK_MODELS, model);
        }

        private static bool IsModelInSetting(string key, string model)
        {
            string models = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrWhiteSpace(models) || string.IsNullOrWhiteSpace(model))
                return false;
            return models.Split(',', ';').Any(m => string.Equals(m.Trim(), model.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
