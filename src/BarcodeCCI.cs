/*
 * Builds a barcode definition from an XML node whose barcode child holds type, SDK, length and
 * encryption attributes, a dataline of header and data entries, and a fields block of named extra
 * entries. The file and string loaders both parse into an XmlDocument and pass it to
 * LoadFromXmlNode. That method reads the attributes through the XmlExtensions helpers and hands
 * each child entry to DataHeader, Data or Field. Enum attributes go through the representation
 * lookup, so text such as "3DES" becomes an EncryptionType.
 */
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
    public class BarcodeCCI
    {
        public string Name { get; set; } // Barcode name
        public BarcodeType BarcodeType { get; set; } // Barcode type
        public string SubType { get; set; } // Barcode subtype
        public BarcodeSdk BarcodeSdk { get; set; } // SDK type
        public BarcodeSdkType BarcodeSdkType { get; set; } // SDK subtype
        public int MaxLength { get; set; } // Maximum barcode size
        public EncryptionType EncryptionType { get; set; } // Encryption type
        public string EncryptionKey { get; set; } // Encryption key
        public string ID { get; set; } // ID of this CCI

        public List<Data> DataFields { get; set; } // Actual data fields
        public List<DataHeader> DataHeaders { get; set; } // Data headers containing field names

        public Dictionary<string, Field> Fields { get; set; } // The other fields of the CCI

        /// <summary>
        /// Collections start empty, so a definition without dataline or fields still yields empty
        /// lists and an empty dictionary.
        /// </summary>
        public BarcodeCCI()
        {
            DataFields = new List<Data>();
            DataHeaders = new List<DataHeader>();
            Fields = new Dictionary<string, Field>();
        }

        public static BarcodeCCI LoadFromXmlFile(string path)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(path);
            return LoadFromXmlNode(xmlDocument);
        }

        public static BarcodeCCI LoadFromXmlString(string xmlString)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlString);
            return LoadFromXmlNode(xmlDocument);
        }
        
        /// <summary>
        /// Expects a node whose direct child is the barcode element; if there is none, mainNode is
        /// null and the first attribute read throws a NullReferenceException.
        /// </summary>
        public static BarcodeCCI LoadFromXmlNode(XmlNode xmlNode)
        {
            var barcodeCCI = new BarcodeCCI();

            var mainNode = xmlNode["barcode"];

            barcodeCCI.Name = mainNode.GetStringAttribute("name");
            // Missing or unmatched enum attributes fall back to the zero member, so BarcodeType
            // becomes QR and encryption becomes None.
            barcodeCCI.BarcodeType = mainNode.GetEnumAttribute<BarcodeType>("type");
            barcodeCCI.SubType = mainNode.GetStringAttribute("subtype");
            barcodeCCI.BarcodeSdk = mainNode.GetEnumAttribute<BarcodeSdk>("sdk");
            barcodeCCI.BarcodeSdkType = mainNode.GetEnumAttribute<BarcodeSdkType>("SDKType");
            // Attribute names match case-sensitively, so only "Maxlength" is read; a missing or
            // non-numeric value gives 0.
            barcodeCCI.MaxLength = mainNode.GetIntAttribute("Maxlength");
            barcodeCCI.EncryptionType = mainNode.GetEnumAttribute<EncryptionType>("Encryption");
            barcodeCCI.EncryptionKey = mainNode.GetStringAttribute("Key");
            barcodeCCI.ID = mainNode.GetStringAttribute("ID");

            // All headers are loaded before all data entries, so each list keeps document order
            // within its own tag even when the two tags are interleaved.
            var dataLine = mainNode["dataline"];
            if (dataLine != null)
            {
                foreach (var dataHeaderNode in dataLine.GetChildNodesByTagName("dataheader"))
                {
                    barcodeCCI.DataHeaders.Add(DataHeader.LoadFromXmlNode(dataHeaderNode));
                }
                foreach (var dataNode in dataLine.GetChildNodesByTagName("data"))
                {
                    barcodeCCI.DataFields.Add(Data.LoadFromXmlNode(dataNode));
                }
            }

            var fieldsNode = mainNode["fields"];
            if (fieldsNode != null)
            {
                // Every child node is keyed by its own name, so a repeated name keeps only the
                // last entry read.
                foreach (XmlNode fieldNode in fieldsNode.ChildNodes)
                {
                    var fieldName = fieldNode.Name;
                    barcodeCCI.Fields[fieldName] = Field.LoadFromXmlNode(fieldNode);
                }
            }

            return barcodeCCI;
        }
    }
}
