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
    Avr,
    Hr3Plus,
    /// <summary> The update dialog's names of the three CMx packages: the plain CM4 file, SPKG (header) and PKG2 </summary>
    DUF_ORG = ARM_PLATFORM,
    DUF_ENH = SPKG,
    DUF3 = PKG2,
    /// <summary> Settings value CMX, a legacy alias of SPKG </summary>
    CMx = SPKG,
}
