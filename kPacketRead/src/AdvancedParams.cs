/*
 * Holds per-transport upload settings (timeouts in seconds, packet size and retry count) for UDP,
 * TCP, serial and USB links, and converts them to and from XML with XmlSerializer. Init fills all
 * four transports with built-in defaults. GetSerializedXml builds on GetSerializedString to
 * produce the element text without the XML declaration. DesrializeXml reads the element back from
 * any file that embeds it, such as the package manifest. Neither direction throws: failures give
 * an empty string or null.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace kPacketRead
{
    /// <summary>
    /// Settings for one transport. Init never sets the two bool flags, so they stay false unless
    /// they are loaded from XML.
    /// </summary>
    public class AdvancedParams
    {
        public bool IsWaitAndHandshakeAfterUploading { get; set; }

        public bool AvoidUploading { get; set; }

        public int LoadOkTimeOutInSec { get; set; }

        public int UpgradeOkTimeOutInSec { get; set; }

        public int AcknowledgmentTimeOutInSec { get; set; }

        public int PacketSize { get; set; }

        public int RetryNum { get; set; }
    }

    public class AdvancedParamSet
    {
        public AdvancedParams UdpParam { get; set; }

        public AdvancedParams TcpParam { get; set; }

        public AdvancedParams SerialParam { get; set; }

        public AdvancedParams UsbParam { get; set; }

        public bool UploadFWAndRestart { get; set; }

        /// <summary>
        /// Replaces all four transport settings with new objects. UDP and TCP share timeouts of
        /// 10/5/3 s, while serial and USB use 10/10/20 s. Only USB lowers the packet size from 150
        /// to 54, and UploadFWAndRestart is left unchanged.
        /// </summary>
        public void Init()
        {
            this.UdpParam = new AdvancedParams()
            {
                LoadOkTimeOutInSec = 10,
                UpgradeOkTimeOutInSec = 5,
                AcknowledgmentTimeOutInSec = 3,
                PacketSize = 150,
                RetryNum = 3
            };

            this.TcpParam = new AdvancedParams()
            {
                LoadOkTimeOutInSec = 10,
                UpgradeOkTimeOutInSec = 5,
                AcknowledgmentTimeOutInSec = 3,
                PacketSize = 150,
                RetryNum = 3
            };

            this.SerialParam = new AdvancedParams()
            {
                LoadOkTimeOutInSec = 10,
                UpgradeOkTimeOutInSec = 10,
                AcknowledgmentTimeOutInSec = 20,
                PacketSize = 150,
                RetryNum = 3
            };

            this.UsbParam = new AdvancedParams()
			{
				LoadOkTimeOutInSec = 10,
				UpgradeOkTimeOutInSec = 10,
				AcknowledgmentTimeOutInSec = 20,
				PacketSize = 54,
				RetryNum = 3
			};
        }

        /// <summary>
        /// Writes the set through a StringWriter, so the output starts with an XML declaration. Any
        /// serializer failure gives an empty string.
        /// </summary>
        public string GetSerializedString()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(AdvancedParamSet));
                using (var textWriter = new StringWriter())
                {
                    serializer.Serialize(textWriter, this);
                    return textWriter.ToString();
                }
            }
            catch
            {
                 
            }

            return string.Empty;
        }

        public string GetSerializedXml()
        {
            var readable = this.GetSerializedString();
            if (!string.IsNullOrWhiteSpace(readable))
            {                
                // Starts the text at the root element to drop the declaration. An index of 0 means
                // nothing precedes the element, and -1 leaves the text unchanged.
                var idx = readable.IndexOf("<AdvancedParamSet");
                if (idx > 0)
                {
                    readable = readable.Substring(idx);
                }

                // Returns the element with one leading and two trailing newlines. A blank or
                // failed serialization gives an empty string.
                return Environment.NewLine + readable + Environment.NewLine + Environment.NewLine;
            }

            return string.Empty;
        }

        // Deserializes an xml file into an AdvancedParamSet object
        // If an exception occurs, this method returns null.
        public static AdvancedParamSet DesrializeXml(string file)
        {
            try
            {                
                using (StreamReader srFile = new StreamReader(file))
                {
                    var xmlString = srFile.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(xmlString))
                    {
                        // Cuts the AdvancedParamSet element out of a larger file such as info.xml.
                        // The element may also stand at the very start of the file.
                        var startIdx = xmlString.IndexOf("<AdvancedParamSet");
                        var endIdx = xmlString.LastIndexOf("</AdvancedParamSet>");
                        // Also returns null when either tag is missing. For example, startIdx 10
                        // and endIdx 200 give a length of 190 + 19, which ends just after the
                        // 19-character closing tag. If the closing tag comes before the opening
                        // one, the length is negative, Substring throws and the catch returns
                        // null.
                        if (startIdx >= 0 && endIdx > 0)
                        {                            
                            xmlString = xmlString.Substring(startIdx, endIdx - startIdx + "</AdvancedParamSet>".Length);

                            // Create an instance of the XmlSerializer class;
                            // specify the type of object to deserialize
                            var serializer = new XmlSerializer(typeof(AdvancedParamSet));

                            using (TextReader reader = new StringReader(xmlString))
                            {
                                var result = (AdvancedParamSet)serializer.Deserialize(reader);
                                return result;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                 
            }            

            return null;
        }
    }
}
