/*
 * Ties one application directory entry (its publisher flag, preferred sector number,
 * fixed-preference flag and AID string) to a nested sector definition. Both are mapped to a
 * 'madSector' element that contains a 'sector' child.
 */
using System.Xml;

namespace CCIParser
{
    public class MadSector
    {
        public bool IsCardPublisher { get; set; }
        public int PreferredSectorNumber { get; set; }
        public bool IsPreferenceFix { get; set; }
        public string AID { get; set; }

        public Sector Sector { get; set; }

        public void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement("madSector");
            xml.WriteAttributeString("isCardPublisher", IsCardPublisher.ToString());
            xml.WriteAttributeString("preferredSectorNumber", PreferredSectorNumber.ToString());
            xml.WriteAttributeString("isPreferenceFix", IsPreferenceFix.ToString());
            xml.WriteAttributeString("AID", AID);

            // Sector must be set before saving; its element is nested inside 'madSector' before
            // the closing tag.
            Sector.SaveToXml(xml);
            xml.WriteEndElement();
        }

        public static MadSector LoadFromXmlNode(XmlNode xmlNode)
        {
            var madSector = new MadSector();
            // All four attributes and the 'sector' child are read with an error message naming
            // what is missing.
            madSector.IsCardPublisher = xmlNode.GetBoolAttribute("isCardPublisher", false, "CCI missing 'isCardPublisher' for 'madSector'");
            madSector.PreferredSectorNumber = xmlNode.GetIntAttribute("preferredSectorNumber", 0, "CCI missing 'preferredSectorNumber' for 'madSector'");
            madSector.IsPreferenceFix = xmlNode.GetBoolAttribute("isPreferenceFix", false, "CCI missing 'isPreferenceFix' for 'madSector'");
            madSector.AID = xmlNode.GetStringAttribute("AID", null, "CCI missing 'AID' for 'madSector'");
            var sectorNode = xmlNode.GetFirstChildNodeByTagName("sector", "CCI missing 'sector' for 'madSector'");
            madSector.Sector = Sector.LoadFromXmlNode(sectorNode);
            return madSector;
        }
    }
}
