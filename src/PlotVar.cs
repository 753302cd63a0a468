/*
 * Collects the samples of one plotted variable. Each PushData stores the sampling time, the raw
 * value and its double conversion from the DataSetting in three parallel lists, so index i in
 * every list refers to the same sample. The getters return the lists themselves, so callers see
 * later pushes and clears.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using Norlania.Com;
using Norlania.Log;

public class PlotVar
{
    DataSetting Settings;
    List<object> RawData = new List<object>();
    List<double> Data = new List<double>();
    List<DateTime> SamplingTime = new List<DateTime>();

    public PlotVar(DataSetting set)
    {
        Settings = set;
    }
    /// <summary>
    /// All three lists are cleared together so they stay the same length and index-aligned.
    /// </summary>
    public void ClearData()
    {
        RawData.Clear();
        SamplingTime.Clear();
        Data.Clear();
    }

    public void PushData(DateTime sampling_time, object raw_data)
    {
        SamplingTime.Add(sampling_time);
        RawData.Add(raw_data);
        Data.Add(Settings.ConvertToDouble(raw_data));
    }

    public List<object> GetRawData()
    {
        return RawData;
    }

    public List<double> GetData()
    {
        return Data;
    }

    public List<DateTime> GetSamplingTime()
    {
        return SamplingTime;
    }
}
