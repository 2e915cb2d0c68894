/*
 * Maps a read instruction, a named span of bytes given by offset, length and data format, to and
 * from a 'read' element. Saving and loading use the same attribute names, so the two methods
 * mirror each other.
 */
using System.Linq;
using System.Xml;

namespace CCIParser
{
    public class ReadInstruction
    {
        public string Name { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public DataFormat Format { get; set; }
        public string Comment { get; set; }

        public void SaveToXml(XmlWriter xml)
        {
            xml.WriteStartElement("read");
            xml.WriteAttributeString("name", Name);
            xml.WriteAttributeString("offset", Offset.ToString());
            xml.WriteAttributeString("length", Length.ToString());
            // Format is written as the first representation registered for its enum value.
            xml.WriteAttributeString("format", RepresentationAttribute.GetRepresentations(Format).FirstOrDefault());
            xml.WriteAttributeString("comment", Comment);
            xml.WriteEndElement();
        }

        public static ReadInstruction LoadFromXmlNode(XmlNode xmlNode, bool desfireFormat = true)
        {
            // Name, offset, length and format are each read with an error message naming the
            // missing attribute; only the comment is read without one.
            var readInstruction = new ReadInstruction();
            readInstruction.Name = xmlNode.GetStringAttribute("name", null, "CCI missing or invalid 'name' for 'readInstruction'");
            readInstruction.Offset = xmlNode.GetIntAttribute("offset", 0, "CCI missing or invalid 'offset' for 'readInstruction'");
            readInstruction.Length = xmlNode.GetIntAttribute("length", 0, "CCI missing or invalid 'length' for 'readInstruction'");
            readInstruction.Format = xmlNode.GetEnumAttribute("format", DataFormat.Unused, "CCI missing or invalid 'format' for 'readInstruction'");
            readInstruction.Comment = xmlNode.GetStringAttribute("comment");

            return readInstruction;
        }
    }
}
