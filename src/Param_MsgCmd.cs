using Norlania.Com;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Read/Write parameters data to/from targets
/// </summary>
public partial class Param
{
    /// <summary>
    /// Descriptor as defined in Optic2.csv
    /// </summary>
    public ParamDesc Desc;


    /// <summary>
    /// One entry for each basic parameter
    /// En entry Kind=Numeric can have 0, 1, 2 ParamData
    /// En entry kind=Graph can have 0 or more
    /// </summary>
    public ComV3.ParamData[] Data;


    #region STATIC

    /// <summary>
    /// Find index in Desc for Number provided
    /// </summary>
    public static int SearchGraphIdx(ParamDesc desc, int n)
    {
        // Returns the slot in a Data array for basic number n, or -1 when n is not part of this
        // graph.
        if (desc.Kind == ParamDesc.DisplayKind.Graph)
        {
            for (int i = 0; i < desc.NPoints; i++)
                if (n == desc.YNumbers[i])
                    return i;
        }
        else if (desc.Kind == ParamDesc.DisplayKind.GraphXY)
        {
            // For GraphXY the X numbers fill slots 0..NPoints-1 and the Y numbers follow, so Y
            // point 2 with NPoints=10 maps to slot 12.
            for (int i = 0; i < desc.NPoints; i++)
                if (n == desc.XNumbers[i])
                    return i;
            for (int i = 0; i < desc.NPoints; i++)
                if (n == desc.YNumbers[i])
                    return i + desc.NPoints;
        }
        return -1;
    }



    /// <summary>
    /// Returns the position of n in GetNumbers(), which is also its slot in Data, or -1 when
    /// absent.
    /// </summary>
    public static int SearchStringIdx(ParamDesc desc, int n)
    {
        var arr = desc.GetNumbers();
        for (int i = 0; i < arr.Length; i++)
            if (arr[i] == n)
                return i;
        return -1;
    }


    #endregion
}
