/*
 * Tests the shared parsing helpers. Data-format type strings, made of a source letter, a length
 * and a format code, are parsed and created. The Representation attribute lookup maps text onto
 * enum members. The typed node readers convert attributes and child content, then either fall back
 * to a default or throw a supplied message.
 */
using System;
using Xunit;

namespace CCIParser.Tests
{
    public class ParsingTests
    {
        /// <summary>
        /// 'C010BCD_Date' gives Constant, 10 (the leading zero is accepted) and BcdDate. The 'V'
        /// prefix gives Database. A bare number such as '7' gives Unused for both source and
        /// format.
        /// </summary>
        [Theory]
        [InlineData("C010BCD_Date", DataSource.Constant, 10, DataFormat.BcdDate)]
        [InlineData("V4hex-kul", DataSource.Database, 4, DataFormat.HexadecimalIxneZa)]
        [InlineData("7", DataSource.Unused, 7, DataFormat.Unused)]
        public void ParsesDataFormatStrings(string text, DataSource source, int length, DataFormat format)
        {
            CCIParsingHelper.ParseDataFormatString(text, out DataSource parsedSource, out int parsedLength, out DataFormat parsedFormat);

            Assert.Equal((source, length, format), (parsedSource, parsedLength, parsedFormat));
        }

        /// <summary>
        /// Each message names the failing part. 'ASCII' and lowercase 'f8D' fail the overall shape,
        /// 'X' is a bad source, 99999999999 exceeds int.MaxValue (2147483647) and fails as a
        /// length, and 'XYZ' fails as a format.
        /// </summary>
        [Theory]
        [InlineData("ASCII", "CCI invalid data format string")]
        [InlineData("f8D", "CCI invalid data format string")]
        [InlineData("X8D", "CCI invalid data format string, incorrect data source")]
        [InlineData("F99999999999D", "CCI invalid data format string, incorrect data length")]
        [InlineData("F8XYZ", "CCI invalid data format string, incorrect data format")]
        public void RefusesMalformedDataFormatStrings(string text, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => CCIParsingHelper.ParseDataFormatString(text, out _, out _, out _)).Message);
        }

        [Fact]
        public void CreatesDataFormatStrings()
        {
            // Creation writes the first representation, ASN rather than ANS, and writes an Unused
            // field as its length alone, which mirrors the bare-number parse.
            Assert.Equal("F8ASN", CCIParsingHelper.CreateDataFormatString(DataSource.Database, 8, DataFormat.AlphanumericAndSpecial));
            Assert.Equal("10", CCIParsingHelper.CreateDataFormatString(DataSource.Unused, 10, DataFormat.Unused));
        }

        [Fact]
        public void RepresentationsMatchIgnoringCaseButNotDecoratedNames()
        {
            // Parsing ignores case, as 'ans' and 'enciphered' show. 'Hexadecimal' is not a
            // DataFormat representation, so TryParse returns false and Parse throws
            // FormatException. A non-enum type argument such as int throws ArgumentException.
            Assert.Equal(new[] { "ASN", "ANS" }, RepresentationAttribute.GetRepresentations(DataFormat.AlphanumericAndSpecial));
            Assert.Equal(new[] { "Desfire" }, RepresentationAttribute.GetRepresentations(ChipType.Desfire));
            Assert.Equal(DataFormat.AlphanumericAndSpecial, RepresentationAttribute.ParseRepresentation<DataFormat>("ans"));
            Assert.Equal(CommunicationMode.Enciphered, RepresentationAttribute.ParseRepresentation<CommunicationMode>("enciphered"));
            Assert.False(RepresentationAttribute.TryParseRepresentation("Hexadecimal", out DataFormat _));
            Assert.Equal("'Hexadecimal' does not represent a valid DataFormat",
                Assert.Throws<FormatException>(() => RepresentationAttribute.ParseRepresentation<DataFormat>("Hexadecimal")).Message);
            Assert.Throws<ArgumentException>(() => RepresentationAttribute.TryParseRepresentation("1", out int _));
        }

        [Fact]
        public void TypedReadersConvertOrFallBack()
        {
            var node = Samples.Element("<e text='' bool='TRUE' badBool='1' int='12' hex='0x10' char='abc' empty='' enum='aes' name='TripleDes' number='1'>"
                + "<s>t<i>x</i></s><b>true</b><n>5</n><f>hex</f><m>Hexadecimal</m><s>second</s></e>");

            // An empty attribute returns '' rather than the default, and a missing one with no
            // default gives null.
            Assert.Equal(("", null, "d"), (node.GetStringAttribute("text", "d"), node.GetStringAttribute("none"), node.GetStringAttribute("none", "d")));
            // 'TRUE' parses as true, while '1' fails and falls back to the given default.
            Assert.Equal((true, true), (node.GetBoolAttribute("bool"), node.GetBoolAttribute("badBool", true)));
            // '0x10' does not parse as an int, so GetIntAttribute returns the default 7 and
            // GetNullableIntAttribute returns null. Only the first character of 'abc' is kept, and
            // an empty value falls back to 'z'.
            Assert.Equal((12, 7), (node.GetIntAttribute("int"), node.GetIntAttribute("hex", 7)));
            Assert.Equal(((int?)12, null), (node.GetNullableIntAttribute("int"), node.GetNullableIntAttribute("hex")));
            Assert.Equal(('a', 'z'), (node.GetCharAttribute("char"), node.GetCharAttribute("empty", 'z')));
            // 'aes' matches ignoring case, and the numeric string '1' resolves to TripleDes.
            Assert.Equal((EncryptionType.Aes, EncryptionType.TripleDes, EncryptionType.TripleDes),
                (node.GetEnumAttribute<EncryptionType>("enum"), node.GetEnumAttribute<EncryptionType>("name"), node.GetEnumAttribute<EncryptionType>("number", exceptionMessage: "m")));

            // Child content is read as InnerText, so the nested <i>x</i> joins into 'tx'. Only the
            // first <s> child is used.
            Assert.Equal(("tx", "d"), (node.GetChildNodeContentAsString("s"), node.GetChildNodeContentAsString("none", "d")));
            // The content '5' is not a bool and gives false. 'true' is not an int, so the default
            // 3 is used.
            Assert.Equal((true, false), (node.GetChildNodeContentAsBool("b"), node.GetChildNodeContentAsBool("n")));
            Assert.Equal((5, 3), (node.GetChildNodeContentAsInt("n"), node.GetChildNodeContentAsInt("b", 3)));
            // 'hex' matches a representation. 'Hexadecimal' does not, so the default Octal is
            // returned.
            Assert.Equal((DataFormat.Hexadecimal, DataFormat.Octal), (node.GetChildNodeContentAsEnum<DataFormat>("f"), node.GetChildNodeContentAsEnum("m", DataFormat.Octal)));
            // GetChildNodesByTagName returns every <s> child in document order.
            Assert.Equal(new[] { "tx", "second" }, System.Linq.Enumerable.Select(node.GetChildNodesByTagName("s"), child => child.InnerText));
            Assert.True(node.HasAttribute("empty"));
            // The lookup is case-sensitive, so 'S' finds no <s> child.
            Assert.Null(node.GetFirstChildNodeByTagName("S"));
        }

        [Fact]
        public void TypedReadersThrowTheGivenMessageWhenMissingOrInvalid()
        {
            var node = Samples.Element("<e badBool='1' hex='0x10' empty='' bad='x'/>");

            // When an exceptionMessage is supplied, a missing or unparsable value throws an
            // Exception with exactly that message instead of falling back to a default.
            Assert.Equal("b", Assert.Throws<Exception>(() => node.GetBoolAttribute("badBool", exceptionMessage: "b")).Message);
            Assert.Equal("i", Assert.Throws<Exception>(() => node.GetIntAttribute("hex", exceptionMessage: "i")).Message);
            Assert.Equal("c", Assert.Throws<Exception>(() => node.GetCharAttribute("empty", exceptionMessage: "c")).Message);
            Assert.Equal("e", Assert.Throws<Exception>(() => node.GetEnumAttribute<DataFormat>("bad", exceptionMessage: "e")).Message);
            Assert.Equal("s", Assert.Throws<Exception>(() => node.GetStringAttribute("none", exceptionMessage: "s")).Message);
            Assert.Equal("n", Assert.Throws<Exception>(() => node.GetFirstChildNodeByTagName("none", "n")).Message);
        }
    }
}
