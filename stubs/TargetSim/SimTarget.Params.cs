// Stand-in for a target's parameter table: value, range, default and write access level of each
// parameter, seeded from the parameter description of the settings (the first file of
// TargetN\ParamFileName); each Param element may carry the stand-in's SimMin, SimMax,
// SimDefault (';' list, one per number) and SimAccess. Answers PARAM16/32_READ_DATA and
// PARAM16/32_WRITE_VALUE (layouts in ComV3.Func).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        public class SimPar
        {
            public uint Value, Min, Max = 0xFFFFFFFF, Default;
            public byte Access;
            public bool Signed;
        }

        /// <summary> Parameters by (table, number) </summary>
        public readonly Dictionary<(byte, ushort), SimPar> Params = new Dictionary<(byte, ushort), SimPar>();

        private static readonly string[] NumberAttrs = { "Number", "NumberLo", "NumberHi", "Numbers", "XNumbers", "YNumbers" };

        private void LoadParams(Dictionary<string, string> ini, int n, string dir)
        {
            string file = Simulator.Get(ini, "Target" + n + "\\ParamFileName", "").Split(',')[0].Trim();
            if (file == "") return;
            foreach (XElement el in XDocument.Load(Path.Combine(dir, file)).Root.Elements("Param"))
            {
                var numbers = NumberAttrs.Where(a => el.Attribute(a) != null).SelectMany(a => ((string)el.Attribute(a)).Split(';')).Select(ushort.Parse).ToList();
                string[] defs = ((string)el.Attribute("SimDefault") ?? "").Split(';');
                for (int i = 0; i < numbers.Count; i++)
                {
                    var p = new SimPar();
                    p.Signed = ((string)el.Attribute("NumericMode") ?? (string)el.Attribute("NumericModeY")) == "Signed";
                    if (el.Attribute("SimMin") != null) p.Min = (uint)long.Parse((string)el.Attribute("SimMin"));
                    if (el.Attribute("SimMax") != null) p.Max = (uint)long.Parse((string)el.Attribute("SimMax"));
                    if (el.Attribute("SimAccess") != null) p.Access = byte.Parse((string)el.Attribute("SimAccess"));
                    if (defs[Math.Min(i, defs.Length - 1)] != "") p.Default = (uint)long.Parse(defs[Math.Min(i, defs.Length - 1)]);
                    p.Value = p.Default;
                    Params[(byte.Parse((string)el.Attribute("Table") ?? "0"), numbers[i])] = p;
                }
            }
        }

        /// <summary> [kind:1][first:2][n:1][table:1] -> R [first:2][n:1][table:1][record xn] </summary>
        private byte[] ParamRead(byte[] q, int vlen)
        {
            byte kind = q[0], n = q[3], table = q[4];
            ushort first = Get16(q, 1);
            int rec = 0;
            for (int b = 0; b < 4; b++) if ((kind & (1 << b)) != 0) rec += vlen;
            if ((kind & ComV3.PAR_INFO_ACCESS) != 0) rec += 3;
            byte[] p = Result(ReplyResult.OK, 5 + rec * n);
            Array.Copy(q, 1, p, 1, 4);
            int o = 5;
            for (int i = 0; i < n; i++)
            {
                SimPar par;
                if (!Params.TryGetValue((table, (ushort)(first + i)), out par))
                {
                    p[0] = (byte)ReplyResult.ERROR_PAR_NUMBER;
                    return p;
                }
                uint[] v = { par.Value, par.Min, par.Max, par.Default };
                for (int b = 0; b < 4; b++)
                    if ((kind & (1 << b)) != 0) { PutV(p, o, v[b], vlen); o += vlen; }
                if ((kind & ComV3.PAR_INFO_ACCESS) != 0) { p[o] = par.Access; o += 3; }
            }
            return p;
        }

        /// <summary> [par:2][value:vlen][save_all:1][table:1] -> R [par:2][readback:vlen] </summary>
        private byte[] ParamWrite(byte[] q, int vlen)
        {
            ushort num = Get16(q, 0);
            uint value = vlen == 2 ? Get16(q, 2) : (uint)(Get16(q, 2) << 16 | Get16(q, 4));
            byte table = q[2 + vlen + 1];
            byte[] p = Result(ReplyResult.OK, 3 + vlen);
            Put16(p, 1, num);
            SimPar par;
            if (!Params.TryGetValue((table, num), out par))
                p[0] = (byte)ReplyResult.ERROR_PAR_NUMBER;
            else if (UserLevel < par.Access)
                p[0] = (byte)ReplyResult.ERROR_PAR_ACCESS;
            else if (par.Signed ? (Signed(value, vlen) < Signed(par.Min, vlen) || Signed(value, vlen) > Signed(par.Max, vlen))
                                : (value < (par.Min & Mask(vlen)) || value > (par.Max & Mask(vlen))))
                p[0] = (byte)ReplyResult.ERROR_PAR_VALUE_ERROR;
            else
                par.Value = value;
            if (par != null) PutV(p, 3, par.Value, vlen);
            return p;
        }

        private static uint Mask(int vlen) { return vlen == 2 ? 0xFFFFu : 0xFFFFFFFFu; }
        private static long Signed(uint v, int vlen) { return vlen == 2 ? (short)(ushort)v : (int)v; }
        private static void PutV(byte[] b, int o, uint v, int vlen) { if (vlen == 2) Put16(b, o, (int)(v & 0xFFFF)); else Put32(b, o, v); }
    }
}
