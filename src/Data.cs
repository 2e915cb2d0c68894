/*
 * Turns one data element of a barcode dataline into a Data object by reading its attributes
 * directly. When a type attribute is present, CCIParsingHelper.ParseDataFormatString supplies the
 * source, length and format from that single string.
 */
using System.Xml;

namespace CCIParser
{
    public class Data
    {
        public string FieldName { get; set; }
        public string Value { get; set; }

        public DataSource Source { get; set; }

        public int Length { get; set; }
        public DataFormat Format { get; set; }

        public string Special { get; set; }
        public string Comment { get; set; }

        public bool Fillout { get; set; }
        public char FillChar { get; set; }

        public static Data LoadFromXmlNode(XmlNode xmlNode)
        {
            var dataField = new Data();

            dataField.FieldName = xmlNode.GetStringAttribute("field");
            dataField.Value = xmlNode.GetStringAttribute("value");
            dataField.Special = xmlNode.GetStringAttribute("special");
            dataField.Comment = xmlNode.GetStringAttribute("comment");
            // A missing or non-numeric length gives 0, fillout stays false unless it parses as a
            // boolean, and fillchar keeps only its first character.
            dataField.Length = xmlNode.GetIntAttribute("length");
            dataField.Fillout = xmlNode.GetBoolAttribute("fillout");
            dataField.FillChar = xmlNode.GetCharAttribute("fillchar");

            // The length parsed from type is assigned afterwards and replaces the length
            // attribute; without type, Source and Format keep their Unused defaults.
            if (xmlNode.HasAttribute("type"))
            {
                var type = xmlNode.GetStringAttribute("type");
                DataSource source;
                int length;
                DataFormat format;
                CCIParsingHelper.ParseDataFormatString(type, out source, out length, out format);
                dataField.Source = source;
                dataField.Length = length;
                dataField.Format = format;
            }

            return dataField;
        }
    }
}
