namespace QuabeLio.Pages.Common;

/// <summary>
/// Values are sequential from 0x00, so inserting or reordering members changes the wire value of
/// every later command.
/// </summary>
public enum McuCommands
{
    ID_STATE = 0x00,       // Recives MCU state
    ID_UPLOAD,             // Initiates firmware update procedure
    ID_FILE,               // Indicates that the received block is file data
    ID_CORELIST,           // Times when the update can be done
    ID_CORELOAD,           // New time to do the update
    ID_ERASE,              // Erase the received file from flash
    ID_ERASE_STATE,        // Tell updater in MCU to erase firmware in slot 0 on boot if present.
}

/// <summary>
/// The lowercase member names may matter wherever the names are used as text, so renaming them
/// could change that text.
/// </summary>
public enum UploadState
{
    none,
    uploading,
    paused,
}
