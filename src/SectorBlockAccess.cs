/*
 * Access rules of a data block 0 to 2, parsed by member name: which keys may read and write it,
 * and whether it is used as a data or a value block.
 */
namespace CCIParser
{
    public enum SectorBlockAccess
    {
        DataValueReadABWriteAB,
        DataReadABWriteB,
        ValueReadABWriteB,
        DataReadABWriteNone,
        ValueReadABWriteNone,
        DataReadBWriteB,
        DataReadBWriteNone,
        DataReadNoneWriteNone
    }
}
