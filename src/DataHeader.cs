/*
 * Maps one dataheader element to its field, value and comment attributes, each null when absent.
 */
using System.Xml;

namespace CCIParser
{
    public class DataHeader
    {
        public string FieldName { get; set; }
        public string Value { get; set; }
        public string Comment { get; set; }

        public static DataHeader LoadFromXmlNode(XmlNode xmlNode)
        {
            return new DataHeader
            {
                FieldName = xmlNode.GetStringAttribute("field"),
                Value = xmlNode.GetStringAttribute("value"),
                Comment = xmlNode.GetStringAttribute("comment")
            };
        }
    }
}
