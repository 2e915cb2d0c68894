/*
 * Reads one child of a barcode fields block: its element name, its value and Maxlength attributes,
 * the name of an optional nested field element, and the code of every credential under
 * AllowedCredentials in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
    public class Field
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int MaxLength { get; set; }
        public string FieldName { get; set; }

        public List<string> AllowedCredentials { get; set; }

        public Field()
        {
            AllowedCredentials = new List<string>();
        }

        public static Field LoadFromXmlNode(XmlNode xmlNode)
        {
            var field = new Field();
            
            field.Name = xmlNode.Name;
            field.Value = xmlNode.GetStringAttribute("value");
            // A missing or non-numeric Maxlength yields 0, and only that exact spelling is read.
            field.MaxLength = xmlNode.GetIntAttribute("Maxlength");

            XmlNode fieldNode = xmlNode["field"];
            if (fieldNode != null)
            {
                field.FieldName = fieldNode.GetStringAttribute("name");
            }

            XmlNode allowedCredentialsNode = xmlNode["AllowedCredentials"];
            if (allowedCredentialsNode != null)
            {
                foreach (var credentialNode in allowedCredentialsNode.GetChildNodesByTagName("credential"))
                {
                    // A credential without a code attribute adds null to the list rather than
                    // being skipped.
                    field.AllowedCredentials.Add(credentialNode.GetStringAttribute("code"));
                }
            }

            return field;
        }
    }
}
