/*
 * Collects magnetic-stripe track definitions by walking the commission, transponder and sectors
 * elements and loading one MagstripeTrack per fixSector child, in document order. Each step on
 * that path is required and throws with a message naming the missing element. A sectors element
 * with no fixSector children gives an empty track list.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace CCIParser
{
    public class MagstripeCCI
    {
        public List<MagstripeTrack> Tracks { get; set; }

        public MagstripeCCI()
        {
            Tracks = new List<MagstripeTrack>();
        }

        public static MagstripeCCI LoadFromXmlFile(string path)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(path);
            return LoadFromXmlNode(xmlDocument);
        }

        public static MagstripeCCI LoadFromXmlString(string xmlString)
        {
            // The string is encoded as UTF-8 bytes and loaded as a stream, whereas the barcode
            // loader parses the string directly.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(ms);
                return LoadFromXmlNode(xmlDocument);
            }
        }

        public static MagstripeCCI LoadFromXmlNode(XmlNode xmlNode)
        {
            var magstripeCCI = new MagstripeCCI();

            // Accepts either the commission element itself or a node whose direct child is
            // commission, so a whole document works too.
            var commissionNode = (xmlNode.Name == "commission" ? xmlNode : xmlNode.GetFirstChildNodeByTagName("commission", "CCI missing 'commission'"));

            var transponderNode = commissionNode.GetFirstChildNodeByTagName("transponder", "CCI missing 'transponder'");
            var sectorsNode = transponderNode.GetFirstChildNodeByTagName("sectors", "CCI missing 'sectors'");

            foreach (var sectorNode in sectorsNode.GetChildNodesByTagName("fixSector"))
            {
                var track = MagstripeTrack.LoadFromXmlNode(sectorNode);
                magstripeCCI.Tracks.Add(track);
            }

            return magstripeCCI;
        }
    }
}
