/*
 * Groups the data fields of one 'dataArea' element, reading each 'data' child in document order
 * with DataField's non-flag layout.
 */
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
	public class SectorDataArea
	{
		public List<DataField> DataFields { get; set; }

		public SectorDataArea()
		{
			DataFields = new List<DataField>();
		}

		public static SectorDataArea LoadFromXmlNode(XmlNode xmlNode)
		{
			var area = new SectorDataArea();

			foreach (XmlNode dataNode in xmlNode.GetChildNodesByTagName("data"))
			{
				area.DataFields.Add(DataField.LoadFromXmlNode(dataNode));
			}

			return area;
		}
	}
}
