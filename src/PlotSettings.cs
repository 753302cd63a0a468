/*
 * Keeps a plot's sampling base, decimation, sample count and eight channel slots, each null or a
 * DataSetting with its own min and max. SaveXml writes one element named after the type, with a
 * Channels child holding only occupied slots as Ch1 to Ch8. LoadXml reads that layout back,
 * rebinding each channel by field name in the caller's per-target lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

public class PlotSettings
{
    public double TSampleBase;

    /// <summary>
    /// Recomputed on each read by counting non-null slots, so an empty ChVars gives zero.
    /// </summary>
    public byte ChNumber
    {
        get
        {
            byte ch_num = 0;
            for (int i = 0; i < ChVars.Length; i++)
            {
                if (ChVars[i] != null) ch_num++;
            }
            return ch_num;
        }
    }
    public uint Decimation = 1;
    public uint NSamples = 4 * 30;
    /// <summary>
    /// A null entry is an unused channel; the same index selects the matching ChMin and ChMax.
    /// </summary>
    public DataSetting[] ChVars = new DataSetting[8] { null, null, null, null, null, null, null, null };
    public double[] ChMin = new double[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
    public double[] ChMax = new double[8] { 1, 1, 1, 1, 1, 1, 1, 1 };

    public PlotSettings(double ts_base)
    {
        TSampleBase = ts_base;
    }


    public PlotSettings Clone()
    {
        PlotSettings new_ps = new PlotSettings(this.TSampleBase);
        new_ps.Decimation = this.Decimation;
        new_ps.TSampleBase = this.TSampleBase;
        new_ps.NSamples = this.NSamples;
        // The arrays are new, but each ChVars entry is the same DataSetting reference, not a copy.
        for (int i = 0; i < 8; i++)
        {
            new_ps.ChVars[i] = this.ChVars[i];
            new_ps.ChMin[i] = this.ChMin[i];
            new_ps.ChMax[i] = this.ChMax[i];
        }
        return new_ps;
    }

    public void SaveXml(XmlWriter w)
    {
        uint ch_num = this.ChNumber;

        w.WriteStartElement(this.GetType().ToString());

        w.WriteAttributeString("TSampleBase", TSampleBase.ToString(StrUtils.UsNF));
        w.WriteAttributeString("Decimation", Decimation.ToString());
        w.WriteAttributeString("NSamples", NSamples.ToString());

        w.WriteStartElement("Channels");
        w.WriteAttributeString("Count", ch_num.ToString());
        for (int ch = 0; ch < 8; ch++)
        {
            if (ChVars[ch] != null) // This channel exists
            {
                // Names are one-based, so slot 0 is written as Ch1.
                w.WriteStartElement("Ch" + (ch + 1).ToString());
                w.WriteAttributeString("Var", XmlConvert.EncodeName(ChVars[ch].Field.GetName()));
                w.WriteAttributeString("TargetN", ChVars[ch].TargetN.ToString());
                w.WriteAttributeString("Min", ChMin[ch].ToString(StrUtils.UsNF));
                w.WriteAttributeString("Max", ChMax[ch].ToString(StrUtils.UsNF));
                w.WriteEndElement();
            }
        }
        w.WriteEndElement();
        w.WriteEndElement();
    }
    public void LoadXml(XElement el, List<DataSetting>[] vars)
    {
        if (el.Name != this.GetType().ToString())
        {
            throw new XmlException("Malformed xml, node is not " + this.GetType().ToString());
        }

        // Clears every slot first, so channels absent from the XML stay empty; ChMin and ChMax
        // keep their old values for those slots.
        for (int ch = 0; ch < 8; ch++)
        {
            ChVars[ch] = null;
        }

        string t_str = (string)el.Attribute("TSampleBase");
        // TSampleBase is optional and keeps its current value when absent, while a missing
        // Decimation or NSamples makes uint.Parse throw.
        if (t_str != null) TSampleBase = StrUtils.ParseDouble(t_str);
        Decimation = uint.Parse((string)el.Attribute("Decimation"));
        NSamples = uint.Parse((string)el.Attribute("NSamples"));

        XElement channels = el.Element("Channels");

        if (channels == null)
            throw new XmlException("Node is not 'Channels'");

        foreach (XElement ch in channels.Elements())
        {
            // Strips the two-letter prefix and converts back to zero-based, so Ch3 gives slot 2.
            uint ch_i = (uint)(int.Parse(ch.Name.LocalName.Substring(2)) - 1);

            ChMin[ch_i] = StrUtils.ParseDouble((string)ch.Attribute("Min"));
            ChMax[ch_i] = StrUtils.ParseDouble((string)ch.Attribute("Max"));

            int target = int.Parse((string)ch.Attribute("TargetN"));
            string var = XmlConvert.DecodeName((string)ch.Attribute("Var"));
            bool found_exit = false;
            // TargetN picks which list is searched, and the first entry whose field name matches
            // wins.
            for (int i = 0; i < vars[target].Count; i++)
            {
                if (vars[target][i].Field.GetName() == var)
                {
                    ChVars[ch_i] = vars[target][i];
                    found_exit = true;
                    break;
                }
            }

            // An unmatched name is only logged, leaving the slot null although its Min and Max
            // were already set.
            if (!found_exit)
            {
                LOG.Error($"Error loading settings: CH{ch_i} variable '{var}' not found");
            }
        }
    }
}
