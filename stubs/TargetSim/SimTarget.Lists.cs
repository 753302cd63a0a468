// Stand-in for the lists a target logs (events, faults): records that grow as alarms and events
// are raised, read back by number, erased by a format whose status goes from running to done.
using System;
using System.Collections.Generic;
using Norlania.Com;

namespace TargetSim
{
    public partial class SimTarget
    {
        /// <summary> One list: records newest first (record 0 is the last one logged) </summary>
        public class SimList
        {
            public ushort RecordSize = 8;
            public readonly List<byte[]> Records = new List<byte[]>();
            /// <summary> Records added since the last CLEAR_UPDATE_STATUS </summary>
            public ushort UpdateStatus;
            /// <summary> 0 idle, 2 erase running, 1 erase done </summary>
            public ushort FormatStatus;
            public DateTime FormatEnd;
            /// <summary> The target refuses to erase the list (ERROR_LIST_CMDERR) </summary>
            public bool EraseLocked;
            /// <summary> How long an erase runs </summary>
            public int EraseMs = 1000;
        }

        public readonly List<SimList> Lists = new List<SimList>();

        /// <summary> Record codes (first 2 bytes, big-endian) of what the target logs </summary>
        public const ushort LOG_ALARMS_CLEARED = 0x0001;

        /// <summary> TargetN\ListNumber lists of TargetN\ListM\RecordSize bytes </summary>
        private void LoadLists(Dictionary<string, string> ini, string k)
        {
            int n = int.Parse(Simulator.Get(ini, k + "ListNumber", "0"));
            for (int i = 1; i <= n; i++)
                Lists.Add(new SimList { RecordSize = ushort.Parse(Simulator.Get(ini, k + "List" + i + "\\RecordSize", "8")) });
        }

        /// <summary> Logs a record in every list for the commands that raise or clear alarms and events:
        /// [code:2][time since boot in 200 ms ticks:4][user level:1][0...] </summary>
        private void ListEvent(byte cmd)
        {
            ushort code;
            if (cmd == SET_USER_ALARM) code = AlarmCode;
            else if (cmd == SET_USER_EVENT) code = USER_EVENT;
            else if (cmd == CLEAR_ALARMS) code = LOG_ALARMS_CLEARED;
            else return;
            foreach (SimList l in Lists)
            {
                byte[] r = new byte[l.RecordSize];
                Put16(r, 0, code);
                Put32(r, 2, (uint)((DateTime.Now - Boot).TotalMilliseconds / 200));
                r[6] = UserLevel;
                l.Records.Insert(0, r);
                l.UpdateStatus++;
            }
        }

        /// <summary> Moves an erase that has run its time to done </summary>
        private static void FormatProgress(SimList l)
        {
            if (l.FormatStatus == 2 && DateTime.Now >= l.FormatEnd)
            {
                l.Records.Clear();
                l.UpdateStatus++;
                l.FormatStatus = 1;
            }
        }

        /// <summary> [list:1][cmd:1][is16:1] -> R [list:1][cmd:1][data:2] </summary>
        private byte[] ListCmd(byte[] q)
        {
            byte[] p = Result(ReplyResult.OK, 5);
            p[1] = q[0];
            p[2] = q[1];
            if (q[0] >= Lists.Count)
            {
                p[0] = (byte)ReplyResult.ERROR_LIST_UNKNOWN;
                return p;
            }
            SimList l = Lists[q[0]];
            FormatProgress(l);
            int data = 0;
            switch ((int)q[1])
            {
                case 0: data = l.Records.Count; break; // QUERY_N
                case 1: // FORMAT
                    if (l.EraseLocked) p[0] = (byte)ReplyResult.ERROR_LIST_CMDERR;
                    else if (l.FormatStatus == 2) p[0] = (byte)ReplyResult.ERROR_LIST_FMT_BUSY;
                    else
                    {
                        l.FormatStatus = 2;
                        l.FormatEnd = DateTime.Now.AddMilliseconds(l.EraseMs);
                    }
                    break;
                case 2: data = l.FormatStatus; break; // QUERY_FORMAT_STATUS
                case 3: l.FormatStatus = 0; break;    // CLEAR_FORMAT_STATUS
                case 4: data = l.UpdateStatus; break; // QUERY_UPDATE_STATUS
                case 5: l.UpdateStatus = 0; break;    // CLEAR_UPDATE_STATUS
                default: p[0] = (byte)ReplyResult.ERROR_LIST_CMDERR; break;
            }
            Put16(p, 3, data);
            return p;
        }

        /// <summary> [list:1][record:2 or 1][nbyte:2] -> R [list:1][record:2 or 1][data:nbyte] </summary>
        private byte[] ListRead(byte[] q, int nrec)
        {
            int record = nrec == 2 ? Get16(q, 1) : q[1];
            int nbyte = Get16(q, 1 + nrec);
            byte[] p = Result(ReplyResult.OK, 2 + nrec + nbyte);
            Array.Copy(q, 0, p, 1, 1 + nrec);
            if (q[0] >= Lists.Count)
            {
                p[0] = (byte)ReplyResult.ERROR_LIST_UNKNOWN;
                return p;
            }
            SimList l = Lists[q[0]];
            FormatProgress(l);
            if (l.FormatStatus == 2) p[0] = (byte)ReplyResult.ERROR_LIST_READ_BUSY;
            else if (record >= l.Records.Count) p[0] = (byte)ReplyResult.ERROR_LIST_READ_OVER_INDEX;
            else Array.Copy(l.Records[record], 0, p, 2 + nrec, Math.Min(nbyte, l.Records[record].Length));
            return p;
        }
    }
}
