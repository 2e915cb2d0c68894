/*
 * Read from the barcode Encryption attribute; missing text gives None, the zero value.
 */
namespace CCIParser
{
    public enum EncryptionType
    {
        None,
        [Representation("3DES")]
        TripleDes,
        [Representation("3K3DES")]
        TripleKeyTripleDes,
        [Representation("AES")]
        Aes
    }
}
