/*
 * Holds a sector range, given by a start sector and a count, together with nested MM10 data, and
 * maps it to and from a 'magnaCarta' element with an 'MM10' child.
 */
using System.Xml;

namespace CCIParser
{
    public class MagnaCartaData
    {
        public int StartSector { get; set; }
        public int SectorCount { get; set; }
        public MM10 MM10Data { get; set; }

        public void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement("magnaCarta");
            xml.WriteAttributeString("startSector", StartSector.ToString());
            xml.WriteAttributeString("sectorCount", SectorCount.ToString());
            // MM10Data must be set before saving, since its SaveToXml is called with no null
            // check.
            MM10Data.SaveToXml(xml);
            xml.WriteEndElement();
        }

		public static MagnaCartaData LoadFromXmlNode(XmlNode xmlNode)
		{
            var magnaCartaData = new MagnaCartaData();
            magnaCartaData.StartSector = xmlNode.GetIntAttribute("startSector", 0, "CCI missing 'startSector' for 'magnaCarta'");
            magnaCartaData.SectorCount = xmlNode.GetIntAttribute("sectorCount", 0, "CCI missing 'sectorCount' for 'magnaCarta'");
            // The child tag is matched as 'MM10', so it is written and read by the MM10 class
            // itself.
            var mm10Node = xmlNode.GetFirstChildNodeByTagName("MM10", "CCI missing 'mm10' for 'magnaCarta'");
            magnaCartaData.MM10Data = MM10.LoadFromXmlNode(mm10Node);
            return magnaCartaData;
        }
    }
}
