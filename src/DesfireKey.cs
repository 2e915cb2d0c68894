/*
 * Holds one DESFire key and maps it to and from a deskey element whose attributes mirror its
 * properties.
 */
namespace CCIParser
{
	using System.Linq;
	using System.Xml;

	public class DesfireKey
	{
		public EncryptionType Type { get; set; }

		public string KeyValue { get; set; }

		public ByteOrder ByteOrder { get; set; }

		public int Version { get; set; }

		/// <summary>
		/// The number attribute is written only when keyNumber is given; LoadFromXmlNode does not
		/// read it back.
		/// </summary>
		public void SaveToXml(XmlWriter xml, int? keyNumber = null)
		{
			xml.WriteStartElement("deskey");
			xml.WriteAttributeString("type", RepresentationAttribute.GetRepresentations(this.Type).FirstOrDefault());
			xml.WriteAttributeString("key", this.KeyValue);
			xml.WriteAttributeString("byteOrder", RepresentationAttribute.GetRepresentations(this.ByteOrder).FirstOrDefault());
			xml.WriteAttributeString("version", this.Version.ToString());

			if (keyNumber.HasValue)
			{
				xml.WriteAttributeString("number", keyNumber.Value.ToString());
			}

			xml.WriteEndElement();
		}

		/// <summary>
		/// type and key carry messages for when they are missing; byteOrder defaults to LSB first
		/// and version to 0, and CCI.LoadFromXmlNode may later override the byte order through
		/// KeyDef.
		/// </summary>
		public static DesfireKey LoadFromXmlNode(XmlNode xmlNode)
		{
			DesfireKey key = new DesfireKey();

			key.Type = xmlNode.GetEnumAttribute<EncryptionType>("type", EncryptionType.None, "CCI missing or invalid 'type' for 'key'");
			key.KeyValue = xmlNode.GetStringAttribute("key", exceptionMessage: "CCI missing or invalid 'key' for 'key'");
			key.ByteOrder = xmlNode.GetEnumAttribute<ByteOrder>("byteOrder", ByteOrder.LeastSignificantByteFirst);
			key.Version = xmlNode.GetIntAttribute("version", 0);

			return key;
		}
	}
}
