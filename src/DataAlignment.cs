/*
 * Left or right alignment, parsed by member name in any letter case.
 */
namespace CCIParser
{
    public enum DataAlignment
    {
        Left,
        Right
    }
}
