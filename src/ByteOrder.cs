/*
 * Byte orders, each matched from three text forms such as "LSB", "lsb_first" or "LowByteFirst".
 */
namespace CCIParser
{
    public enum ByteOrder
    {
        [Representation("LSB", "lsb_first", "LowByteFirst")]
        LeastSignificantByteFirst,
        [Representation("MSB", "msb_first", "HighByteFirst")]
        MostSignificantByteFirst
    }
}
