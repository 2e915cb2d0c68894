/*
 * Reads one data element of a magnetic-stripe track and takes its source from whichever child is
 * present. A fixData child makes it Constant with that child's text as the value; otherwise a
 * varData child makes it Database; otherwise any combi children are listed and make it Database.
 * With none of these, Source stays Unused, and only the first fixData or varData child is ever
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CCIParser
{
    public class MagstripeDataField
    {
        public string Name { get; set; }

        public int Length { get; set; }

        public DataSource Source { get; set; }

        public bool FixedLength { get; set; }

        public MagstripeDataInputFormat InputFormat { get; set; }

        public string ConstantData { get; set; }

        public List<MagstripeCombiField> CombiFields { get; set; }
        
        public string Comment { get; set; }

        public MagstripeDataField()
        {
            CombiFields = new List<MagstripeCombiField>();
        }

        public static MagstripeDataField LoadFromXmlNode(XmlNode xmlNode)
        {
            var data = new MagstripeDataField();

            data.Name = xmlNode.GetStringAttribute("name", "");
            // Length is required and must be numeric, or this throws; a missing name gives an
            // empty string rather than null.
            data.Length = xmlNode.GetIntAttribute("length", 0, "CCI missing 'length' for 'data'");
            // Fixed length is assumed unless the attribute parses as false.
            data.FixedLength = xmlNode.GetBoolAttribute("fixedLength", true);

            var fixDataNode = xmlNode.GetFirstChildNodeByTagName("fixData");
            if (fixDataNode != null)
            {
                data.Source = DataSource.Constant;
                data.ConstantData = fixDataNode.InnerText;
                // The input format defaults to Ascii when the attribute is missing or unmatched.
                data.InputFormat = fixDataNode.GetEnumAttribute<MagstripeDataInputFormat>("inputFormat", MagstripeDataInputFormat.Ascii);
            }
            else
            {
                var varDataNode = xmlNode.GetFirstChildNodeByTagName("varData");
                if (varDataNode != null)
                {
                    data.Source = DataSource.Database;
                    data.InputFormat = varDataNode.GetEnumAttribute<MagstripeDataInputFormat>("inputFormat", MagstripeDataInputFormat.Ascii);
                }
                else
                {
                    // Combi children are read only when neither fixData nor varData exists.
                    foreach (var combiNode in xmlNode.GetChildNodesByTagName("combi"))
                    {
                        data.CombiFields.Add(MagstripeCombiField.LoadFromXmlNode(combiNode));
                    }
                    if (data.CombiFields.Any())
                    {
                        data.Source = DataSource.Database;
                    }
                }
            }

            data.Comment = xmlNode.GetStringAttribute("comment");

            return data;
        }
    }
}
