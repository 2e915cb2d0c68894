/*
 * Holds the two keys of a sector and its access rules: one rule for each data block 0 to 2, one
 * for the trailer block 3, and a plain-communication flag per block. GetReadKeyName and
 * GetWriteKeyName turn those rules into the key a block needs, and GetKey turns that key name into
 * the stored key string. The loader accepts either ready rule names or read/write key pairs, which
 * it converts through the two private mapping methods. The saver always writes rule names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CCIParser
{
	public class SectorAccessSettings
	{
		public string KeyA { get; set; }
		public string KeyB { get; set; }
		/// <summary>
		/// Keyed by block number 0 to 3; the loader fills every entry and defaults each to true.
		/// </summary>
		public Dictionary<int, bool> PlainCommunications { get; set; }
		/// <summary>
		/// Keyed by block number 0 to 2; the trailer's rule lives in TrailerAccessSettings instead.
		/// </summary>
		public Dictionary<int, SectorBlockAccess> BlockAccessSettings { get; set; }
		public SectorTrailerAccess TrailerAccessSettings { get; set; }

		public SectorAccessSettings()
		{
			PlainCommunications = new Dictionary<int, bool>();
			BlockAccessSettings = new Dictionary<int, SectorBlockAccess>();
		}

		/// <summary>
		/// KeyAB means either key will do, so it is resolved to preferredKeyName (KeyA unless KeyB
		/// is asked for); None or any other name throws.
		/// </summary>
		public string GetKey(SectorKeyName name, SectorKeyName preferredKeyName = SectorKeyName.KeyA)
		{
			if (name == SectorKeyName.KeyAB)
			{
				if (preferredKeyName == SectorKeyName.KeyB)
				{
					name = SectorKeyName.KeyB;
				}
				else
				{
					name = SectorKeyName.KeyA;
				}
			}

			if (name == SectorKeyName.KeyA)
			{
				return KeyA;
			}
			else if (name == SectorKeyName.KeyB)
			{
				return KeyB;
			}
			else
			{
				throw new Exception(String.Format("Unknown sector key name: {0}", name));
			}
		}

		public SectorKeyName GetReadKeyName(int block)
		{
			// Block 3 is the sector trailer: three trailer rules need key A, and all the others
			// accept either key.
			if (block == 3)
			{
				if (TrailerAccessSettings == SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA ||
				    TrailerAccessSettings == SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteNone_KeyBReadAWriteA ||
				    TrailerAccessSettings == SectorTrailerAccess.KeyAReadNoneWriteNone_AccessReadAWriteNone_KeyBReadAWriteNone)
				{
					return SectorKeyName.KeyA;
				}

				return SectorKeyName.KeyAB;
			}

			// The block must be in BlockAccessSettings; a loaded instance has entries 0 to 2, but
			// on a new, empty instance this lookup throws.
			SectorBlockAccess blockAccess = BlockAccessSettings[block];

			if (blockAccess == SectorBlockAccess.DataValueReadABWriteAB)
			{
				return SectorKeyName.KeyAB;
			}
			else if (blockAccess == SectorBlockAccess.DataReadABWriteB || blockAccess == SectorBlockAccess.ValueReadABWriteB || blockAccess == SectorBlockAccess.DataReadABWriteNone || blockAccess == SectorBlockAccess.ValueReadABWriteNone)
			{
				return SectorKeyName.KeyAB;
			}
			else if (blockAccess == SectorBlockAccess.DataReadBWriteB || blockAccess == SectorBlockAccess.DataReadBWriteNone)
			{
				return SectorKeyName.KeyB;
			}
			else if (blockAccess == SectorBlockAccess.DataReadNoneWriteNone)
			{
				// No key can read such a block; a rule not listed above falls back to either key.
				return SectorKeyName.None;
			}

			return SectorKeyName.KeyAB;
		}

		public SectorKeyName GetWriteKeyName(int block)
		{
			if (block == 3) // Sector Trailer has its own settings at #3 index
			{
				// Only one trailer rule allows writes with key A and two allow writes with key B;
				// every other trailer rule gives None.
				if (TrailerAccessSettings == SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA)
				{
					return SectorKeyName.KeyA;
				}
				else if (TrailerAccessSettings == SectorTrailerAccess.KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB || // KeyA is never, KeyB is B
				         TrailerAccessSettings == SectorTrailerAccess.KeyAReadNoneWriteNone_AccessReadABWriteB_KeyBReadNoneWriteNone)
				{ 
					return SectorKeyName.KeyB;
				}
				
				// Trailer block write settings are non-existent, you cannot change trailer block. 
				return SectorKeyName.None;
			}

			SectorBlockAccess blockAccess = BlockAccessSettings[block];

            // Read-only rules return None, and any rule not listed, such as DataReadNoneWriteNone
            // or ValueReadABWriteNone, also ends in None.
            if (blockAccess == SectorBlockAccess.DataReadABWriteNone || blockAccess == SectorBlockAccess.DataReadBWriteNone)
            {
                return SectorKeyName.None;
            }
            else if (blockAccess == SectorBlockAccess.DataValueReadABWriteAB)
			{
				return SectorKeyName.KeyAB;
			}
			else if (blockAccess == SectorBlockAccess.DataReadABWriteB || blockAccess == SectorBlockAccess.DataReadBWriteB || blockAccess == SectorBlockAccess.ValueReadABWriteB)
			{
				return SectorKeyName.KeyB;
			}
			
			return SectorKeyName.None;
		}

		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement("currentKey");
			xml.WriteAttributeString("keyA", KeyA);
			xml.WriteAttributeString("keyB", KeyB);

			// Every stored rule is written by name as blockAccessN, so a saved instance reloads
			// through the first branch of LoadFomXmlNode rather than through key pairs.
			foreach (int blockIndex in BlockAccessSettings.Keys)
			{
				xml.WriteAttributeString("blockAccess" + blockIndex, RepresentationAttribute.GetRepresentations(BlockAccessSettings[blockIndex]).FirstOrDefault());
			}

			xml.WriteAttributeString("trailerAccess", RepresentationAttribute.GetRepresentations(TrailerAccessSettings).FirstOrDefault());
			foreach (int blockIndex in PlainCommunications.Keys)
			{
				xml.WriteAttributeString("plainCommunication" + blockIndex, PlainCommunications[blockIndex].ToString());
			}

			xml.WriteEndElement();
		}

		public static SectorAccessSettings LoadFomXmlNode(XmlNode xmlNode, BlockType[] blockTypes = null)
		{
			var access = new SectorAccessSettings();
			access.KeyA = xmlNode.GetStringAttribute("keyA", null);
			access.KeyB = xmlNode.GetStringAttribute("keyB", null);

			// For each data block, an explicit blockAccessN takes precedence, then a
			// readKeyN/writeKeyN pair; with neither, the rule defaults to DataReadABWriteB, and
			// one key of a pair on its own is ignored.
			for (int blockIndex = 0; blockIndex < 3; blockIndex++)
			{
				if (xmlNode.HasAttribute("blockAccess" + blockIndex))
				{
					access.BlockAccessSettings[blockIndex] = xmlNode.GetEnumAttribute("blockAccess" + blockIndex, SectorBlockAccess.DataValueReadABWriteAB);
				}
				else if (xmlNode.HasAttribute("readKey" + blockIndex) && xmlNode.HasAttribute("writeKey" + blockIndex))
				{
					SectorKeyName readKeyName = xmlNode.GetEnumAttribute("readKey" + blockIndex, SectorKeyName.KeyA);
					SectorKeyName writeKeyName = xmlNode.GetEnumAttribute("writeKey" + blockIndex, SectorKeyName.KeyA);
					// Without block types every block is taken as a data block, which only matters
					// for the read-either/write-B and read-either/write-none rules.
					bool isDataBlock = blockTypes == null || blockTypes[blockIndex] == BlockType.Data;
					access.BlockAccessSettings[blockIndex] = GetSectorBlockAccess(readKeyName, writeKeyName, isDataBlock);
				}
				else
				{
					access.BlockAccessSettings[blockIndex] = SectorBlockAccess.DataReadABWriteB;
				}
			}

			// The trailer follows the same precedence, with readKey3/writeKey3 as the pair and
			// KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB as the default.
			if (xmlNode.HasAttribute("trailerAccess"))
			{
				access.TrailerAccessSettings = xmlNode.GetEnumAttribute("trailerAccess", SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteNone_KeyBReadAWriteA);
			}
			else if (xmlNode.HasAttribute("readKey3") && xmlNode.HasAttribute("writeKey3"))
			{
				SectorKeyName readKeyName = xmlNode.GetEnumAttribute("readKey3", SectorKeyName.KeyA);
				SectorKeyName writeKeyName = xmlNode.GetEnumAttribute("writeKey3", SectorKeyName.KeyA);
				access.TrailerAccessSettings = GetSectorTrailerAccess(readKeyName, writeKeyName);
			}
			else
			{
				access.TrailerAccessSettings = SectorTrailerAccess.KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB;
			}

			for (int blockIndex = 0; blockIndex < 4; blockIndex++)
			{
				access.PlainCommunications[blockIndex] = xmlNode.GetBoolAttribute("plainCommunication" + blockIndex, true);
			}

			return access;
		}

		private static SectorBlockAccess GetSectorBlockAccess(SectorKeyName readKey, SectorKeyName writeKey, bool isDataBlock)
		{
			// Example: read KeyAB with write KeyB gives DataReadABWriteB for a data block and
			// ValueReadABWriteB for a value block, while read KeyB with write KeyAB matches no
			// branch and throws.
			if (readKey == SectorKeyName.KeyAB)
			{
				if (writeKey == SectorKeyName.KeyAB)
				{
					return SectorBlockAccess.DataValueReadABWriteAB;
				}
				else if (writeKey == SectorKeyName.KeyB)
				{
					return isDataBlock ? SectorBlockAccess.DataReadABWriteB : SectorBlockAccess.ValueReadABWriteB;
				}
				else if (writeKey == SectorKeyName.None)
				{
					return isDataBlock ? SectorBlockAccess.DataReadABWriteNone : SectorBlockAccess.ValueReadABWriteNone;
				}
			}
			else if (readKey == SectorKeyName.KeyB)
			{
				if (writeKey == SectorKeyName.KeyB)
				{
					return SectorBlockAccess.DataReadBWriteB;
				}
				else if (writeKey == SectorKeyName.None)
				{
					return SectorBlockAccess.DataReadBWriteNone;
				}
			}
			else if (readKey == SectorKeyName.None && writeKey == SectorKeyName.None)
			{
				return SectorBlockAccess.DataReadNoneWriteNone;
			}

			throw new Exception("Invalid block read/write key combination");
		}

		private static SectorTrailerAccess GetSectorTrailerAccess(SectorKeyName accessReadKey, SectorKeyName accessWriteKey)
		{
			// Only four pairs are accepted: A/A, A/None, AB/None and AB/B; a pair such as KeyB/KeyB
			// throws.
			if (accessReadKey == SectorKeyName.KeyA)
			{
				if (accessWriteKey == SectorKeyName.KeyA)
				{
					return SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA;
				}
				else if (accessWriteKey == SectorKeyName.None)
				{
					return SectorTrailerAccess.KeyAReadNoneWriteA_AccessReadAWriteNone_KeyBReadAWriteA;
				}
			}
			else if (accessReadKey == SectorKeyName.KeyAB)
			{
				if (accessWriteKey == SectorKeyName.None)
				{
					return SectorTrailerAccess.KeyAReadNoneWriteB_AccessReadABWriteNone_KeyBReadNoneWriteB;
				}
				else if (accessWriteKey == SectorKeyName.KeyB)
				{
					return SectorTrailerAccess.KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB;
				}
			}

			throw new Exception("Invalid trailer read/write key combination");
		}
	}
}
