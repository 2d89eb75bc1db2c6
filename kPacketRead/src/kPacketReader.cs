/*
 * Opens a zipped update package, extracts it into a per-process temporary directory and reads its
 * info.xml manifest. The constructors run initPacketReader, which prepares the directory, clears
 * any old kpt_temp folder, extracts the archive with a password chosen by file extension and then
 * parses the manifest. Parsing fills four parallel arrays indexed by file, a list of per-file
 * erase and load parameters, the model, version and option flags, and the advanced transport
 * settings. Static helpers map extensions and type names to FileType, and checkModel matches a
 * model name against the manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Ionic.Zip;
using System.Diagnostics;

namespace kPacketRead
{
    /// <summary>
    /// Erase and load values for one package file, kept as the raw attribute strings from its
    /// FileParam element.
    /// </summary>
    public class PacketFileParam
    {
        public String FileName { get; set; }

        public String FirmType { get; set; }

        public String EraseStartBlock { get; set; }

        public String EraseNumberOfBlocks { get; set; }

        public String EraseMemoryDeviceNumber { get; set; }

        public String LoadStartAddress { get; set; }

        public String LoadSize { get; set; }

        public String LoadMemoryDeviceNumber { get; set; }

        /// <summary>
        /// Compares names case-sensitively without directory or extension, so "a.bin" matches a
        /// FileName of "a.kfw". All three erase values must also be non-empty.
        /// </summary>
        public bool IsApplyEraseToFile(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) == Path.GetFileNameWithoutExtension(FileName)
                && !String.IsNullOrEmpty(this.EraseStartBlock)
                && !String.IsNullOrEmpty(this.EraseNumberOfBlocks)
                && !String.IsNullOrEmpty(this.EraseMemoryDeviceNumber);
        }

        /// <summary>
        /// Uses the same name rule as IsApplyEraseToFile, but requires the three load values
        /// instead.
        /// </summary>
        public bool IsApplyLoadToFile(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) == Path.GetFileNameWithoutExtension(FileName)
                && !String.IsNullOrEmpty(this.LoadStartAddress)
                && !String.IsNullOrEmpty(this.LoadSize)
                && !String.IsNullOrEmpty(this.LoadMemoryDeviceNumber);
        }
    }


    public class kPacketReader
    {
        public enum FileType
        {
            FIRMWARE,
            MEMFILE,
            MEMFILE_S,
            LDFWS,
            ARM9,
            FPGA,
            TEXT,
            XML,
            DANTE,
            KBOOT,
            PACKET,
            UNKNOWN
        };

        /// <summary>
        /// Parallel arrays filled by parseInfoXml. Entry i of each array holds one attribute of the
        /// i-th File element, or null where that attribute is absent.
        /// </summary>
        public string[] files;
        public string[] types;
        public string[] crcs;
        public string[] sizes;
        public bool IsModelNamePrecise { get; set; }

        public bool IsLoadDoneSend { get; set; }

        public int SleepBetweenFilesTimeSec { get; set; }
        
        public List<PacketFileParam> PacketFileParamList { get; private set; }

        public AdvancedParamSet AdvancedParamSet { get; set; }
                

        /// <summary>
        /// initPacketReader sets this to the new temp directory plus a trailing pair of
        /// backslashes. Every kpt_temp path is built by appending to it.
        /// </summary>
        public string workDirectory = "";

		public string info_model = ""; 
		public string info_version = "";
		public string packet_size="150";


		/// <summary>
		/// Counts File start elements, so it equals files.Length after the constructor's parse.
		/// </summary>
		public int fileCount =0;
        public bool fsformat = false;


		public kPacketReader(string fileName)
		{
			initPacketReader(fileName, "");			
		}

		public kPacketReader(string fileName, string workDirectory)
		{			
			this.initPacketReader(fileName, workDirectory);
		}


		public void printDataOnConsole()
		{
			Console.WriteLine("\r\nModel   :" + info_model);
			Console.WriteLine("Version :" + info_version);

	
			Console.WriteLine("\r\nFiles ");
			Console.WriteLine("--------------------------------------------------------------------");
			Console.WriteLine("File                          Type           CRC       Size");
			Console.WriteLine("--------------------------------------------------------------------");
			string space = "                              ";
			for(int i=0;i<files.Length;i++) 
			{
				// Pads the columns to widths 30, 15 and 10. Math.Max keeps the Substring length at
				// 0 when a value is already wider, so a long value pushes later columns right
				// instead of throwing.
				string name = files[i]+ space.Substring(0, Math.Max(0, 30-files[i].Length));		
				name = name + types[i]+ space.Substring(0, Math.Max(0, 15-types[i].Length));
				name = name + crcs[i]+ space.Substring(0, Math.Max(0, 10-crcs[i].Length));
				name += sizes[i] ;
				Console.WriteLine(name)	;		
			}
		}



		public void deleteFiles()
		{
			try
			{
				// The first pass deletes the files and then the folder recursively. Any failure
				// jumps to the catch and leaves the rest to the fallback below.
				string[] filePaths = Directory.GetFiles(workDirectory + "kpt_temp");
				foreach (string filePath in filePaths)
				{
					File.Delete(filePath);					
				}
				
				Directory.Delete(workDirectory + "kpt_temp", true);
			}
			catch
			{
			}

            try
            {
                // Runs only if the folder survived. Utl clears attributes and retries each delete.
                if (Directory.Exists(workDirectory + "kpt_temp"))
                {
                    Utl.DeleteDirectoryWithFiles(workDirectory + "kpt_temp");
                }
            }
            catch (Exception)
            {
                
            }
		}

		public void parseInfoXml()
		{
			List<string> fileList = new List<string>();
			List<string> typeList = new List<string>();
			List<string> crcList = new List<string>();
			List<string> sizeList = new List<string>();
            PacketFileParamList = new List<PacketFileParam>();

		    // info.xml must sit at the root of the extracted package. A missing file throws from
		    // Read, and initPacketReader prints that error and passes it on.
		    var workFile = this.workDirectory + "kpt_temp\\info.xml";
            
            // Disposed when the method leaves, also when a malformed manifest makes Read throw.
            using XmlTextReader textReader = new XmlTextReader(workFile);
            textReader.XmlResolver = null;

            // -1 marks that no valid SleepTime was read. Only a successfully parsed integer
            // replaces it.
            this.SleepBetweenFilesTimeSec = -1;
			while (textReader.Read())
			{
                string name;
                
                // End tags are skipped, so an element written with a closing tag keeps the value
                // read from its start tag.
                if (textReader.NodeType == XmlNodeType.EndElement)
                    continue;
                name = textReader.Name;                

				switch ( name )
				{
				case "Model" :
					// Every Model element appends its name and a space. For example, elements "A"
					// and "B" give "A B ", so the split in checkModel ends with an empty entry.
					info_model += textReader.GetAttribute("name") + " ";
					break;
				case "Version":
					info_version = textReader.GetAttribute("name");
					break;
				case "File" :
					if(textReader.IsStartElement())
					{
						fileCount++;

						fileList.Add(textReader.GetAttribute("name"));
                        var fileType = textReader.GetAttribute("type");
                        typeList.Add(fileType);
                        crcList.Add(textReader.GetAttribute("crc"));
                        sizeList.Add(textReader.GetAttribute("size"));

                        // Only the first FileParam inside this File is read, and it is tied to the
                        // file name just added. Any later FileParam element reaches the default
                        // case.
                        if (textReader.ReadToDescendant("FileParam"))
                        {
                            PacketFileParamList.Add(
                                new PacketFileParam()
                                {
                                    FileName = fileList.LastOrDefault(),
                                    EraseStartBlock = textReader.GetAttribute("EraseStartBlock"),
                                    EraseNumberOfBlocks = textReader.GetAttribute("EraseNumberOfBlocks"),
                                    EraseMemoryDeviceNumber = textReader.GetAttribute("EraseMemoryDeviceNumber"),
                                    LoadStartAddress = textReader.GetAttribute("LoadStartAddress"),
                                    LoadSize = textReader.GetAttribute("LoadSize"),
                                    LoadMemoryDeviceNumber = textReader.GetAttribute("LoadMemoryDeviceNumber"),
                                });
                        }
					}
					break;					
				case "PacketSize":
					// Replaces the default "150". A PacketSize element without a name attribute
					// sets null.
					packet_size = textReader.GetAttribute("name");
					break;
                case "FSFormat":
                    // These options are true only for the exact lowercase value "yes". Any other
                    // value, including a missing attribute, sets false.
                    this.fsformat = textReader.GetAttribute("name") == "yes";
                    break;
                case "PreciseModelName":
                    this.IsModelNamePrecise = textReader.GetAttribute("name") == "yes";
                    break;
                case "IsLoadDoneSend":
                    this.IsLoadDoneSend = textReader.GetAttribute("name") == "yes";
                    break;
                case "SleepTime":                    
                    int sleepSec = -1;
                    if (int.TryParse(textReader.GetAttribute("name"), out sleepSec))
                    {
                        this.SleepBetweenFilesTimeSec = sleepSec;
                    }
                    break;
                default:
				    break;
				}
			}

			// The manifest is closed here and then read again as plain text to find the
			// AdvancedParamSet element. That read gives null when the element is absent.
			textReader.Close();

            // Get advanced parameter settings
            this.AdvancedParamSet = AdvancedParamSet.DesrializeXml(workFile); 

			// The arrays are assigned only after the whole manifest has been read, so a parse that
			// throws leaves them unchanged.
			this.files = fileList.ToArray();
			this.types = typeList.ToArray();
			this.crcs = crcList.ToArray();
			this.sizes = sizeList.ToArray();
		}

        public static String getFileType(string file)
        {
            // Returns the enum member name, which FileTypeFromString turns back into the same
            // member.
            return kPacketReader.GetFileType(file).ToString();
        }

		public static kPacketReader.FileType GetFileType(string file)
		{
			// Takes the text after the last dot, in lower case. With no dot, LastIndexOf gives -1
			// and the whole name is used. For example, "App.KFW" gives "kfw" and FIRMWARE.
			String ext = file.Substring(file.LastIndexOf('.')+1).ToLower();
			
            var type = kPacketReader.FileType.UNKNOWN;
			switch ( ext )
			{
				case "kfw":
					type = kPacketReader.FileType.FIRMWARE;
					break;
				case "kfm" : 
				case "mf" : 
					type = kPacketReader.FileType.MEMFILE;
					break;
				case "mfs" : 
					type = kPacketReader.FileType.MEMFILE_S;
					break;
				case "kfws" :
					type = kPacketReader.FileType.LDFWS ;
					break;
				case "fct" :
					type = kPacketReader.FileType.ARM9;
					break;				
				case "kfg" : 
				case "rbf" :
				case "bit" :
					type = kPacketReader.FileType.FPGA;
					break;
				case "txt" :
					type = kPacketReader.FileType.TEXT;
					break;
				case "xml" :
					type = kPacketReader.FileType.XML;
					break;
				case "dnt" :
					type = kPacketReader.FileType.DANTE;
					break;
				case "kbt" :
					type = kPacketReader.FileType.KBOOT;
					break;
				case "kpt" :
				case "kptw" :
					type = kPacketReader.FileType.PACKET;
					break;
				default :
					break;			
			}
			return type;
		}


        /// <summary>
        /// A numeric string also parses; for example, "3" gives LDFWS. Null or a name in the wrong
        /// case gives UNKNOWN.
        /// </summary>
        public static kPacketReader.FileType FileTypeFromString(String type)
        {
            var result = kPacketReader.FileType.UNKNOWN;

            // The match is against the enum member names. TryParse gives the first member on a
            // failed match, so UNKNOWN is set again.
            if (!Enum.TryParse<kPacketReader.FileType>(type, out result))
                result = kPacketReader.FileType.UNKNOWN;
            return result;
        }

		public bool checkModel(String model)
		{
		    // Both sides are normalized by turning '_' into '-' and upper-casing, so "ab_1" and
		    // "AB-1" compare equal.
		    model = model.Replace('_', '-').ToUpper();

            var models = this.info_model.Split(' ');
            for (int i = 0; i < models.Length; i++)
		    {
                // Precise mode needs an exact entry. Otherwise an entry only has to contain the
                // requested text; for example, entry "AB-10" accepts "AB-1", and an empty request
                // matches any entry.
                if (this.IsModelNamePrecise)
                {
                    if (models[i].Replace('_', '-').ToUpper() == model)
                    {
                        return true;
                    }
                }
                else
                {
                    if (models[i].Replace('_', '-').ToUpper().Contains(model))
                    {
                        return true;
                    }
                }		        
		    }

		    return false;
		}


		private void initPacketReader(string fileName, string workDirectory)
		{
		    // Doubled backslashes in the given path are collapsed first. An empty workDirectory
		    // puts the temp folder under the current directory.
		    this.workDirectory = this.CreateNewTempDirectory(workDirectory.Replace("\\\\", "\\")) + "\\\\";
            // Removes any kpt_temp folder left in the new directory before extraction.
            this.deleteFiles();            
			// ZipFile.Read sits outside the try, so a failure to open the archive propagates
			// without the console message.
			using (ZipFile zip = ZipFile.Read(fileName))
				{
				try
				{                    
                    zip.Password = this.GetPasswordByFile(fileName);
                    // The password is set on the archive before ExtractAll, and existing files are
                    // overwritten without prompting.
                    zip.ExtractAll(this.workDirectory + "kpt_temp", ExtractExistingFileAction.OverwriteSilently);                    
                    this.parseInfoXml();					
				}
				catch(Exception e)
				{
					// Errors from extraction or parsing are printed and passed on to the caller.
					Console.WriteLine("Error :"+e.Message);
					throw;
				}
			} 		
		}

        /// <summary>
        /// Returns a fixed password for every non-blank name whose extension is not .kptw, compared
        /// case-insensitively. A .kptw file or a blank name gives an empty string.
        /// </summary>
        private String GetPasswordByFile(string fileName)
        {
            // 파일 확장자가 .kptw가 아닌 경우, "123"으로 사용 
            if ((!string.IsNullOrWhiteSpace(fileName)) && Path.GetExtension(fileName).ToLower() != ".kptw")
            {
                return "123";
            }

            return string.Empty;
        }

        // 임시 파일 생성 폴더 생성
        // 이전 하위 폴더 삭제, 새 폴더 생성 
        private string CreateNewTempDirectory(string tempDirPath)
        {            
            // Old leftovers are pruned from KptTemp before this run creates its own subfolder.
            tempDirPath = Path.Combine(tempDirPath, "KptTemp");
            
            // Delete old sub directories
            this.DeleteOldSubDirectories(tempDirPath);

            // Make a new directory
            try
            {
                // The folder name is the process id followed by the current millisecond without
                // padding; for example, id 4321 at 56 ms gives "432156". If the process lookup
                // throws, KptTemp itself is used.
                tempDirPath = Path.Combine(tempDirPath, Process.GetCurrentProcess().Id.ToString() + DateTime.Now.Millisecond);
            }
            catch (Exception)
            {
            }

            Directory.CreateDirectory(tempDirPath);            
            return tempDirPath;            
        }
		
        private void DeleteOldSubDirectories(string srcDirPath)
        {
            try
            {
                if (Directory.Exists(srcDirPath))
                {
                    var subDirectories = Directory.EnumerateDirectories(srcDirPath);
                    if (subDirectories != null && subDirectories.Count() > 0)
                    {
                        foreach (var dir in subDirectories)
                        {
                            try
                            {
                                var lastHours = DateTime.Now.Subtract(Directory.GetLastWriteTime(dir)).TotalHours;
                                // Only subfolders last written more than 10 hours ago are removed.
                                // Each failure is skipped so the remaining folders are still
                                // tried.
                                if (lastHours > 10)
                                {
                                    Directory.Delete(dir, true);                                    
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }                
            }
            catch (Exception)
            {
            }
        }

        private void TryDeleteDirectory(string directoryPath)
        {
            try
            {
                Directory.Delete(directoryPath, true);                                    
            }
            catch (Exception)
            {
            }
        }
	}
}
