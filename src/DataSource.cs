/*
 * Unused is the zero default; "C" gives Constant, and "F" or "V" gives Database.
 */
namespace CCIParser
{
    public enum DataSource
    {
        Unused,
        [Representation("C")]
        Constant,
        [Representation("F", "V")]
        Database
    }
}
