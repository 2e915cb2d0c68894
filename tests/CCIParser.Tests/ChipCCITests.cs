/*
 * Checks the chip-card CCI model from loading through saving. A MIFARE sample loaded from a file
 * and a DESFire sample loaded from a string are checked value by value. Both samples are saved as
 * XML and reloaded to show the saved bytes stay the same. The password-protected container is
 * round-tripped, and its header and version checks are probed. Errors and the
 * read/write-instruction queries run on DESFire files built for each case, and malformed XML must
 * throw messages that name the missing part. Sample text and element builders come from the shared
 * Samples helper, and the private Save turns a CCI into bytes for comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CCIParser.Tests
{
    public class ChipCCITests
    {
        [Fact]
        public void LoadsMifareFromFile()
        {
            // The sample goes through a real file to cover LoadFromXmlFile, and the file is
            // removed straight after loading.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Samples.Mifare);
            CCI cci = CCI.LoadFromXmlFile(path);
            File.Delete(path);

            Assert.Equal(ChipType.MifarePlus4k, cci.Type);
            Assert.Equal(ByteOrder.LeastSignificantByteFirst, cci.CardSerialNumberOrder);
            Assert.Equal(MadRules.Free_PublicKeys, cci.MadRules);
            Assert.Equal(("2", 7, "M1", "C1"), (cci.SchemaRevision, cci.SiteCode, cci.MasterKey, cci.ConfigurationKey));
            Assert.Equal(new string('0', 32), cci.Level3SwitchKey);

            Sector named = cci.Sectors[1];
            Assert.Equal(("named", "A1", "B1"), (named.Comment, named.AccessSettings.KeyA, named.AccessSettings.KeyB));
            // The Values of the block-access map are compared as an ordered sequence, so the map
            // must yield blocks 0 to 2 in that order.
            Assert.Equal(new[] { SectorBlockAccess.DataReadBWriteB, SectorBlockAccess.DataReadABWriteB, SectorBlockAccess.DataReadABWriteB },
                named.AccessSettings.BlockAccessSettings.Values);
            Assert.Equal(SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA, named.AccessSettings.TrailerAccessSettings);
            // Four flags are expected here, one more than the three data-block access entries
            // above.
            Assert.Equal(new[] { true, true, false, true }, named.AccessSettings.PlainCommunications.Values);

            DataField[] fields = named.DataAreas.Single().DataFields.ToArray();
            // The first field expects Right alignment, most-significant-byte-first hex order and
            // UTF-8. The second field is Left-aligned windows-1252.
            Assert.Equal(("Number", "n", 32, DataSource.Database, DataFormat.Decimal, InputFormat.Hexadecimal),
                (fields[0].Name, fields[0].Comment, fields[0].LengthInBits, fields[0].Source, fields[0].Format, fields[0].InputFormat));
            Assert.Equal((DataAlignment.Right, ByteOrder.MostSignificantByteFirst, "utf-8"),
                (fields[0].Alignment, fields[0].HexFieldByteOrder, fields[0].Encoding.WebName));
            Assert.Equal(("Site", DataSource.Constant, "12", DataFormat.Hexadecimal, DataAlignment.Left, "windows-1252"),
                (fields[1].Name, fields[1].Source, fields[1].ConstantData, fields[1].Format, fields[1].Alignment, fields[1].Encoding.WebName));
            // A field without a type is Unused for source and format yet still reports 8 bits.
            Assert.Equal(("Echo", 8, DataSource.Unused, DataFormat.Unused), (fields[2].Name, fields[2].LengthInBits, fields[2].Source, fields[2].Format));

            SectorAccessSettings paired = cci.Sectors[2].AccessSettings;
            Assert.Equal(new[] { SectorBlockAccess.ValueReadABWriteB, SectorBlockAccess.DataReadABWriteNone, SectorBlockAccess.DataReadABWriteB },
                paired.BlockAccessSettings.Values);
            Assert.Equal(SectorTrailerAccess.KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB, paired.TrailerAccessSettings);

            Assert.True(cci.Mad.IsMultiApplicationsCard);
            Assert.True(cci.Mad.WriteMadTrailer);
            Assert.Equal("MB", cci.Mad.Keys.Single().KeyB);
            MadSector madSector = cci.Mad.MadSectors.Single();
            // The MAD sector's access settings are held in a full Sector, so its key B is read
            // through Sector.AccessSettings.
            Assert.Equal((true, 5, false, "5110", "SB"),
                (madSector.IsCardPublisher, madSector.PreferredSectorNumber, madSector.IsPreferenceFix, madSector.AID, madSector.Sector.AccessSettings.KeyB));

            Assert.Equal((10, 3), (cci.MagnaCartaData.StartSector, cci.MagnaCartaData.SectorCount));
            MM10Mapping mapping = cci.MagnaCartaData.MM10Data.Mappings.Single();
            // A database-sourced mapping leaves ConstantData null. The DESFire test checks the
            // reverse case, where only ConstantData is set.
            Assert.Equal((MM10Field.PersonIdCode, "PersonId", null), (mapping.MM10Field, mapping.DatabaseFieldName, mapping.ConstantData));

            // The plugin element is kept as XML and compared through OuterXml. The expected text
            // therefore uses the .NET serialized form: double quotes and ' />' on empty elements.
            Assert.Equal("<plugin name=\"Printer\"><setting value=\"1\" /></plugin>", cci.PluginData["Printer"].OuterXml);
        }

        [Fact]
        public void LoadsDesfireFromString()
        {
            CCI cci = CCI.LoadFromXmlString(Samples.Desfire);

            DesfireKey resetKey = cci.ResetKeys.Single();
            Assert.Equal((EncryptionType.TripleDes, "R0", 2, ByteOrder.MostSignificantByteFirst),
                (resetKey.Type, resetKey.KeyValue, resetKey.Version, resetKey.ByteOrder));

            PiccConfiguration picc = cci.PiccConfiguration;
            // Four distinct PICC flags are checked, with true and false mixed so that swapped
            // flags would show.
            Assert.Equal((true, false, true, false),
                (picc.ConfigurationChangeable, picc.KeyRequiredForDirectoryAccess, picc.KeyRequiredForCreateDelete, picc.KeyChangeable));
            Assert.Equal((EncryptionType.Aes, "K0", ByteOrder.MostSignificantByteFirst),
                (picc.CardMasterKey.Type, picc.CardMasterKey.KeyValue, picc.CardMasterKey.ByteOrder));
            Assert.Equal((EncryptionType.Aes, "T0", ByteOrder.MostSignificantByteFirst),
                (picc.MagnaCartaTransportKey.Type, picc.MagnaCartaTransportKey.KeyValue, picc.MagnaCartaTransportKey.ByteOrder));

            DesfireApplication application = cci.Applications.Single();
            Assert.Equal(("F12340", EncryptionType.Aes, "App", true), (application.ApplicationID, application.KeyType, application.Description, application.OverwriteIfExists));
            Assert.Equal((true, true, false, true), (application.KeySettingsChangeable, application.KeyRequiredForDirectoryAccess,
                application.KeyRequiredForCreateDelete, application.ApplicationKeyChangeable));
            // The (int?) cast makes the tuple's element type match IsoFileID's nullable type, so
            // the two tuples compare as equal types.
            Assert.Equal((DesfireChangeKeySettings.AllKeysAreFrozenExceptMasterKey, true, (int?)4096, null),
                (application.ChangeKey, application.SupportsISOFileIDs, application.IsoFileID, application.DfName));
            Assert.Equal(4, application.NumberOfKeys);
            // With NumberOfKeys at 4, index 3 is the last key.
            Assert.Equal(("A3", ByteOrder.MostSignificantByteFirst), (application.Keys[3].KeyValue, application.Keys[3].ByteOrder));

            DesfireFile standard = application.Files[1];
            Assert.Equal((CommunicationMode.Mac, FileType.StandardDataFile, "Std", 16), (standard.FileCommMode, standard.Type, standard.Description, standard.SizeInBytes));
            Assert.Equal((DesfireFileAccess.FreeAccess, DesfireFileAccess.AuthenticateWithKey1, DesfireFileAccess.DenyAccess, DesfireFileAccess.AuthenticateWithKey0),
                (standard.ReadAccess, standard.WriteAccess, standard.ReadWriteAccess, standard.ChangeAccessRights));
            DataField database = standard.Data[0];
            // DateFormat and InputFormat are read even when IsDate is false.
            Assert.Equal(("CardNumber", DataSource.Database, 64, DataFormat.Decimal, InputFormat.Decimal, "ddMMyyyy", false),
                (database.Name, database.Source, database.LengthInBits, database.Format, database.InputFormat, database.DateFormat, database.IsDate));
            DataField constant = standard.Data[1];
            // For this constant field the test expects text '4711', 32 bits, Ascii format,
            // Hexadecimal input, IsDate true and date format 'yyMMdd'.
            Assert.Equal(("4711", DataSource.Constant, 32, DataFormat.Ascii, InputFormat.Hexadecimal, "yyMMdd", true, "c"),
                (constant.ConstantData, constant.Source, constant.LengthInBits, constant.Format, constant.InputFormat, constant.DateFormat, constant.IsDate, constant.Comment));
            ReadInstruction read = standard.ReadInstructions.Single();
            Assert.Equal(("CardNumber", 2, 8, DataFormat.Decimal, "r"), (read.Name, read.Offset, read.Length, read.Format, read.Comment));

            DesfireFile value = application.Files[2];
            // A value file reports SizeInBytes as 0 and keeps signed limits, here -5 up to 100.
            Assert.Equal((FileType.ValueFile, 0, -5, 100, true, false),
                (value.Type, value.SizeInBytes, value.LowerLimit, value.UpperLimit, value.IsLimitedCreditEnabled, value.IsGetValueFree));

            DesfireFile cyclic = application.Files[3];
            Assert.Equal((FileType.CyclicRecordFile, 8, 4), (cyclic.Type, cyclic.RecordSize, cyclic.MaximumNumberOfRecords));
            // Record files hold their fields inside Records rather than in Data.
            DataField recordField = cyclic.Records.Single().Data.Single();
            Assert.Equal(("Id", DataSource.Database, 16, DataFormat.Numeric), (recordField.Name, recordField.Source, recordField.LengthInBits, recordField.Format));

            MM10Mapping mapping = application.MM10Data.Mappings.Single();
            Assert.Equal((MM10Field.CardNumber, null, "1"), (mapping.MM10Field, mapping.DatabaseFieldName, mapping.ConstantData));
        }

        [Theory]
        [InlineData(Samples.Mifare)]
        [InlineData(Samples.Desfire)]
        public void SavedXmlLoadsBackWithTheSameValues(string xml)
        {
            // The saved file and the original must serialize to identical bytes. The saved bytes
            // are also decoded as UTF-8 and parsed again, so the writer's output must itself be
            // valid loader input and stay stable after one more save.
            CCI original = CCI.LoadFromXmlString(xml);
            string path = Path.GetTempFileName();
            original.SaveToXml(path);
            CCI fromFile = CCI.LoadFromXmlFile(path);
            File.Delete(path);

            byte[] saved = Save(original);
            Assert.Equal(saved, Save(fromFile));
            Assert.Equal(saved, Save(CCI.LoadFromXmlString(Encoding.UTF8.GetString(saved))));
            Assert.Equal((original.Type, original.SchemaRevision, original.CardSerialNumberOrder), (fromFile.Type, fromFile.SchemaRevision, fromFile.CardSerialNumberOrder));
        }

        [Fact]
        public void SavedXmlKeepsSettingsThatTheSavedValuesDoNotShow()
        {
            // Parses the sample, saves it and parses the saved text again. It then checks values
            // that the byte comparison above cannot show, so the writer must emit SkipCoding,
            // UidConverterId, MadRules, the MAD trailer flag and both data areas of sector 2.
            CCI cci = CCI.LoadFromXmlString(Encoding.UTF8.GetString(Save(CCI.LoadFromXmlString(Samples.Mifare))));

            Assert.True(cci.SkipCoding);
            Assert.Equal(3, cci.UidConverterId);
            Assert.Equal(MadRules.Free_PublicKeys, cci.MadRules);
            Assert.True(cci.Mad.WriteMadTrailer);
            Assert.Equal(new[] { "One", "Two" }, cci.Sectors[2].DataAreas.Select(area => area.DataFields.Single().Name));
        }

        [Fact]
        public void ContainerLoadsBackWithAndWithoutPassword()
        {
            CCI original = CCI.LoadFromXmlString(Samples.Desfire);
            MemoryStream container = new MemoryStream();
            original.SaveToCCIStream(container, "secret");

            // Position is reset before each load because the write, and every read, leaves the
            // stream at its end.
            container.Position = 0;
            Assert.Equal(Save(original), Save(CCI.LoadFromCCIStream(container, "secret")));
            container.Position = 0;
            // Loading with no password is expected to succeed, while a wrong password must throw
            // 'Invalid password'.
            Assert.Equal(Save(original), Save(CCI.LoadFromCCIStream(container)));
            container.Position = 0;
            Assert.Equal("Invalid password", Assert.Throws<Exception>(() => CCI.LoadFromCCIStream(container, "wrong")).Message);
        }

        /// <summary>
        /// A stream whose first three bytes are not 'CCI', or that is too short to hold them, gives
        /// 'Invalid CCI file'. A 'CCI' header followed by the bytes 0, 2, 0 gives 'Unsupported CCI
        /// version'.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { (byte)'X', (byte)'M', (byte)'L', 0, 1, 0 }, "Invalid CCI file")]
        [InlineData(new byte[] { (byte)'C', (byte)'C' }, "Invalid CCI file")]
        [InlineData(new byte[] { (byte)'C', (byte)'C', (byte)'I', 0, 2, 0 }, "Unsupported CCI version")]
        public void ContainerWithoutHeaderOrVersionIsRefused(byte[] bytes, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => CCI.LoadFromCCIStream(new MemoryStream(bytes), "secret")).Message);
        }

        [Fact]
        public void ErrorsReportsEachCase()
        {
            // Four files each break one rule, while file 5, a backup file of size 4 holding one
            // F4D field, adds no message. The number in each type string appears directly in the
            // messages: F8D in a file of size 1 gives a total of 8, and F3D in a record of size 2
            // gives 3 bytes. Records are counted from 0. For a constant type the name attribute
            // carries the constant text, here '12.5'.
            CCI cci = Samples.DesfireWithFiles(
                Samples.File(1, "type='std' desc='S' size='1'", "<data name='A' type='F8D'/>") +
                Samples.File(2, "type='value' desc='V2' lowerLimit='0' upperLimit='9' limitedCreditEnabled='false' getValueFree='false'", "<data name='A' type='F4D'/><data name='B' type='F4D'/>") +
                Samples.File(3, "type='value' desc='VC' lowerLimit='0' upperLimit='9' limitedCreditEnabled='false' getValueFree='false'", "<data name='12.5' type='C4D'/>") +
                Samples.File(4, "type='linear' desc='R' recordSize='2' maxNumberOfRecords='2'", "", "<record><data name='A' type='F2D'/></record><record><data name='B' type='F3D'/></record>") +
                Samples.File(5, "type='backup' desc='OK' size='4'", "<data name='A' type='F4D'/>"));

            // Messages are expected in file order, one per faulty file.
            Assert.Equal(new[]
            {
                "File 'S' is too small to fit all data fields (file size is 1, total data fields size is 8)",
                "File 'V2' has too many data fields (value files can only contain one data field)",
                "File 'VC' has constant data ('12.5') that is not numeric",
                "File 'R' contains a record that is too long (record size is 2, but record 1 is 3 bytes long)",
            }, cci.Errors());
        }

        [Fact]
        public void HasWriteAndReadInstructionsFollowTheirSources()
        {
            CCI desfire = CCI.LoadFromXmlString(Samples.Desfire);
            Assert.True(desfire.HasWriteInstructions());
            Assert.True(desfire.HasReadInstructions());

            CCI mifare = CCI.LoadFromXmlString(Samples.Mifare);
            Assert.True(mifare.HasWriteInstructions());
            Assert.False(mifare.HasReadInstructions());

            // Clearing the sectors and then the MAD sectors keeps the result true while
            // MagnaCartaData is still set. The result turns false only once MagnaCartaData is
            // null, so MagnaCartaData alone is enough to make it true.
            mifare.Sectors.Clear();
            Assert.True(mifare.HasWriteInstructions());
            mifare.Mad.MadSectors.Clear();
            Assert.True(mifare.HasWriteInstructions());
            mifare.MagnaCartaData = null;
            Assert.False(mifare.HasWriteInstructions());

            // A DESFire file with no data fields and no read instructions gives false on both
            // queries.
            CCI emptyFiles = Samples.DesfireWithFiles(Samples.File(1, "type='std' size='4'"));
            Assert.False(emptyFiles.HasWriteInstructions());
            Assert.False(emptyFiles.HasReadInstructions());
        }

        /// <summary>
        /// A non-numeric fixSector number gives the same message as a missing one, and the
        /// unparsable transponder type 'Card' is reported as a missing type. MifarePlus types
        /// require masterKey and then configurationKey. Desfire requires applications, then
        /// piccConfig, then a deskey inside piccConfig.
        /// </summary>
        [Theory]
        [InlineData("<card/>", "CCI missing 'commission'")]
        [InlineData("<commission/>", "CCI missing 'transponder'")]
        [InlineData("<commission><transponder type='Card' schemaRevision='1'/></commission>", "CCI missing 'type' for 'transponder'")]
        [InlineData("<commission><transponder type='MifareClassic1k'/></commission>", "CCI missing 'schemaRevision' for 'transponder'")]
        [InlineData("<commission><transponder type='MifareClassic1k' schemaRevision='1'/></commission>", "CCI missing 'sectors'")]
        [InlineData("<commission><transponder type='MifareClassic1k' schemaRevision='1'><sectors><fixSector number='x'/></sectors></transponder></commission>", "CCI missing 'number' for 'fixSector'")]
        [InlineData("<commission><transponder type='MifareClassic1k' schemaRevision='1'><sectors><fixSector number='1'/></sectors></transponder></commission>", "CCI missing 'sector' for 'fixedSector'")]
        [InlineData("<commission><transponder type='MifarePlus2k' schemaRevision='1'><sectors/></transponder></commission>", "CCI missing 'masterKey' for 'transponder'")]
        [InlineData("<commission><transponder type='MifarePlus2k' schemaRevision='1' masterKey='M'><sectors/></transponder></commission>", "CCI missing 'configurationKey' for 'transponder'")]
        [InlineData("<commission><transponder type='Desfire' schemaRevision='1'/></commission>", "CCI missing 'applications'")]
        [InlineData("<commission><transponder type='Desfire' schemaRevision='1'><applications/></transponder></commission>", "CCI missing 'piccConfig'")]
        [InlineData("<commission><transponder type='Desfire' schemaRevision='1'><applications/><piccConfig configurationChangeable='true' piccMKeyNotNeededForDirAccess='true' piccMKeyNotNeededForCreateDelete='true' piccMKeyChangeable='true'/></transponder></commission>", "CCI missing 'deskey' node for 'piccConfig'")]
        [InlineData("<commission><transponder type='Desfire' schemaRevision='1'><reset><deskey type='AES'/></reset></transponder></commission>", "CCI missing or invalid 'key' for 'key'")]
        public void MissingRequiredPartsAreNamed(string xml, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => CCI.LoadFromXmlString(xml)).Message);
        }

        /// <summary>
        /// Each file type requires its own attributes. An unparsable number such as size='big' is
        /// reported as missing. In the value-file rows, lowerLimit is checked before getValueFree.
        /// </summary>
        [Theory]
        [InlineData("type='std'", "CCI missing 'size' for 'fileConfig' (standard/backup file)")]
        [InlineData("type='backup' size='big'", "CCI missing 'size' for 'fileConfig' (standard/backup file)")]
        [InlineData("type='value' size='4' upperLimit='1' limitedCreditEnabled='true' getValueFree='true'", "CCI missing 'lowerLimit' for 'fileConfig' (value file)")]
        [InlineData("type='value' lowerLimit='0' upperLimit='1' limitedCreditEnabled='true'", "CCI missing 'getValueFree' for 'fileConfig' (value file)")]
        [InlineData("type='linear' size='4' maxNumberOfRecords='1'", "CCI missing 'recordSize' for 'fileConfig' (linear/cyclic record file")]
        [InlineData("type='cyclic' recordSize='4'", "CCI missing 'maxNumberOfRecords' for 'fileConfig' (linear/cyclic record file")]
        [InlineData("type='unknown' size='4'", "CCI missing 'type' for 'fileConfig'")]
        public void FileTypesRequireTheirOwnAttributes(string config, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => Samples.DesfireWithFiles(Samples.File(1, config))).Message);
        }

        /// <summary>
        /// A mapping needs exactly one of db_name and constant_data, plus an mm10_name that parses
        /// as an MM10Field.
        /// </summary>
        [Theory]
        [InlineData("<mapping mm10_name='Name'/>", "CCI missing 'db_name' or 'constant_data' for 'mapping'")]
        [InlineData("<mapping mm10_name='Name' db_name='N' constant_data='C'/>", "CCI can not contain both 'db_name' and 'constant_data' for 'mapping'")]
        [InlineData("<mapping mm10_name='Nobody' db_name='N'/>", "CCI missing or invalid 'mm10_name' for 'mapping'")]
        public void MM10MappingNeedsExactlyOneSource(string xml, string message)
        {
            Assert.Equal(message, Assert.Throws<Exception>(() => MM10Mapping.LoadFromXmlNode(Samples.Element(xml))).Message);
        }

        /// <summary>
        /// With the second argument true, alignment follows msb_first: true gives Right and false
        /// gives Left. An explicit alignment attribute overrides this.
        /// </summary>
        [Theory]
        [InlineData("<data type='F2H' msb_first='true'/>", DataAlignment.Right)]
        [InlineData("<data type='F2H' msb_first='false'/>", DataAlignment.Left)]
        [InlineData("<data type='F2H' msb_first='true' alignment='left'/>", DataAlignment.Left)]
        public void TypeStringLayoutAlignsByByteOrderUnlessGiven(string xml, DataAlignment alignment)
        {
            Assert.Equal(alignment, DataField.LoadFromXmlNode(Samples.Element(xml), true).Alignment);
        }

        [Fact]
        public void DataFieldLayoutsFallBackAndRefuseCombi()
        {
            // An unknown encoding name falls back to windows-1252 instead of throwing.
            DataField unknownEncoding = DataField.LoadFromXmlNode(Samples.Element("<data length='8'><varData inputFormat='D' encoding='no-such'/></data>"));
            Assert.Equal("windows-1252", unknownEncoding.Encoding.WebName);

            // In the type-attribute form, a missing type gives length 0 and a null Encoding, and
            // the length attribute is not used.
            DataField noType = DataField.LoadFromXmlNode(Samples.Element("<data name='A' length='8'/>"), true);
            Assert.Equal(("A", 0, DataSource.Unused, null), (noType.Name, noType.LengthInBits, noType.Source, noType.Encoding));

            Assert.Equal("CCI missing or invalid 'inputFormat' for 'varData'",
                Assert.Throws<Exception>(() => DataField.LoadFromXmlNode(Samples.Element("<data length='8'><varData/></data>"))).Message);
            Assert.Equal("CCI missing 'length' for 'data'",
                Assert.Throws<Exception>(() => DataField.LoadFromXmlNode(Samples.Element("<data/>"))).Message);
            // Combi children throw NotSupportedException here, although the magstripe loader
            // accepts them.
            Assert.Equal("CCI 'combi' nodes in 'data' not yet supported",
                Assert.Throws<NotSupportedException>(() => DataField.LoadFromXmlNode(Samples.Element("<data length='8'><combi/></data>"))).Message);
        }

        /// <summary>
        /// Serializes into memory and returns the raw bytes, so any encoding preamble that
        /// SaveToXml writes is part of each comparison.
        /// </summary>
        private static byte[] Save(CCI cci)
        {
            MemoryStream stream = new MemoryStream();
            cci.SaveToXml(stream);
            return stream.ToArray();
        }
    }
}
