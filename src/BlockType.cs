/*
 * Two block kinds, parsed by member name in any letter case.
 */
namespace CCIParser
{
    public enum BlockType
    {
        Data,
        Value
    }
}
