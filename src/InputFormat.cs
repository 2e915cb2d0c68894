/*
 * Decimal from "D" or "DEC" and hexadecimal from "H" or "HEX", in any letter case.
 */
namespace CCIParser
{
    public enum InputFormat
    {
        [Representation("D", "DEC")]
        Decimal,
        [Representation("H", "HEX")]
        Hexadecimal
    }
}
