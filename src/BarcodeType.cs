/*
 * Parsed from the barcode type attribute; missing or unknown text gives QR.
 */
namespace CCIParser
{
    public enum BarcodeType
    {
        QR,
        PDF417
    }
}
