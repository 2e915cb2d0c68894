/*
 * Input format of a magnetic-stripe data field, parsed by member name; Ascii is the only one.
 */
namespace CCIParser
{
    public enum MagstripeDataInputFormat
    {
        Ascii
    }
}
