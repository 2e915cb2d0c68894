/*
 * Communication modes, parsed by member name with no alternative text forms.
 */
namespace CCIParser
{
    public enum CommunicationMode
    {
        Plain,
        Mac,
        Enciphered
    }
}
