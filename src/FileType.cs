/*
 * File kinds, each matched from a short and a long text form, such as "std", "standard" or
 * "standard_file" for StandardDataFile.
 */
namespace CCIParser
{
    public enum FileType
    {
        [Representation("std", "standard", "standard_file")]
        StandardDataFile,
        [Representation("backup", "backup_file")]
        BackupDataFile,
        [Representation("value", "value_file")]
        ValueFile,
        [Representation("linear", "linear_record")]
        LinearRecordFile,
        [Representation("cyclic", "cyclic_record")]
        CyclicRecordFile
    }
}
