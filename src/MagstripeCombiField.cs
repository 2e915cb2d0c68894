/*
 * Wraps the required name of one combi element and throws when the name attribute is absent.
 */
using System.Xml;

namespace CCIParser
{
    public class MagstripeCombiField
    {
        public string Name { get; set; }
        
        public static MagstripeCombiField LoadFromXmlNode(XmlNode xmlNode)
        {
            return new MagstripeCombiField()
            {
                Name = xmlNode.GetStringAttribute("name", null, "Missing 'name' for 'combi'")
            };
        }
    }
}
