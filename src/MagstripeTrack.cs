/*
 * Reads one fixSector element into track settings and data fields. The sector, trackdef and
 * dataArea children and the number attribute are required and throw when missing. Each attribute
 * on a track element under trackdef is applied only when present, so several track elements merge
 * and later values overwrite earlier ones. Data elements under dataArea become MagstripeDataField
 * entries in document order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CCIParser
{
    public class MagstripeTrack
    {
        public int TrackNumber { get; set; }

        public int Length { get; set; }

        public int BitsPerInch { get; set; }

        public int BitsPerCharacter { get; set; }

        public bool FillOut { get; set; }

        public char FillCharacter { get; set; }

        public bool AlphaNumeric { get; set; }

        public List<MagstripeDataField> Data { get; set; }

        public MagstripeTrack()
        {
            Data = new List<MagstripeDataField>();
        }

        public static MagstripeTrack LoadFromXmlNode(XmlNode xmlNode)
        {
            var track = new MagstripeTrack();

            var sectorNode = xmlNode.GetFirstChildNodeByTagName("sector", "CCI missing 'sector' for 'fixSector'");
            var trackDefNode = sectorNode.GetFirstChildNodeByTagName("trackdef", "CCI missing 'trackdef' for 'sector'");
            var dataAreaNode = sectorNode.GetFirstChildNodeByTagName("dataArea", "CCI missing 'dataArea' for 'sector'");

            // A non-numeric number is treated like a missing one and throws, because
            // GetIntAttribute does not tell the two apart when a message is given.
            track.TrackNumber = xmlNode.GetIntAttribute("number", 0, "CCI missing 'number' for 'fixSector'");
            foreach (var childNode in trackDefNode.GetChildNodesByTagName("track"))
            {
                // Settings that no track element sets keep zero, false or the null character.
                if (childNode.HasAttribute("length"))
                {
                    track.Length = childNode.GetIntAttribute("length", 0, "CCI has invalid 'length' for 'track'");
                }
                if (childNode.HasAttribute("BPI"))
                {
                    track.BitsPerInch = childNode.GetIntAttribute("BPI", 0, "CCI has invalid 'BPI' for 'track'");
                }
                if (childNode.HasAttribute("MPC"))
                {
                    track.BitsPerCharacter = childNode.GetIntAttribute("MPC", 0, "CCI has invalid 'MPC' for 'track'");
                }
                if (childNode.HasAttribute("fillcharacter"))
                {
                    // A single character is taken literally, so "0" means the digit zero; longer
                    // text is read as hex with an optional 0x prefix, so "0x20" and "20" both give
                    // 32, a space.
                    var fillCharStr = childNode.GetStringAttribute("fillcharacter", "0x20");
                    if (fillCharStr.Length == 1)
                    {
                        track.FillCharacter = fillCharStr[0];
                    }
                    else
                    {
                        if (fillCharStr.StartsWith("0x"))
                        {
                            fillCharStr = fillCharStr.Replace("0x", "");
                        }
                        int fillCharNum;
                        if (!Int32.TryParse(fillCharStr, NumberStyles.HexNumber, null, out fillCharNum))
                        {
                            throw new Exception("CCI has invalid 'fillcharacter' for 'track'");
                        }
                        // The cast keeps only the low 16 bits, so a parsed value above FFFF wraps.
                        track.FillCharacter = (char)fillCharNum;
                    }
                }
                if (childNode.HasAttribute("fillout"))
                {
                    // A boolean that is present but unparsable throws rather than falling back to
                    // false.
                    track.FillOut = childNode.GetBoolAttribute("fillout", false, "CCI has invalid 'fillout' for 'track'");
                }
                if (childNode.HasAttribute("AlphaNummeric"))
                {
                    track.AlphaNumeric = childNode.GetBoolAttribute("AlphaNummeric", false, "CCI has invalid 'AlphaNummeric' for 'track'");
                }
            }

            foreach (var childNode in dataAreaNode.GetChildNodesByTagName("data"))
            {
                track.Data.Add(MagstripeDataField.LoadFromXmlNode(childNode));
            }

            return track;
        }
    }
}
