/*
 * Holds the setup of an eight-channel trace: the variable, vertical range and autoscale flag of
 * each channel, the trigger channel, condition and value, the pretrigger, decimation, sample time
 * base and window geometry. ChNumber and GetSampleByteSize derive their results from the assigned
 * channel slots, and Clone copies the settings into a new instance. SaveXml and LoadXml write and
 * read one XML element, and the two must keep the same layout. LoadXml resolves each channel's
 * variable by name against lists passed in by the caller, so only channels whose variables are
 * still listed come back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Norlania
{
    public class TracingSettings
    {

        public int Pretrigger;


        public int TrigCh;
        public TriggerCondition TrigCondition;
        public double TSampleBase;
        public byte Decimation = 1;
        /// <summary>
        /// The slot index is the channel number minus one and null marks an unused channel. Several
        /// loops below are written for exactly eight slots.
        /// </summary>
        public DataSetting[] ChVars = new DataSetting[8];
        /// <summary>
        /// Its runtime type comes from the trigger channel's ParseValue, or is int 0 when that
        /// channel is empty.
        /// </summary>
        public object TrigValue;
        public double[] ChMin = new double[8];
        /// <summary>
        /// Each channel's range starts as 0 to 1.
        /// </summary>
        public double[] ChMax = new double[8] { 1, 1, 1, 1, 1, 1, 1, 1 };
        public bool[] Autoscale = new bool[8];
        public int WinX, WinY, WinWidth, WinHeight;

        public TracingSettings(double ts_base)
        {
            TSampleBase = ts_base;
        }

        public byte ChNumber
        {
            get
            {
                byte _n = 0;
                for (int ch = 0; ch < ChVars.Length; ch++)
                    if (ChVars[ch] != null)
                        _n++;
                return _n;
            }
        }

        public uint GetSampleByteSize()
        {
            uint _n = 0;

            // Adds the field byte size of each assigned channel; with no channels the result is 0.
            for (int ch = 0; ch < 8; ch++)
                if (ChVars[ch] != null)
                    _n += ChVars[ch].Field.GetByteSize();


            return _n;
        }
        public TracingSettings Clone()
        {
            var _copy = new TracingSettings(TSampleBase);

            _copy.Decimation = Decimation;
            _copy.Pretrigger = Pretrigger;
            _copy.TSampleBase = TSampleBase;
            _copy.TrigCh = TrigCh;
            _copy.TrigCondition = TrigCondition;
            _copy.TrigValue = TrigValue;
            _copy.WinX = WinX;
            _copy.WinY = WinY;
            _copy.WinWidth = WinWidth;
            _copy.WinHeight = WinHeight;

            for (int ch = 0; ch < 8; ch++)
            {
                // Channel variables are shared references, so both instances point to the same
                // DataSetting objects.
                _copy.ChVars[ch] = ChVars[ch];
                _copy.ChMin[ch] = ChMin[ch];
                _copy.ChMax[ch] = ChMax[ch];
            }

            return _copy;
        }

        public void SaveXml(XmlWriter w)
        {
            uint _nch = ChNumber;

            // The element is named after the full type name, which LoadXml checks before reading.
            w.WriteStartElement(this.GetType().ToString());

            w.WriteAttributeString("TSampleBase", TSampleBase.ToString(StrUtils.UsNF));
            w.WriteAttributeString("Decimation", Decimation.ToString());
            w.WriteAttributeString("Pretrigger", Pretrigger.ToString());
            w.WriteAttributeString("TriggerChannel", TrigCh.ToString());
            w.WriteAttributeString("TriggerCondition", TrigCondition.ToString());

            // TriggerValue is written only when a channel is set and TrigCh indexes an assigned
            // slot; otherwise the attribute is left out.
            if (_nch > 0)
                if ((TrigCh >= 0) && (TrigCh < ChVars.Length) && (ChVars[TrigCh] != null))
                {
                    string _v = ChVars[TrigCh].PrintValue(TrigValue);
                    w.WriteAttributeString("TriggerValue", _v);
                }

            w.WriteAttributeString("WinX", WinX.ToString());
            w.WriteAttributeString("WinY", WinY.ToString());
            w.WriteAttributeString("WinWidth", WinWidth.ToString());
            w.WriteAttributeString("WinHeight", WinHeight.ToString());

            w.WriteStartElement("Channels");
            // Count is the number of assigned channels, not 8. Only those channels get an element,
            // named Ch1 to Ch8 after their slot, so gaps between slots are kept.
            w.WriteAttributeString("Count", _nch.ToString());
            for (int ch = 0; ch < 8; ch++)
            {
                if (ChVars[ch] != null)
                {
                    w.WriteStartElement("Ch" + (ch + 1).ToString());

                    // Encoded with XmlConvert.EncodeName and turned back with DecodeName on load.
                    w.WriteAttributeString("Var", XmlConvert.EncodeName(ChVars[ch].Field.GetName()));
                    w.WriteAttributeString("TargetN", ChVars[ch].TargetN.ToString());
                    w.WriteAttributeString("Min", ChMin[ch].ToString(StrUtils.UsNF));
                    w.WriteAttributeString("Max", ChMax[ch].ToString(StrUtils.UsNF));
                    w.WriteAttributeString("Autoscale", Autoscale[ch].ToString());

                    w.WriteEndElement();
                }
            }
            w.WriteEndElement();

            w.WriteEndElement();

        }

        public void LoadXml(XmlReader r, List<DataSetting>[] vars)
        {
            // The reader must already be positioned on the settings element itself.
            if (r.Name != this.GetType().ToString())
                throw new XmlException("Malformed xml, node is not " + this.GetType().ToString());

            // Clearing first leaves a channel empty when its variable is not found, instead of
            // keeping an earlier assignment.
            for (int i = 0; i < 8; i++)
                ChVars[i] = null;

            string _tmp = r.GetAttribute("TSampleBase");
            // Only TSampleBase may be missing, in which case the constructor's value stays. The
            // other attributes are required, and a missing one makes Parse throw.
            if (_tmp != null)
                TSampleBase = StrUtils.ParseDouble(_tmp);
            _tmp = r.GetAttribute("Decimation");
            Decimation = byte.Parse(_tmp);
            _tmp = r.GetAttribute("Pretrigger");
            Pretrigger = int.Parse(_tmp);
            _tmp = r.GetAttribute("TriggerChannel");
            TrigCh = int.Parse(_tmp);
            _tmp = r.GetAttribute("TriggerCondition");
            TrigCondition = (TriggerCondition)Enum.Parse(typeof(TriggerCondition), _tmp);
            string _trigValue = r.GetAttribute("TriggerValue");

            _tmp = r.GetAttribute("WinX");
            WinX = int.Parse(_tmp);
            _tmp = r.GetAttribute("WinY");
            WinY = int.Parse(_tmp);
            _tmp = r.GetAttribute("WinWidth");
            WinWidth = int.Parse(_tmp);
            _tmp = r.GetAttribute("WinHeight");
            WinHeight = int.Parse(_tmp);

            // Each Read is expected to land on the next element, so the reader must not report
            // whitespace nodes.
            r.Read();
            if (r.Name != "Channels")
                throw new XmlException("Node is not 'Channels'");

            int _nch = int.Parse(r.GetAttribute("Count"));

            for (int n = 0; n < _nch; n++)
            {
                r.Read();
                // The slot comes from the element name: "Ch3" gives 3 - 1 = 2.
                uint _ch = (uint)(int.Parse(r.Name.Substring(2)) - 1);

                ChMin[_ch] = StrUtils.ParseDouble(r.GetAttribute("Min"));
                ChMax[_ch] = StrUtils.ParseDouble(r.GetAttribute("Max"));
                int target_n = int.Parse(r.GetAttribute("TargetN"));
                string _v = XmlConvert.DecodeName(r.GetAttribute("Var"));
                if (r.GetAttribute("Autoscale") != null)
                    Autoscale[_ch] = Boolean.Parse(r.GetAttribute("Autoscale"));

                bool _found = false;
                // The variable is looked up by name in the list for the channel's saved target.
                // The first match wins, and a miss is only logged.
                for (int nv = 0; nv < vars[target_n].Count; nv++)
                    if (vars[target_n][nv].Field.GetName() == _v)
                    {
                        ChVars[_ch] = vars[target_n][nv];
                        _found = true;
                        break;
                    }

                if (!_found)
                    LOG.Error(String.Format("Error loading settings: CH{0} variable '{1}' not found", n, _v));
            }

            // With channels, this Read moves from the last ChN onto the Channels end tag; an empty
            // Channels element has no end tag. The next Read then reaches the settings element's
            // end tag in both cases.
            if (_nch > 0)
                r.Read();

            r.Read();

            // The trigger value is parsed last, once the trigger channel's variable is known,
            // because its text form depends on that variable.
            if (ChVars[TrigCh] != null)
                TrigValue = ChVars[TrigCh].ParseValue(_trigValue, false);
            else
                TrigValue = (int)0;
        }

        /// <summary>
        /// Saved by member name and read back with Enum.Parse, so renaming a member stops older
        /// files from loading. Numbering starts at 1.
        /// </summary>
        public enum TriggerCondition
        {
            AUTO = 1,
            UP,
            DOWN,
            EQUAL,
            NOT_EQUAL
        }
    }
}
