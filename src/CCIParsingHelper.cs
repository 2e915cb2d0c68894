/*
 * Converts between the compact data format string of a CCI data field and its three parts: an
 * optional letter source code, a decimal length and an optional format code. Parsing matches a
 * regular expression and maps the letter parts to DataSource and DataFormat through their
 * representations. Building goes the other way and leaves out any part whose value is Unused.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CCIParser
{
    public static class CCIParsingHelper
    {
        /// <summary>
        /// Parses a data format string used in the CCI xml, of the form "AD010ASC" or "010ASC" where AD010, means address 10, and ASC means ascii format
        /// </summary>
        /// <param name="formatString">Format string to parse</param>
        /// <param name="dataSource">Returns the data source for the data field</param>
        /// <param name="length">Returns the length of the data area in bytes</param>
        /// <param name="dataFormat">Returns the format of the data</param>
        public static void ParseDataFormatString(string formatString, out DataSource dataSource, out int length, out DataFormat dataFormat)
        {
            // The groups are optional capital letters, then digits, then optional word characters
            // or hyphens. For "AD010ASC", the source group takes "AD", the length group "010" and
            // the format group "ASC". For "010ASC", the source group does not match, so DataSource
            // becomes Unused. A string with no digits, or with lowercase letters before the
            // digits, fails the match and throws.
            Match match = Regex.Match(formatString, @"^([A-Z]+)?(\d+)([\w-]+)?$");
            if (!match.Success)
                throw new Exception("CCI invalid data format string");

            Group sourceGroup = match.Groups[1];
            Group lengthGroup = match.Groups[2];
            Group formatGroup = match.Groups[3];

            if (!sourceGroup.Success)
                dataSource = DataSource.Unused;
            else if (!RepresentationAttribute.TryParseRepresentation(sourceGroup.Value, out dataSource))
                throw new Exception("CCI invalid data format string, incorrect data source");

            // Leading zeros are accepted, so "010" gives 10; a digit run too large for Int32 fails
            // TryParse and throws.
            if (!int.TryParse(lengthGroup.Value, out length))
                throw new Exception("CCI invalid data format string, incorrect data length");

            if (!formatGroup.Success)
                dataFormat = DataFormat.Unused;
            else if (!RepresentationAttribute.TryParseRepresentation(formatGroup.Value, out dataFormat))
                throw new Exception("CCI invalid data format string, incorrect data format");
        }

        /// <summary>
        /// Creates a data format string used in the CCI xml, of the form "AD010ASC" or "010ASC" where AD010, means address 10, and ASC means ascii format
        /// </summary>
        /// <param name="dataSource">Data source for the data field</param>
        /// <param name="length">Length of the data area in bytes</param>
        /// <param name="dataFormat">Format of the data</param>
        /// <returns>Created data format string</returns>
        public static string CreateDataFormatString(DataSource dataSource, int length, DataFormat dataFormat)
        {
            // The length is written without padding, so source Unused, length 10 and format Unused
            // give "10", which ParseDataFormatString reads back as Unused, 10 and Unused.
            return string.Format("{0}{1}{2}",
                (dataSource == DataSource.Unused) ? "" : RepresentationAttribute.GetRepresentations(dataSource).FirstOrDefault(),
                length,
                (dataFormat == DataFormat.Unused) ? "" : RepresentationAttribute.GetRepresentations(dataFormat).FirstOrDefault());
        }
    }
}
