/*
 * Parsed by member name, underscores included, with no alternative text forms.
 */
namespace CCIParser
{
    public enum MadRules
    {
        None,
        Free_PublicKeys,
        Free_UserKeys
    }
}
