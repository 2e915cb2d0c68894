/*
 * Maps the card's application directory to a 'mad' element holding a multi-application flag, a
 * 'currentKeys' list of sector access settings and a 'madSectors' list. Each list entry is handed
 * to its own class for reading or writing. Both lists are created empty in the constructor, so
 * loading only appends to them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
	public class Mad
	{
		public bool IsMultiApplicationsCard { get; set; }

        [Obsolete("Use Keys[0].KeyB and Keys[1].KeyB instead.")]
		public string WriteKey { get; set; }

		public bool WriteMadTrailer { get; set; }
		public List<SectorAccessSettings> Keys { get; set; }
		public List<MadSector> MadSectors { get; set; }

		public Mad()
		{
			Keys = new List<SectorAccessSettings>();
			MadSectors = new List<MadSector>();
		}

        public void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement("mad");
            xml.WriteAttributeString("isMultiAppCard", IsMultiApplicationsCard.ToString());
            xml.WriteAttributeString("writeMADTrailer", WriteMadTrailer.ToString());
            xml.WriteStartElement("currentKeys");

            // Keys and sectors are written in list order, the same order in which the loader
            // appends them.
            foreach (var key in Keys)
            {
                key.SaveToXml(xml);
            }

            xml.WriteEndElement();
            xml.WriteStartElement("madSectors");

            foreach (var madSector in MadSectors)
            {
                madSector.SaveToXml(xml);
            }

            xml.WriteEndElement();
            xml.WriteEndElement();
        }

		public static Mad LoadFromXmlNode(XmlNode xmlNode)
		{
			var mad = new Mad();
			mad.IsMultiApplicationsCard = xmlNode.GetBoolAttribute("isMultiAppCard", false, "CCI missing 'isMultiAppCard' for 'mad'");
            // writeKey is optional and stays null when the attribute is absent.
            mad.WriteKey = xmlNode.GetStringAttribute("writeKey", null);
			mad.WriteMadTrailer = xmlNode.GetBoolAttribute("writeMADTrailer");
			// Both 'currentKeys' and 'madSectors' are required containers, but either may hold no
			// entries, which gives an empty list.
			XmlNode keysNode = xmlNode.GetFirstChildNodeByTagName("currentKeys", "CCI missing 'currentKeys' for 'mad'");

			foreach (XmlNode keyNode in keysNode.GetChildNodesByTagName("currentKey"))
			{
				SectorAccessSettings key = SectorAccessSettings.LoadFomXmlNode(keyNode);
				mad.Keys.Add(key);
			}

			XmlNode sectorsNode = xmlNode.GetFirstChildNodeByTagName("madSectors", "CCI missing 'madSectors' for 'mad'");

			foreach (XmlNode madSectorNode in sectorsNode.GetChildNodesByTagName("madSector"))
			{
				var madSector = MadSector.LoadFromXmlNode(madSectorNode);
				mad.MadSectors.Add(madSector);
			}

			return mad;
		}
	}
}
