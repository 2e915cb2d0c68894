/*
 * Holds the CCI XML inputs shared by the tests: two complete commission documents as constants,
 * plus builders that splice fragments into a fixed DESFire document or parse a fragment on its
 * own. Whole-card tests pass these strings to CCI.LoadFromXmlString. Single-node tests use Element
 * to get an XmlElement, which they pass straight to a loader.
 */
using System.Xml;

namespace CCIParser.Tests
{
    /// <summary>Small CCI inputs shared by the tests.</summary>
    internal static class Samples
    {
        /// <summary>
        /// Attributes use single quotes so this verbatim string needs no doubled quotes. It has two
        /// fixed sectors. Sector 1 states named blockAccess0 and trailerAccess rules. Sector 2
        /// instead gives per-block readKey/writeKey pairs and types block 0 as Value. The document
        /// also has a MAD, a magnaCarta mapping and a plugin element, so loading it touches those
        /// parsers too.
        /// </summary>
        public const string Mifare = @"<?xml version='1.0' encoding='utf-8'?>
<commission skipCoding='true' uidConverterID='3'>
  <transponder type='MifarePlus4k' schemaRevision='2' CSN_lsb_first='true' MADrules='Free_PublicKeys' SiteCode='7' masterKey='M1' configurationKey='C1'>
    <sectors>
      <fixSector number='1'>
        <sector comment='named'>
          <currentKeys><currentKey keyA='A1' keyB='B1' blockAccess0='DataReadBWriteB' trailerAccess='KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA' plainCommunication2='false'/></currentKeys>
          <dataArea>
            <data name='Number' length='32' comment='n'><varData inputFormat='D' input_format='HEX' alignment='Right' msb_first='true' encoding='utf-8'/></data>
            <data name='Site' length='16'><fixData inputFormat='HEX'>12</fixData></data>
            <data name='Echo' length='8'/>
          </dataArea>
        </sector>
      </fixSector>
      <fixSector number='2'>
        <sector>
          <blockTypes><block number='0' type='Value'/></blockTypes>
          <currentKeys><currentKey readKey0='KeyAB' writeKey0='KeyB' readKey1='KeyAB' writeKey1='None' readKey2='KeyB' readKey3='KeyAB' writeKey3='KeyB'/></currentKeys>
          <dataArea><data name='One' length='8'/></dataArea>
          <dataArea><data name='Two' length='8'/></dataArea>
        </sector>
      </fixSector>
    </sectors>
    <mad isMultiAppCard='true' writeMADTrailer='true'>
      <currentKeys><currentKey keyA='MA' keyB='MB'/></currentKeys>
      <madSectors>
        <madSector isCardPublisher='true' preferredSectorNumber='5' isPreferenceFix='false' AID='5110'>
          <sector><currentKeys><currentKey keyB='SB'/></currentKeys><dataArea><data name='Mad' length='8'><varData inputFormat='N'/></data></dataArea></sector>
        </madSector>
      </madSectors>
    </mad>
    <magnaCarta startSector='10' sectorCount='3'><MM10><mapping mm10_name='Perscode' db_name='PersonId'/></MM10></magnaCarta>
  </transponder>
  <plugin name='Printer'><setting value='1'/></plugin>
</commission>";

        /// <summary>
        /// Covers a reset key, a PICC configuration and one application with three files: a std
        /// file with data and read instructions, a value file with negative and positive limits,
        /// and a cyclic record file.
        /// </summary>
        public const string Desfire = @"<commission>
  <transponder type='Desfire' schemaRevision='1' KeyDef='MSB'>
    <reset><deskey type='3DES' key='R0' version='2'/></reset>
    <piccConfig configurationChangeable='true' piccMKeyNotNeededForDirAccess='true' piccMKeyNotNeededForCreateDelete='false' piccMKeyChangeable='false' magnaCartaTransportKey='T0'>
      <deskey type='AES' key='K0' byteOrder='LSB'/>
    </piccConfig>
    <applications>
      <application AID='F12340' type='AES' desc='App'>
        <appConfig keySettingsChangeable='true' appMKeyNotNeededForDirAccess='false' appMKeyNotNeededForCreateDelete='true' appMKeyChangeable='true' changeKey='allFrozenExceptMasterKey' ISO='true' isoFileID='4096' MaxNumberOfKeys='2'/>
        <appKeys><deskey number='0' type='AES' key='A0'/><deskey number='3' type='AES' key='A3'/></appKeys>
        <files>
          <file number='1'>
            <fileConfig commMode='Mac' type='std' readAccess='free' writeAccess='AuthenticateWithKey1' readWriteAccess='denied' changeAccessRight='AuthenticateWithKey0' desc='Std' size='16'/>
            <dataArea>
              <data name='CardNumber' type='F8D' msb_first='true'/>
              <data name='4711' type='C4ASCII' encoding='utf-8' alignment='Left' input_format='HEX' date='true' date_format='yyMMdd' comment='c'/>
            </dataArea>
            <readInstructions><read name='CardNumber' offset='2' length='8' format='DEC' comment='r'/></readInstructions>
          </file>
          <file number='2'>
            <fileConfig commMode='Plain' type='value' readAccess='free' writeAccess='free' readWriteAccess='free' changeAccessRight='free' size='9' lowerLimit='-5' upperLimit='100' limitedCreditEnabled='true' getValueFree='false'/>
          </file>
          <file number='3'>
            <fileConfig commMode='Enciphered' type='cyclic' readAccess='free' writeAccess='free' readWriteAccess='free' changeAccessRight='free' recordSize='8' maxNumberOfRecords='4'>
              <records><record><data name='Id' type='V2N'/></record></records>
            </fileConfig>
          </file>
        </files>
        <MM10><mapping mm10_name='cardnumber' constant_data='1'/></MM10>
      </application>
    </applications>
  </transponder>
</commission>";

        /// <summary>A DESFire CCI with one application holding the given files.</summary>
        public static CCI DesfireWithFiles(string files)
        {
            // The files argument is concatenated raw between the files tags, so it must be a
            // well-formed fragment. An empty string yields an application with an empty files
            // element. The piccConfig element comes after applications here, unlike in Desfire.
            return CCI.LoadFromXmlString(@"<commission><transponder type='Desfire' schemaRevision='1'><applications>
<application AID='1' type='AES'><appConfig keySettingsChangeable='true' appMKeyNotNeededForDirAccess='true' appMKeyNotNeededForCreateDelete='true' appMKeyChangeable='true' changeKey='authenticateWithMasterKey' ISO='false'/>
<files>" + files + @"</files></application></applications>
<piccConfig configurationChangeable='true' piccMKeyNotNeededForDirAccess='true' piccMKeyNotNeededForCreateDelete='true' piccMKeyChangeable='true'><deskey type='AES' key='K'/></piccConfig>
</transponder></commission>");
        }

        /// <summary>A file element with free access, the given fileConfig attributes, records and data.</summary>
        public static string File(int number, string config, string data = "", string records = "")
        {
            // Config is inserted after the fixed commMode and access attributes in the same tag,
            // so it must not repeat them, or the XML becomes malformed through duplicate
            // attributes. Records and dataArea are always written, even when empty. For example,
            // File(1, "type='std' size='8'") gives a file numbered 1 whose fileConfig ends with
            // type='std' size='8' and holds empty records, followed by an empty dataArea.
            return "<file number='" + number + "'><fileConfig commMode='Plain' readAccess='free' writeAccess='free' readWriteAccess='free' changeAccessRight='free' "
                + config + "><records>" + records + "</records></fileConfig><dataArea>" + data + "</dataArea></file>";
        }

        /// <summary>
        /// Parses a standalone fragment, such as a single currentKey element, and returns its root
        /// element. This lets node-level loaders run without a surrounding commission document.
        /// Malformed input makes LoadXml throw an XmlException.
        /// </summary>
        public static XmlElement Element(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }
    }
}
