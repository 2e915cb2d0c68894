/*
 * Tests how SectorAccessSettings turns sector access rules into read and write key names per
 * block, and how key names resolve to stored key values. Settings come either from a full Mifare
 * load, taking sector 2, or from LoadFomXmlNode on one currentKey element, optionally with block
 * types. In the data, blocks 0 to 2 are data blocks and block 3 is the trailer.
 */
using System;
using Xunit;

namespace CCIParser.Tests
{
    public class SectorAccessSettingsTests
    {
        [Fact]
        public void ResolvesBlockKeysToStoredKeys()
        {
            // The sample's sector 2 sets no keyA or keyB, so both are assigned here to give GetKey
            // values to return.
            SectorAccessSettings access = CCI.LoadFromXmlString(Samples.Mifare).Sectors[2].AccessSettings;
            access.KeyA = "A";
            access.KeyB = "B";

            Assert.Equal(SectorKeyName.KeyAB, access.GetReadKeyName(0));
            Assert.Equal(SectorKeyName.KeyB, access.GetWriteKeyName(0));
            // KeyAB resolves to KeyA's value by default. The next assertion shows that passing
            // KeyB as the second argument picks KeyB instead.
            Assert.Equal("A", access.GetKey(access.GetReadKeyName(0)));
            Assert.Equal("B", access.GetKey(access.GetReadKeyName(0), SectorKeyName.KeyB));
            Assert.Equal("B", access.GetKey(access.GetWriteKeyName(0)));
            // The second argument only steers KeyAB, so an explicit KeyA still returns "A".
            Assert.Equal("A", access.GetKey(SectorKeyName.KeyA, SectorKeyName.KeyB));
            Assert.Equal(SectorKeyName.None, access.GetWriteKeyName(1));
            // Block 1 has writeKey1='None'. None has no stored key, so GetKey throws a plain
            // Exception with this exact message.
            Assert.Equal("Unknown sector key name: None", Assert.Throws<Exception>(() => access.GetKey(access.GetWriteKeyName(1))).Message);
        }

        /// <summary>
        /// Each row names one attribute, the block it governs and the expected key names. For the
        /// trailer, only the Access part counts. For example, AccessReadABWriteB gives KeyAB read
        /// and KeyB write, whatever the KeyA and KeyB parts say.
        /// </summary>
        [Theory]
        [InlineData("blockAccess0='DataValueReadABWriteAB'", 0, SectorKeyName.KeyAB, SectorKeyName.KeyAB)]
        [InlineData("blockAccess1='DataReadABWriteB'", 1, SectorKeyName.KeyAB, SectorKeyName.KeyB)]
        [InlineData("blockAccess2='DataReadABWriteNone'", 2, SectorKeyName.KeyAB, SectorKeyName.None)]
        [InlineData("blockAccess0='ValueReadABWriteNone'", 0, SectorKeyName.KeyAB, SectorKeyName.None)]
        [InlineData("blockAccess0='DataReadBWriteB'", 0, SectorKeyName.KeyB, SectorKeyName.KeyB)]
        [InlineData("blockAccess0='DataReadBWriteNone'", 0, SectorKeyName.KeyB, SectorKeyName.None)]
        [InlineData("blockAccess0='DataReadNoneWriteNone'", 0, SectorKeyName.None, SectorKeyName.None)]
        [InlineData("trailerAccess='KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA'", 3, SectorKeyName.KeyA, SectorKeyName.KeyA)]
        [InlineData("trailerAccess='KeyAReadNoneWriteA_AccessReadAWriteNone_KeyBReadAWriteA'", 3, SectorKeyName.KeyA, SectorKeyName.None)]
        [InlineData("trailerAccess='KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB'", 3, SectorKeyName.KeyAB, SectorKeyName.KeyB)]
        [InlineData("trailerAccess='KeyAReadNoneWriteB_AccessReadABWriteNone_KeyBReadNoneWriteB'", 3, SectorKeyName.KeyAB, SectorKeyName.None)]
        public void AccessRulesGiveKeyNames(string attribute, int block, SectorKeyName read, SectorKeyName write)
        {
            // No block types are passed, so only the single rule attribute shapes the result.
            SectorAccessSettings access = SectorAccessSettings.LoadFomXmlNode(Samples.Element("<currentKey " + attribute + "/>"));

            Assert.Equal((read, write), (access.GetReadKeyName(block), access.GetWriteKeyName(block)));
        }

        /// <summary>
        /// This is the reverse mapping. The key pair and block type choose the rule. KeyAB/None on
        /// a Value block gives ValueReadABWriteNone, while KeyB/KeyB on a Value block still gives
        /// DataReadBWriteB.
        /// </summary>
        [Theory]
        [InlineData("KeyAB", "KeyAB", BlockType.Value, SectorBlockAccess.DataValueReadABWriteAB)]
        [InlineData("KeyAB", "KeyB", BlockType.Data, SectorBlockAccess.DataReadABWriteB)]
        [InlineData("KeyAB", "None", BlockType.Value, SectorBlockAccess.ValueReadABWriteNone)]
        [InlineData("KeyB", "KeyB", BlockType.Value, SectorBlockAccess.DataReadBWriteB)]
        [InlineData("KeyB", "None", BlockType.Data, SectorBlockAccess.DataReadBWriteNone)]
        [InlineData("None", "None", BlockType.Data, SectorBlockAccess.DataReadNoneWriteNone)]
        public void KeyPairsGiveBlockRules(string read, string write, BlockType blockType, SectorBlockAccess expected)
        {
            string xml = "<currentKey readKey1='" + read + "' writeKey1='" + write + "'/>";
            // Blocks 0 and 2 are fixed as Data and only block 1's type varies. This matches the
            // readKey1/writeKey1 attributes.
            SectorAccessSettings access = SectorAccessSettings.LoadFomXmlNode(Samples.Element(xml), new[] { BlockType.Data, blockType, BlockType.Data });

            Assert.Equal(expected, access.BlockAccessSettings[1]);
        }

        [Theory]
        [InlineData("KeyA", "KeyA", SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA)]
        [InlineData("KeyA", "None", SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteNone_KeyBReadAWriteA)]
        [InlineData("KeyAB", "None", SectorTrailerAccess.KeyAReadNoneWriteB_AccessReadABWriteNone_KeyBReadNoneWriteB)]
        public void KeyPairsGiveTrailerRules(string read, string write, SectorTrailerAccess expected)
        {
            // The trailer pair sits on index 3. In these rows, KeyAB/None maps to the variant
            // whose KeyA and KeyB parts say WriteB.
            string xml = "<currentKey readKey3='" + read + "' writeKey3='" + write + "'/>";

            Assert.Equal(expected, SectorAccessSettings.LoadFomXmlNode(Samples.Element(xml)).TrailerAccessSettings);
        }

        /// <summary>
        /// These pairs have no matching rule. The rows cover KeyB read with KeyAB write and
        /// KeyA/KeyA on data blocks, plus KeyB/KeyB and KeyA/KeyB on the trailer. Each throws a
        /// plain Exception whose message tells block from trailer.
        /// </summary>
        [Theory]
        [InlineData("readKey0='KeyB' writeKey0='KeyAB'", "Invalid block read/write key combination")]
        [InlineData("readKey2='KeyA' writeKey2='KeyA'", "Invalid block read/write key combination")]
        [InlineData("readKey3='KeyB' writeKey3='KeyB'", "Invalid trailer read/write key combination")]
        [InlineData("readKey3='KeyA' writeKey3='KeyB'", "Invalid trailer read/write key combination")]
        public void InvalidKeyPairsThrow(string attributes, string message)
        {
            // The exception comes from LoadFomXmlNode itself, so an invalid pair is rejected at
            // load time rather than on a later lookup.
            Assert.Equal(message, Assert.Throws<Exception>(() => SectorAccessSettings.LoadFomXmlNode(Samples.Element("<currentKey " + attributes + "/>"))).Message);
        }
    }
}
