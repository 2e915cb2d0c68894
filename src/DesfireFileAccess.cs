/*
 * Sequential values make AuthenticateWithKeyN equal N for 0 to 13, FreeAccess 14 and DenyAccess
 * 15; the last two parse from "free" and "denied".
 */
namespace CCIParser
{
    public enum DesfireFileAccess
    {
        AuthenticateWithKey0,
        AuthenticateWithKey1,
        AuthenticateWithKey2,
        AuthenticateWithKey3,
        AuthenticateWithKey4,
        AuthenticateWithKey5,
        AuthenticateWithKey6,
        AuthenticateWithKey7,
        AuthenticateWithKey8,
        AuthenticateWithKey9,
        AuthenticateWithKey10,
        AuthenticateWithKey11,
        AuthenticateWithKey12,
        AuthenticateWithKey13,
        [Representation("free")] FreeAccess,
        [Representation("denied")] DenyAccess
    }
}
