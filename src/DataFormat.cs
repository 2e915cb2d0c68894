/*
 * Data formats keyed by the short codes used in the files and matched without regard to case, so
 * "an" gives Alphanumeric and both "ASN" and "ANS" give AlphanumericAndSpecial. Unused has no
 * code, so only its own name parses to it, and it is the zero default.
 */
namespace CCIParser
{
    public enum DataFormat
    {
        Unused,

        [Representation("ASCII")]
        Ascii,
        [Representation("N")]
        Numeric,
        [Representation("A")]
        Alphabetic,
        [Representation("AN")]
        Alphanumeric,
        [Representation("AS")]
        AlphabeticAndSpecial,
        [Representation("ASN", "ANS")]
        AlphanumericAndSpecial,
        [Representation("BCD-5")]
        Bcd5,
        [Representation("BCD")]
        Bcd,
        [Representation("BCD_Date")]
        BcdDate,
        [Representation("D", "DEC")]
        Decimal,
        [Representation("H", "HEX")]
        Hexadecimal,
        [Representation("HEX-KUL")]
        HexadecimalIxneZa,
        [Representation("O")]
        Octal,
        [Representation("B")]
        Binary,
        [Representation("W")]
        Wiegand26,
        [Representation("CSN")]
        CardSerialNumber,
        [Representation("CSN_binary")]
        CardSerialNumberBinary
    }
}
