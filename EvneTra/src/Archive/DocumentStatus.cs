/*
 * ArchiveService compares these values by their declared order, so the order matters.
 */
namespace EvneTra.Archive
{
    //Status can make only one way
    public enum DocumentStatus
    {
        None, Captured, Edited, Uploading, Executed, Read, Removed
    }
}
