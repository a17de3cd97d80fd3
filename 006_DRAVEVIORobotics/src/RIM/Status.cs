/*
 * Lists system check results: one MissingOrCorrupted value for each system file or folder, and
 * Okay. Inside the DiskAccess namespace, Status resolves to that namespace's own enum instead of
 * this one.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public enum Status
    {
        SystemXmlMissingOrCorrupted,
        RW6SystemXmlMissingOrCorrupted,
        ProgramIdMissingOrCorrupted,
        KeyIdMissingOrCorrupted,
        ProductXmlMissingOrCorrupted,
        SettingsFileMissingOrCorrupted,
        HomeFolderMissingOrCorrupted,
        SysparFolderMissingOrCorrupted,
        PorductsFolderMissingOrCorrupted,
        InternalFolderMissingOrCorrupted,
        Internal_Ctrl_FolderMissingOrCorrupted,
        Internal_license_FolderMissingOrCorrupted,
        Internal_OPTIONS_FolderMissingOrCorrupted,
        Internal_RAPID_FolderMissingOrCorrupted,
        Internal_REPORTS_FolderMissingOrCorrupted,
        Okay,
       
    }
}
