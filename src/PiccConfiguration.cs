/*
 * Holds the card-level settings and card master key of a CCI and converts them to and from a
 * piccConfig XML element. SaveToXml and LoadFromXmlNode mirror each other: they use the same
 * attribute names, both invert the two "not needed" flags, and both store the card master key as a
 * nested deskey child. The optional transport key is kept only as attributes on piccConfig. On
 * load it is rebuilt using the card master key's encryption type, so the master key has to be
 * loaded before it.
 */
using System;
using System.Linq;
using System.Xml;

namespace CCIParser
{
	/// <summary>
	/// Container class that stores PICC level data parsed from a CCI
	/// </summary>
	public class PiccConfiguration
	{
		/// <summary>
		/// Gets or sets a value indicating whether the card configuration of this PICC can be changed
		/// </summary>
		public bool ConfigurationChangeable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the PICC master key is required for directory access
		/// </summary>
		public bool KeyRequiredForDirectoryAccess { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the PICC master key is required for create/delete
		/// </summary>
		public bool KeyRequiredForCreateDelete { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the PICC master key changeable
		/// </summary>
		public bool KeyChangeable { get; set; }

		/// <summary>
		/// Gets or sets the card master key
		/// </summary>
		public DesfireKey CardMasterKey { get; set; }

		/// <summary>
		/// Gets or sets the transport key used to initialize MagnaCarta cards
		/// </summary>
		public DesfireKey MagnaCartaTransportKey { get; set; }

		/// <summary>
		/// Saves the configuration to an open XmlWriter (must be in the middle of writing a CCI XML document)
		/// </summary>
		/// <param name="xml">XmlWriter to save the configuration</param>
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement("piccConfig");
			xml.WriteAttributeString("configurationChangeable", this.ConfigurationChangeable.ToString());
			// The XML holds the opposite of the property, so a true KeyRequiredForDirectoryAccess
			// is written as False, and LoadFromXmlNode negates it back; the same applies to the
			// create/delete flag below.
			xml.WriteAttributeString("piccMKeyNotNeededForDirAccess", (!this.KeyRequiredForDirectoryAccess).ToString());
			xml.WriteAttributeString("piccMKeyNotNeededForCreateDelete", (!this.KeyRequiredForCreateDelete).ToString());
			xml.WriteAttributeString("piccMKeyChangeable", this.KeyChangeable.ToString());

			// The two transport-key attributes are always written together, and LoadFromXmlNode
			// reads the byte order only when the key value is present.
			if (this.MagnaCartaTransportKey != null)
			{
				xml.WriteAttributeString("magnaCartaTransportKey", this.MagnaCartaTransportKey.KeyValue);
				xml.WriteAttributeString("transportKeyByteOrder",  this.MagnaCartaTransportKey.ByteOrder.ToString());
			}

			// CardMasterKey has to be set before saving; it is written as a deskey child with no
			// number attribute.
			this.CardMasterKey.SaveToXml(xml, null);

			xml.WriteEndElement();
		}

		/// <summary>
		/// Loads a PiccConfiguration from an XmlNode.
		/// </summary>
		/// <param name="xmlNode">Node to load the configuration from</param>
		/// <returns>Loaded configuration</returns>
        public static PiccConfiguration LoadFromXmlNode(XmlNode xmlNode)
		{
			var piccConfig = new PiccConfiguration();

			piccConfig.ConfigurationChangeable    =   xmlNode.GetBoolAttribute("configurationChangeable", false,            "CCI missing 'configurationChangeable' for 'piccConfig'");
			piccConfig.KeyRequiredForDirectoryAccess =  !xmlNode.GetBoolAttribute("piccMKeyNotNeededForDirAccess", false,     "CCI missing 'piccMKeyNotNeededForDirAccess' for 'piccConfig'");
			piccConfig.KeyRequiredForCreateDelete    =  !xmlNode.GetBoolAttribute("piccMKeyNotNeededForCreateDelete", false, "CCI missing 'piccMKeyNotNeededForCreateDelete' for 'piccConfig'");
			piccConfig.KeyChangeable                 =   xmlNode.GetBoolAttribute("piccMKeyChangeable", false,                "CCI missing 'piccMKeyChangeable' for 'piccConfig'");

			// Only the first deskey child is used, and any later deskey children are ignored.
			var deskeyNode = xmlNode.GetChildNodesByTagName("deskey").FirstOrDefault();
			if (deskeyNode == null)
				throw new Exception("CCI missing 'deskey' node for 'piccConfig'");

			piccConfig.CardMasterKey = DesfireKey.LoadFromXmlNode(deskeyNode);

			// The transport key is optional; when the attribute is absent, MagnaCartaTransportKey
			// stays null.
			var transportKeyValue = xmlNode.GetStringAttribute("magnaCartaTransportKey", null, null);
			if (transportKeyValue != null)
			{
				// A missing byte order falls back to least significant byte first.
				var keyByteOrder = xmlNode.GetEnumAttribute<ByteOrder>("transportKeyByteOrder", ByteOrder.LeastSignificantByteFirst, null);

				// The XML stores no type for the transport key, so it takes the card master key's
				// type, which is why CardMasterKey is loaded first.
				piccConfig.MagnaCartaTransportKey = new DesfireKey()
				{
					Type = piccConfig.CardMasterKey.Type,
					KeyValue = transportKeyValue,
					ByteOrder = keyByteOrder
				};
			}

			return piccConfig;
		}
	}
}
