/*
 * Access rules of the sector trailer, block 3, parsed by member name: which keys may read and
 * write key A, the access bits and key B.
 */
namespace CCIParser
{
    public enum SectorTrailerAccess
    {
        KeyAReadNoneWriteA_AccessReadAWriteNone_KeyBReadAWriteA,
        KeyAReadNoneWriteNone_AccessReadAWriteNone_KeyBReadAWriteNone,
        KeyAReadNoneWriteB_AccessReadABWriteNone_KeyBReadNoneWriteB,
        KeyAReadNoneWriteA_AccessReadAWriteA_KeyBReadAWriteA,
        KeyAReadNoneWriteB_AccessReadABWriteB_KeyBReadNoneWriteB,
        KeyAReadNoneWriteNone_AccessReadABWriteB_KeyBReadNoneWriteNone
    }
}
