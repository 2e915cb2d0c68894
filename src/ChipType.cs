/*
 * Chip kinds without alternative text forms, so they parse by member name only.
 */
namespace CCIParser
{
    public enum ChipType
    {
        MifareClassic1k,
        MifareClassic4k,
        MifarePlus2k,
        MifarePlus4k,
        Desfire
    }
}
