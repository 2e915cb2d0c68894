/*
 * Holds the ordered data fields of one record in a record file and converts them to and from a
 * record element whose children are data elements. DesfireFile creates one instance per record
 * when loading and calls SaveToXml on each when saving. DesfireFile.Errors sums these fields to
 * check them against the file's record size.
 */
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
	/// <summary>
	/// Container class that stores record level data parsed from a CCI
	/// </summary>
	public class DesfireRecord
	{
		/// <summary>
		/// Gets or sets the data in this record
		/// </summary>
		public List<DataField> Data { get; set; }

        /// <summary>
		/// Initializes a new instance of the DesfireRecord class with empty data
		/// </summary>
        public DesfireRecord()
        {
            // Starting with an empty list lets a record with no data elements load, and save back,
            // as an empty record element.
            this.Data = new List<DataField>();
        }

		/// <summary>
		/// Saves the record to an open XmlWriter (must be in the middle of writing a CCI XML document)
		/// </summary>
		/// <param name="xml">XmlWriter to save the record</param>
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement("record");
				foreach (DataField dataField in this.Data)
				{
					dataField.SaveToXml(xml, true);
				}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Loads a DesfireRecord from an XmlNode.
		/// </summary>
		/// <param name="xmlNode">Node to load the record from</param>
		/// <returns>Loaded record</returns>
        public static DesfireRecord LoadFromXmlNode(XmlNode xmlNode)
		{
			var record = new DesfireRecord();

			foreach (var dataNode in xmlNode.GetChildNodesByTagName("data"))
			{
				record.Data.Add(DataField.LoadFromXmlNode(dataNode, true));
			}

			return record;
		}
	}
}
