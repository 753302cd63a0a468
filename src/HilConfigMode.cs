/// <summary>
/// How the fieldbus (HIL) module is configured (Hil\ConfigMode): not at all, or by parameters.
/// </summary>
public enum HilConfigMode
{
    None = 0,
    Param = 1,
    Param2 = 2,
}
