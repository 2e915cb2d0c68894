/*
 * Converts one card data field between its object form and an XML 'data' element, in one of two
 * layouts chosen by the desfireFormat flag. With the flag set, every setting is an attribute of
 * 'data', and source, byte count and format are packed into one 'type' string by CCIParsingHelper.
 * Without it, the length is given in bits and the settings sit on a 'varData' or 'fixData' child,
 * whose tag decides the source. SaveToXml and LoadFromXmlNode use matching attribute names within
 * each layout, so a field should be loaded with the same flag it was saved with.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace CCIParser
{
    public class DataField
	{
		public string Name { get; set; }
		public int LengthInBits { get; set; }
		public InputFormat InputFormat { get; set; }
		public DataFormat Format { get; set; }
		public DataSource Source { get; set; }
		public DataAlignment Alignment { get; set; }
		/// <summary>
		/// Holds the literal value when Source is Constant; in the flag-set layout it is stored in
		/// the 'name' attribute instead of Name.
		/// </summary>
		public string ConstantData { get; set; }

		/// <summary>
		/// A null Encoding is saved as Windows-1252, and the loaders turn a missing or unknown
		/// encoding name into code page 1252, so a field loaded with a 'type', varData or fixData
		/// always ends up with one.
		/// </summary>
		public Encoding Encoding { get; set; }
		public ByteOrder HexFieldByteOrder { get; set; }
		public bool IsDate { get; set; }
		public string DateFormat { get; set; }

		public string Comment { get; set; }

		static DataField()
		{
			// Code page 1252, the encoding fallback below, is served only once its provider is
			// registered.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

        public void SaveToXml(XmlWriter xml, bool desfireFormat = false)
        {
            xml.WriteStartElement("data");
            xml.WriteAttributeString("comment", Comment);

            // Flag-set layout: every setting becomes an attribute of 'data' itself, and no child
            // element is written.
            if (desfireFormat)
            {
                if (this.Source == DataSource.Constant)
                {
                    // A constant field keeps its value in 'name', which LoadFromXmlNode reads back
                    // into ConstantData; a field whose source is neither Constant nor Database
                    // gets no 'name' attribute here.
                    xml.WriteAttributeString("name", ConstantData);
                }
                else if (this.Source == DataSource.Database)
                {
                    xml.WriteAttributeString("name", Name);
                }

                xml.WriteAttributeString("alignment", RepresentationAttribute.GetRepresentations(Alignment).FirstOrDefault());
                // Integer division keeps whole bytes only: 20 bits gives 2 bytes, and the loader
                // turns that back into 16 bits.
                int numberOfBytes = this.LengthInBits / 8;
                string dataFormat = CCIParsingHelper.CreateDataFormatString(Source, numberOfBytes, this.Format);
                xml.WriteAttributeString("type", dataFormat);
                xml.WriteAttributeString("input_format", RepresentationAttribute.GetRepresentations(this.InputFormat).FirstOrDefault());
                xml.WriteAttributeString("encoding", this.Encoding != null ? this.Encoding.WebName : "Windows-1252");
                xml.WriteAttributeString("date", this.IsDate.ToString());
                xml.WriteAttributeString("date_format", this.DateFormat);
                // Byte order is stored as a boolean, True only for most-significant-byte first.
                xml.WriteAttributeString("msb_first", (HexFieldByteOrder == ByteOrder.MostSignificantByteFirst).ToString());
            }
            else
            {
                xml.WriteAttributeString("name", Name);
                xml.WriteAttributeString("length", LengthInBits.ToString());

                // Only database and constant fields get a child element; any other field is
                // written with just name and length, which the loader maps back to an Unused
                // source.
                if (Source == DataSource.Database || Source == DataSource.Constant)
                {
                    string fieldName = (Source == DataSource.Database) ? "varData" : "fixData";
                    xml.WriteStartElement(fieldName);
                    // The 'inputFormat' attribute carries Format while 'input_format' carries
                    // InputFormat; LoadFromXmlNode reads them the same way round, so the two sides
                    // must be changed together.
                    xml.WriteAttributeString("inputFormat", RepresentationAttribute.GetRepresentations(this.Format).FirstOrDefault());
                    xml.WriteAttributeString("input_format", RepresentationAttribute.GetRepresentations(this.InputFormat).FirstOrDefault());
                    xml.WriteAttributeString("alignment", RepresentationAttribute.GetRepresentations(this.Alignment).FirstOrDefault());
                    xml.WriteAttributeString("msb_first", (this.HexFieldByteOrder == ByteOrder.MostSignificantByteFirst).ToString());
                    xml.WriteAttributeString("encoding", this.Encoding != null ? this.Encoding.WebName : "Windows-1252");

                    if (Source == DataSource.Constant)
                    {
                        // The constant becomes the element text, which the loader reads back
                        // through InnerText.
                        xml.WriteValue(this.ConstantData);
                    }

                    xml.WriteEndElement();
                }
            }

            xml.WriteEndElement();
        }

        public static DataField LoadFromXmlNode(XmlNode xmlNode, bool desfireFormat = false)
        {
            var field = new DataField();
            // Name is read in both layouts; in the flag-set layout a constant field also copies
            // the same attribute into ConstantData.
            field.Name = xmlNode.GetStringAttribute("name");
            field.Comment = xmlNode.GetStringAttribute("comment");

            if (desfireFormat)
            {
                string dataFormat = xmlNode.GetStringAttribute("type");
                // Without a 'type' attribute only Name and Comment are filled, and every other
                // property keeps its default value.
                if (!string.IsNullOrEmpty(dataFormat))
                {
                    DataSource source;
                    int numberOfBytes;
                    DataFormat dFormat;
                    CCIParsingHelper.ParseDataFormatString(dataFormat, out source, out numberOfBytes, out dFormat);
                    field.Source = source;
                    // The helper yields a byte count, so on this path the bit length is always a
                    // multiple of 8.
                    field.LengthInBits = numberOfBytes * 8;
                    field.InputFormat = xmlNode.GetEnumAttribute("input_format", InputFormat.Decimal);
                    field.Format = dFormat;

                    if (field.Source == DataSource.Constant)
                    {
                        field.ConstantData = xmlNode.GetStringAttribute("name", null, "CCI missing 'name' for 'data'");
                    }

                    var encodingName = xmlNode.GetStringAttribute("encoding", null);
                    try
                    {
                        // Encoding.GetEncoding throws on a null or unknown name, so a missing
                        // 'encoding' attribute also ends in code page 1252.
                        field.Encoding = Encoding.GetEncoding(encodingName);
                    }
                    catch (Exception)
                    {
                        field.Encoding = Encoding.GetEncoding(1252);
                    }

                    field.IsDate = xmlNode.GetBoolAttribute("date");
                    field.DateFormat = xmlNode.GetStringAttribute("date_format", "ddMMyyyy");

                    // HexFieldByteOrder must be set before the alignment default is chosen:
                    // most-significant-byte first defaults to right alignment, otherwise left.
                    field.HexFieldByteOrder = xmlNode.GetBoolAttribute("msb_first") ? ByteOrder.MostSignificantByteFirst : ByteOrder.LeastSignificantByteFirst;
                    var isMsbFirst = field.HexFieldByteOrder == ByteOrder.MostSignificantByteFirst;
                    field.Alignment = xmlNode.GetEnumAttribute("alignment", isMsbFirst ? DataAlignment.Right : DataAlignment.Left);
                }
            }
            else
            {
                field.LengthInBits = xmlNode.GetIntAttribute("length", 0, "CCI missing 'length' for 'data'");
                // If both children are present, varData is used and fixData is ignored.
                var dataBaseVariableNode = xmlNode.GetFirstChildNodeByTagName("varData");
                var fixedDataNode = xmlNode.GetFirstChildNodeByTagName("fixData");

                if (dataBaseVariableNode != null)
                {
                    field.InputFormat = dataBaseVariableNode.GetEnumAttribute("input_format", InputFormat.Decimal);
                    // Format has no fallback for a database field, while a constant field below
                    // falls back to Ascii.
                    field.Format = dataBaseVariableNode.GetEnumAttribute("inputFormat", DataFormat.Unused, "CCI missing or invalid 'inputFormat' for 'varData'");
                    field.Alignment = dataBaseVariableNode.GetEnumAttribute("alignment", DataAlignment.Left);
                    field.HexFieldByteOrder = dataBaseVariableNode.GetBoolAttribute("msb_first") ? ByteOrder.MostSignificantByteFirst : ByteOrder.LeastSignificantByteFirst;
                    field.Source = DataSource.Database;

                    var encodingName = dataBaseVariableNode.GetStringAttribute("encoding", null);
                    try
                    {
                        field.Encoding = Encoding.GetEncoding(encodingName);
                    }
                    catch (Exception)
                    {
                        field.Encoding = Encoding.GetEncoding(1252);
                    }
                }
                else if (fixedDataNode != null)
                {
                    field.InputFormat = fixedDataNode.GetEnumAttribute("input_format", InputFormat.Decimal);
                    field.Format = fixedDataNode.GetEnumAttribute("inputFormat", DataFormat.Ascii);
                    field.Alignment = fixedDataNode.GetEnumAttribute("alignment", DataAlignment.Left);
                    field.HexFieldByteOrder = fixedDataNode.GetBoolAttribute("msb_first") ? ByteOrder.MostSignificantByteFirst : ByteOrder.LeastSignificantByteFirst;
                    // The constant comes from the element text rather than from an attribute.
                    field.ConstantData = fixedDataNode.InnerText;
                    field.Source = DataSource.Constant;

                    var encodingName = fixedDataNode.GetStringAttribute("encoding", null);
                    try
                    {
                        field.Encoding = Encoding.GetEncoding(encodingName);
                    }
                    catch (Exception)
                    {
                        field.Encoding = Encoding.GetEncoding(1252);
                    }
                }
                else
                {
                    var combiNode = xmlNode.GetFirstChildNodeByTagName("combi");
                    if (combiNode != null)
                    {
                        // A 'combi' child is rejected only when neither varData nor fixData is
                        // present.
                        throw new NotSupportedException("CCI 'combi' nodes in 'data' not yet supported");
                    }

                    // Some DataFields might contain only length, but not actual content (like the echoed back command)
                    field.InputFormat = InputFormat.Decimal;
                    field.Format = DataFormat.Unused;
                    field.Alignment = DataAlignment.Left;
                    field.HexFieldByteOrder = ByteOrder.LeastSignificantByteFirst;
                    field.Source = DataSource.Unused;
                }
            }

            return field;
        }
    }
}
