/// <summary>
/// Format of the firmware update file (Project\UpdateFileFormat) and of the update dialogs.
/// </summary>
public enum UpdateFileFormat
{
    NONE,
    ARM_PLATFORM,
    SPKG,
    PKG2,
    CMx_SPC58_PLATFORM,
    DUF_ORG,
    DUF_ENH,
    DUF3,
    Avr,
    Hr3Plus,
    CMx,
}
