using Norlania;
using Norlania.Com;
using System.Collections.Generic;

/// <summary>
/// The overloads that take the v1 main window MainForm, which only the v1 screens call
/// </summary>
public partial class Param
{
    public static bool ReadParamsFromTarget(MainForm root, ComV3 mcom, int target_n, byte ul, List<ushort>[][] ParamLists, ParamAbortObject abort)
    {
        return ReadParamsFromTarget(root.AppSet, root.Net, root.ParamDatas, root.ParamDesc, mcom, root.Language, target_n, ul, ParamLists, abort);
    }

    public static List<Param> CreateToParamListFromRoot(MainForm root)
    {
        return CreateToParamListFromRoot(root.Net, root.ParamDesc, root.ParamDatas, root.Language);
    }

    /// <summary>
    /// target_n is not forwarded; the overload always saves all targets.
    /// </summary>
    public static int SaveParamXmlFile(MainForm root, int target_n, string filename, List<ushort>[][] ParamLists, ParamFileEncryptMode encrypt, string comment)
    {
        return SaveParamXmlFile(root.Net, root.ParamDatas, root.ParamDesc, root.Language, filename, ParamLists, encrypt, comment, root.AppSet.WorkingSaveParName);
    }
}
