/*
 * Exercises the barcode and magnetic-stripe loaders. A barcode sample is read both from a
 * temporary file and from a string, and its header, data lines and fields are checked. A magstripe
 * commission document is parsed into tracks and data items, and the fill-character rule is tried
 * with a hex value and a one-character value. Malformed magstripe documents must throw an
 * Exception whose message names the missing or invalid part. Each test builds its own input, so no
 * test depends on another's state.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CCIParser.Tests
{
    public class BarcodeMagstripeTests
    {
        /// <summary>
        /// Attribute spellings such as type 'pdf417', Encryption '3DES' and Maxlength must map onto
        /// enum members and ints. The fillchar value '*x' has two characters, and the test expects
        /// only the first, '*', to be kept.
        /// </summary>
        private const string Barcode = @"<barcode name='Visitor' type='pdf417' subtype='S' sdk='Salamander' SDKType='Patient' Maxlength='120' Encryption='3DES' Key='K' ID='7'>
  <dataline>
    <data field='Name' length='5' type='F10AN' fillout='true' fillchar='*x' special='sp' value='v' comment='c'/>
    <dataheader field='Name' value='Surname' comment='h'/>
    <data field='Fix' length='3'/>
  </dataline>
  <fields>
    <Expiry value='30' Maxlength='4'><field name='ValidEnd'/><AllowedCredentials><credential code='A'/><credential/></AllowedCredentials></Expiry>
    <Note/>
  </fields>
</barcode>";

        [Fact]
        public void LoadsBarcodeFromFileAndString()
        {
            // The temporary copy is deleted as soon as it has loaded, so everything below works on
            // parsed objects only.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Barcode);
            BarcodeCCI fromFile = BarcodeCCI.LoadFromXmlFile(path);
            File.Delete(path);
            BarcodeCCI barcode = BarcodeCCI.LoadFromXmlString(Barcode);

            // Only EncryptionType is compared between the two loads; every other value is checked
            // on the string load alone.
            Assert.Equal(fromFile.EncryptionType, barcode.EncryptionType);
            Assert.Equal(("Visitor", BarcodeType.PDF417, "S", BarcodeSdk.Salamander, BarcodeSdkType.Patient),
                (barcode.Name, barcode.BarcodeType, barcode.SubType, barcode.BarcodeSdk, barcode.BarcodeSdkType));
            Assert.Equal((120, EncryptionType.TripleDes, "K", "7"), (barcode.MaxLength, barcode.EncryptionType, barcode.EncryptionKey, barcode.ID));

            DataHeader header = barcode.DataHeaders.Single();
            Assert.Equal(("Name", "Surname", "h"), (header.FieldName, header.Value, header.Comment));
            Data typed = barcode.DataFields[0];
            Assert.Equal(("Name", "v", "sp", "c", true, '*'), (typed.FieldName, typed.Value, typed.Special, typed.Comment, typed.Fillout, typed.FillChar));
            // The type 'F10AN' is split into three parts: F gives Database, 10 gives the length
            // and AN gives Alphanumeric.
            Assert.Equal((DataSource.Database, 10, DataFormat.Alphanumeric), (typed.Source, typed.Length, typed.Format));
            Data plain = barcode.DataFields[1];
            // A data element without a type falls back to Unused for both source and format, while
            // its plain length attribute, 3, still sets Length.
            Assert.Equal(("Fix", DataSource.Unused, 3, DataFormat.Unused), (plain.FieldName, plain.Source, plain.Length, plain.Format));

            Field expiry = barcode.Fields["Expiry"];
            Assert.Equal(("Expiry", "30", 4, "ValidEnd"), (expiry.Name, expiry.Value, expiry.MaxLength, expiry.FieldName));
            // A credential element without a code stays in the list as null rather than being
            // dropped, so positions match the XML.
            Assert.Equal(new[] { "A", null }, expiry.AllowedCredentials);
            // Keys come back in document order, and the empty Note element is still kept as a
            // field.
            Assert.Equal(new[] { "Expiry", "Note" }, barcode.Fields.Keys);
        }

        [Fact]
        public void LoadsMagstripeTracks()
        {
            // The two track elements inside one trackdef are expected to form a single track that
            // combines both. Length and BPI come from the first element; MPC, the alphanumeric
            // flag and the fill character come from the second, where '0x2A' replaces the first
            // one's '0'. The track number comes from the fixSector's number attribute.
            MagstripeCCI magstripe = MagstripeCCI.LoadFromXmlString(@"<commission><transponder><sectors><fixSector number='2'><sector>
  <trackdef><track length='40' BPI='75' fillcharacter='0' fillout='true'/><track MPC='5' fillcharacter='0x2A' AlphaNummeric='true'/></trackdef>
  <dataArea>
    <data name='Card' length='10' comment='k'><varData/></data>
    <data length='1' fixedLength='false'><fixData>;</fixData></data>
    <data name='Both' length='4'><combi name='A'/><combi name='B'/></data>
    <data name='None' length='1'/>
  </dataArea>
</sector></fixSector></sectors></transponder></commission>");

            MagstripeTrack track = magstripe.Tracks.Single();
            Assert.Equal((2, 40, 75, 5, true, '*', true),
                (track.TrackNumber, track.Length, track.BitsPerInch, track.BitsPerCharacter, track.FillOut, track.FillCharacter, track.AlphaNumeric));
            // A varData child marks a Database item whose input format is Ascii and whose
            // FixedLength is true.
            Assert.Equal(("Card", 10, DataSource.Database, MagstripeDataInputFormat.Ascii, true, "k"),
                (track.Data[0].Name, track.Data[0].Length, track.Data[0].Source, track.Data[0].InputFormat, track.Data[0].FixedLength, track.Data[0].Comment));
            // An item without a name gives an empty string. Its fixData text becomes constant data
            // with a Constant source, and fixedLength='false' clears FixedLength.
            Assert.Equal(("", DataSource.Constant, ";", false), (track.Data[1].Name, track.Data[1].Source, track.Data[1].ConstantData, track.Data[1].FixedLength));
            Assert.Equal(DataSource.Database, track.Data[2].Source);
            Assert.Equal(new[] { "A", "B" }, track.Data[2].CombiFields.Select(combi => combi.Name));
            // With no varData, fixData or combi child, the item is Unused.
            Assert.Equal(DataSource.Unused, track.Data[3].Source);
        }

        /// <summary>
        /// A fill character longer than one character is read as hex, so '41' becomes 'A'. A single
        /// character is taken literally, so '0' stays the character '0'.
        /// </summary>
        [Theory]
        [InlineData("41", 'A')]
        [InlineData("0", '0')]
        public void FillCharacterIsHexUnlessOneCharacter(string text, char expected)
        {
            string xml = "<commission><transponder><sectors><fixSector number='1'><sector><trackdef><track fillcharacter='" + text
                + "'/></trackdef><dataArea/></sector></fixSector></sectors></transponder></commission>";

            Assert.Equal(expected, MagstripeCCI.LoadFromXmlString(xml).Tracks.Single().FillCharacter);
        }

        [Theory]
        [InlineData("<commission><transponder><sectors><fixSector><sector><trackdef/><dataArea/></sector></fixSector></sectors></transponder></commission>", "CCI missing 'number' for 'fixSector'")]
        [InlineData("<commission><transponder><sectors><fixSector number='1'><sector><dataArea/></sector></fixSector></sectors></transponder></commission>", "CCI missing 'trackdef' for 'sector'")]
        [InlineData("<commission><transponder><sectors><fixSector number='1'><sector><trackdef><track BPI='x'/></trackdef><dataArea/></sector></fixSector></sectors></transponder></commission>", "CCI has invalid 'BPI' for 'track'")]
        [InlineData("<commission><transponder><sectors><fixSector number='1'><sector><trackdef/><dataArea><data/></dataArea></sector></fixSector></sectors></transponder></commission>", "CCI missing 'length' for 'data'")]
        [InlineData("<commission><transponder><sectors><fixSector number='1'><sector><trackdef/><dataArea><data length='1'><combi/></data></dataArea></sector></fixSector></sectors></transponder></commission>", "Missing 'name' for 'combi'")]
        [InlineData("<commission><transponder><sectors><fixSector number='1'><sector><trackdef><track fillcharacter='0x'/></trackdef><dataArea/></sector></fixSector></sectors></transponder></commission>", "CCI has invalid 'fillcharacter' for 'track'")]
        [InlineData("<commission><transponder><sectors><fixSector number='1'><sector><trackdef><track fillcharacter='zz'/></trackdef><dataArea/></sector></fixSector></sectors></transponder></commission>", "CCI has invalid 'fillcharacter' for 'track'")]
        [InlineData("<commission><transponder/></commission>", "CCI missing 'sectors'")]
        public void MagstripeMissingPartsAreNamed(string xml, string message)
        {
            // Assert.Throws needs the exact type Exception, so a derived exception would fail the
            // row. A fillcharacter of '0x' (prefix only) and one of 'zz' both give the same
            // invalid-value message.
            Assert.Equal(message, Assert.Throws<Exception>(() => MagstripeCCI.LoadFromXmlString(xml)).Message);
        }
    }
}
