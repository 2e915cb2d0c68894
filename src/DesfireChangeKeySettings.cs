/*
 * Members take sequential values, so AuthenticateWithKeyN equals N, AuthenticateWithKeyToBeChanged
 * is 14 and AllKeysAreFrozenExceptMasterKey is 15, and reordering changes these. Only the three
 * decorated members have text forms that differ from their names.
 */
namespace CCIParser
{
    public enum DesfireChangeKeySettings
    {
        [Representation("authenticateWithMasterKey")] AuthenticateWithApplicationMasterKey,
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
        [Representation("authenticateWithKeyToBeChanged")] AuthenticateWithKeyToBeChanged,
        [Representation("allFrozenExceptMasterKey")] AllKeysAreFrozenExceptMasterKey
    }
}
