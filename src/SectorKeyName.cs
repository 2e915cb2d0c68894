/*
 * Sector key names, parsed by member name: None for no key, KeyAB where either key will do.
 */
namespace CCIParser
{
    public enum SectorKeyName
    {
        None,
        KeyA,
        KeyB,
        KeyAB
    }
}
