/*
 * Read from the barcode sdk attribute; missing or unknown text gives None.
 */
namespace CCIParser
{
    public enum BarcodeSdk
    {
        None,
        Salamander
    }
}
