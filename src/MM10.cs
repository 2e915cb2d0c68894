/*
 * Holds an application's optional MM1.0 mapping list and converts it to and from an MM10 element
 * with mapping children. Each mapping pairs an MM10Field with exactly one source, either a
 * database field name or constant data, and loading rejects a mapping that has neither or both.
 * DesfireApplication saves and loads this element after its files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CCIParser
{
	/// <summary>
	/// Class that informs parsers to construct a MagnaCarta MM1.0 file
	/// </summary>
	public class MM10
	{
		/// <summary>
		/// Gets or sets the list of mappings to use as MM1.0 properties
		/// </summary>
		public List<MM10Mapping> Mappings { get; set; }

		/// <summary>
		/// Initializes a new instance of the MM10 class
		/// </summary>
		public MM10()
		{
			Mappings = new List<MM10Mapping>();
		}

		/// <summary>
		/// Saves the MM10 data to an open XmlWriter (must be in the middle of writing a CCI XML document)
		/// </summary>
		/// <param name="xml">XmlWriter to save the MM10 data</param>
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement("MM10");
				// Mappings are written in list order, and LoadFromXmlNode appends them in document
				// order, so their order survives a save and reload.
				foreach (var mapping in Mappings)
				{
					mapping.SaveToXml(xml);
				}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Loads an MM10 instance from an XmlNode.
		/// </summary>
		/// <param name="xmlNode">Node to load the MM10 from</param>
		/// <returns>Loaded instance</returns>
		public static MM10 LoadFromXmlNode(XmlNode xmlNode)
		{
			var mm10 = new MM10();

			foreach (var mappingNode in xmlNode.GetChildNodesByTagName("mapping"))
			{
				var mapping = MM10Mapping.LoadFromXmlNode(mappingNode);
				mm10.Mappings.Add(mapping);
			}

			return mm10;
		}
	}

	/// <summary>
	/// Mapping of MM1.0 field to database field
	/// </summary>
	public class MM10Mapping
	{
		/// <summary>
		/// Gets or sets the MM1.0 field
		/// </summary>
		public MM10Field MM10Field { get; set; }

		/// <summary>
		/// Gets or sets the database field name
		/// </summary>
		public string DatabaseFieldName { get; set; }

		/// <summary>
		/// Gets or sets the constant data if this is not a dataabase field
		/// </summary>
		public string ConstantData { get; set; }

		/// <summary>
		/// Saves the MM1.0 mapping to an open XmlWriter (must be in the middle of writing a CCI XML document)
		/// </summary>
		/// <param name="xml">XmlWriter to save the MM1.0 mapping</param>
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement("mapping");
				xml.WriteAttributeString("mm10_name", RepresentationAttribute.GetRepresentations(this.MM10Field).FirstOrDefault());
				// Only the non-null sources are written. Because loading rejects a mapping with
				// both or neither, the saved XML reloads only when exactly one of the two is set.
				if (this.DatabaseFieldName != null)
					xml.WriteAttributeString("db_name",    this.DatabaseFieldName);
				if (this.ConstantData != null)
					xml.WriteAttributeString("constant_data",    this.ConstantData);
			xml.WriteEndElement();
		}

		/// <summary>
		/// Loads an MM10Mapping from an XmlNode.
		/// </summary>
		/// <param name="xmlNode">Node to load the mapping from</param>
		/// <returns>Loaded mapping</returns>
		public static MM10Mapping LoadFromXmlNode(XmlNode xmlNode)
		{
			var mapping = new MM10Mapping();
			// mm10_name is required; db_name and constant_data are both read as optional here and
			// checked together below.
			mapping.MM10Field = xmlNode.GetEnumAttribute<MM10Field>("mm10_name", CCIParser.MM10Field.UserGroup, "CCI missing or invalid 'mm10_name' for 'mapping'");
			mapping.DatabaseFieldName = xmlNode.GetStringAttribute("db_name", null, null);
			
			mapping.ConstantData = xmlNode.GetStringAttribute("constant_data", null, null);
			
			// Together, the two checks require exactly one source per mapping.
			if (mapping.DatabaseFieldName == null && mapping.ConstantData == null)
				throw new Exception("CCI missing 'db_name' or 'constant_data' for 'mapping'");

			if (mapping.DatabaseFieldName != null && mapping.ConstantData != null)
				throw new Exception("CCI can not contain both 'db_name' and 'constant_data' for 'mapping'");
			
			return mapping;
		}
	}
}
