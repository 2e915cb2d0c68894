/*
 * Parsed from the SDKType attribute by member name; missing text gives None.
 */
namespace CCIParser
{
    public enum BarcodeSdkType
    {
        None,
        Assignment,
        Equipment,
        Medical,
        Patient,
        Person
    }
}
