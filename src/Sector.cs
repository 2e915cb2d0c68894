/*
 * Describes one card sector as a comment, one set of access settings and any number of data areas,
 * and maps it to and from a 'sector' element. Loading can also read an optional 'blockTypes' list,
 * which tells the access-settings loader which of blocks 0 to 2 are data blocks.
 */
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
    public class Sector
    {
        public string Comment { get; set; }
        public SectorAccessSettings AccessSettings { get; set; }
        public List<SectorDataArea> DataAreas { get; set; }

        public Sector()
        {
            DataAreas = new List<SectorDataArea>();
        }

        public void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement("sector");
            xml.WriteAttributeString("comment", Comment);
            xml.WriteStartElement("currentKeys");
            AccessSettings.SaveToXml(xml);
            xml.WriteEndElement();

            // Each area is written as its own 'dataArea' element, so it loads back as its own area.
            foreach (var dataArea in DataAreas)
            {
                xml.WriteStartElement("dataArea");

                foreach (var dataField in dataArea.DataFields)
                {
                    dataField.SaveToXml(xml);
                }

                xml.WriteEndElement();
            }

            xml.WriteEndElement();
        }

        public static Sector LoadFromXmlNode(XmlNode xmlNode)
        {
            var sector = new Sector();
            sector.Comment = xmlNode.GetStringAttribute("comment");
            var blockTypesNode = xmlNode.GetFirstChildNodeByTagName("blockTypes");
            BlockType[] blockTypes = null;
            if (blockTypesNode != null)
            {
                // Block numbers must be 0 to 2; a block that is not listed keeps the enum's
                // default value.
                blockTypes = new BlockType[3];
                foreach (var blockNode in blockTypesNode.GetChildNodesByTagName("block"))
                {
                    var blockNumber = blockNode.GetIntAttribute("number", 0, "CCI missing 'number' for 'block'");
                    blockTypes[blockNumber] = blockNode.GetEnumAttribute("type", BlockType.Data, "CCI missing or invalid 'type' for 'block'");
                }
            }
            XmlNode currentKeysNode = xmlNode.GetFirstChildNodeByTagName("currentKeys", "CCI missing 'currentKeys' for 'sector'");
            XmlNode currentKeyNode = currentKeysNode.GetFirstChildNodeByTagName("currentKey");
            // When the 'blockTypes' element is absent, blockTypes stays null and every block
            // counts as a data block.
            sector.AccessSettings = SectorAccessSettings.LoadFomXmlNode(currentKeyNode, blockTypes);

            foreach (XmlNode dataAreaNode in xmlNode.GetChildNodesByTagName("dataArea"))
            {
                sector.DataAreas.Add(SectorDataArea.LoadFromXmlNode(dataAreaNode));
            }

            return sector;
        }
    }
}
