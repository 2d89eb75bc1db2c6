/*
 * Reads the publisher, suite name, product and icon file from the attributes of the first
 * "description" element in a manifest XML document. Both constructors feed an XmlReader into
 * RetrieveDescriptions, which fills the four read-only properties. Any property whose attribute is
 * missing, or all of them when no such element exists, stays null.
 */
using System;
using System.Linq;
using System.Xml;
namespace ZalroNo.Publish
{
    public class ManifestDescription
    {
        #region Variables

        private const string DESCRIPTION_ELEMENT = "description";
        private const string PUBLISHER_ATTRIBUTE = "publisher";
        private const string SUITENAME_ATTRIBUTE = "suiteName";
        private const string PRODUCT_ATTRIBUTE = "product";
        private const string ICONFILE_ATTRIBUTE = "iconFile";

        #endregion

        #region Properties

        public string Publisher { get; private set; }
        public string SuiteName { get; private set; }
        public string Product { get; private set; }
        public string IconFile { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The string is passed to XmlReader.Create as a path or URI. Open or parse errors are
        /// written to the console and leave the object built with whatever properties were set
        /// before the failure.
        /// </summary>
        public ManifestDescription(string strManifest)
        {
            try
            {
                using var reader = XmlReader.Create(strManifest);
                RetrieveDescriptions(reader);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            
        }

        /// <summary>
        /// Unlike the string constructor, exceptions from reading propagate to the caller. The
        /// reader is not disposed here.
        /// </summary>
        public ManifestDescription(XmlReader xmlReaderManifest)
        {
            RetrieveDescriptions(xmlReaderManifest);
        }
       
        #endregion

        #region Private methods

        /// <summary>
        /// Reads forward only until the first matching element, so later "description" elements are
        /// ignored.
        /// </summary>
        private void RetrieveDescriptions(XmlReader xmlReaderManifest)
        {
            while(xmlReaderManifest.Read())
            {
                if (xmlReaderManifest.NodeType == XmlNodeType.Element && xmlReaderManifest.Name == DESCRIPTION_ELEMENT)
                {
                    xmlReaderManifest.MoveToFirstAttribute();
                    do
                    {
                        // Matching uses Contains rather than equality, so a prefixed name such as
                        // "asmv2:publisher" also matches. The order of the checks decides which
                        // property gets an attribute whose name contains more than one key.
                        if (xmlReaderManifest.Name.Contains(PUBLISHER_ATTRIBUTE))
                        {
                            Publisher = xmlReaderManifest.Value;
                        }
                        else if (xmlReaderManifest.Name.Contains(SUITENAME_ATTRIBUTE))
                        {
                            SuiteName = xmlReaderManifest.Value;
                        }
                        else if (xmlReaderManifest.Name.Contains(PRODUCT_ATTRIBUTE))
                        {
                            Product = xmlReaderManifest.Value;
                        }
                        else if (xmlReaderManifest.Name.Contains(ICONFILE_ATTRIBUTE))
                        {
                            IconFile = xmlReaderManifest.Value;
                        }
                    }
                    while (xmlReaderManifest.MoveToNextAttribute());
                    return;
                }
            }
        }

        #endregion
    }
}
