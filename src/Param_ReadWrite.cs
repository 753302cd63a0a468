using Norlania.Com;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Read and Write Parameters from/to target
/// decoupled by UI (except use of progress bar)
/// </summary>
public partial class Param
{

    #region READ_PARAMS

    /// <summary>
    /// Allows aborting a running read
    /// </summary>
    public class ParamAbortObject
    {
        public bool Abort;
    }


    public static bool ReadParamsFromTarget(AppSettings set, Target.Network net, ComV3.ParamData[][][] pars_data, ParamDescList[,] pars_desc,
        ComV3 mcom, int language, int target_n, byte ul, ParamAbortObject abort)
    {
        // Only the outer arrays are sized here; the per-table lists are filled by the overload
        // below.
        var par_lists = new List<ushort>[net.Targets.Length][];
        for (int n = 0; n < net.Targets.Length; n++)
        {
            uint table_n = pars_desc[n, language].GetTableN();
            par_lists[n] = new List<ushort>[table_n];
        }
        return ReadParamsFromTarget(set, net, pars_data, pars_desc, mcom, language, target_n, ul, par_lists, abort);
    }

    /// <summary>
    /// Build the list of parameters for each target and table and read them from connected targets
    /// </summary>
    public static bool ReadParamsFromTarget(AppSettings set, Target.Network net, ComV3.ParamData[][][] pars_data, ParamDescList[,] pars_desc,
        ComV3 mcom, int language, int target_n, byte ul, List<ushort>[][] ParamLists, ParamAbortObject abort)
    {
        bool ok = true;
        DateTime start = DateTime.Now;
        int par_count = 0;

        for (int n = 0; n < net.Targets.Length; n++)
        {
            uint table_n = pars_desc[n, language].GetTableN();
            for (byte t = 0; t < table_n; t++)
            {
                // ParamLists must already have table_n slots for every target; each slot is
                // replaced, not appended to.
                ParamLists[n][t] = pars_desc[n, language].GetParamIdxList(n, ul, t);
                // ReadParamList groups runs of consecutive numbers, which only works on a sorted
                // list.
                ParamLists[n][t].Sort();
                if (net.Targets[n].Connected)
                    ok = ok && ReadParamList(set, net.Targets[n], mcom, ParamLists[n][t], t, pars_data[n][t], abort);
                par_count += ParamLists[n][t].Count;
            }
        }

        TimeSpan elapsed = DateTime.Now - start;
        int elapsed_ms = (int)elapsed.TotalMilliseconds;
        LOG.Info(string.Format("ReadParams: {0} target params ({1}ms)", par_count, elapsed_ms));
        return ok;
    }

    /// <summary>
    /// Read a sorted list of parameters, grouping consecutive numbers in a single request
    /// </summary>
    public static bool ReadParamList(AppSettings set, Target.Target target, ComV3 mcom, List<ushort> par_idx, byte table, ComV3.ParamData[] data, ParamAbortObject abort)
    {
        bool ok = true;
        int i = 0;
        while (i < par_idx.Count)
        {
            ushort first = par_idx[i];
            if (abort != null && abort.Abort)
            {
                ok = false;
                break;
            }

            // Count consecutive parameter numbers
            byte count = 1;
            // Runs are capped at WorkingReadParN and by the byte type; par_idx 5,6,7,9 with cap 8
            // gives a read of 5..7 then one of 9.
            for (; count < set.WorkingReadParN; count++)
            {
                if (i + count >= par_idx.Count || par_idx[i + count] != first + count)
                    break;
            }

            // Data is indexed by parameter number, so the array must be larger than the highest
            // number read.
            if (target.Param_ReadData(mcom, 31, first, count, table, data) != ReplyResult.OK)
            {
                LOG.Error(string.Format("Can't read P{0:d3}, save to file aborted", par_idx[i]));
                ok = false;
                break;
            }

            string log_msg = "";
            for (int j = 0; j < count; j++)
            {
                // Marked valid only after the whole block reply succeeded.
                data[first + j].Valid = true;
                log_msg += string.Format("P{0:d3} = 0x{1:x4}, ", par_idx[i + j], data[first + j].Value);
            }
            LOG.Info(log_msg);

            i += count;
        }
        return ok;
    }

    #endregion


    #region WRITE_PARAMS

    /// <summary>
    /// Result of a single write par
    /// </summary>
    public class WriteBasicParRes
    {

        public WriteBasicParRes(Norlania.Com.ReplyResult res, string log_msg)
            : this(res, log_msg, "")
        { }

        /// <summary>
        /// Logs on construction: timeout as error, other failures as warning, success as info.
        /// </summary>
        public WriteBasicParRes(Norlania.Com.ReplyResult res, string log_msg, string dialog_msg)
        {
            _LogMsg = log_msg;
            _DialogMsg = dialog_msg;
            _Res = res;

            // Log result for future analisys
            if (res == ReplyResult.ERROR_TIMEOUT)
                LOG.Error(LogMsg);
            else if (res != ReplyResult.OK)
                LOG.Warning(LogMsg);
            else
                LOG.Info(LogMsg);
        }


        public bool Error
        {
            // Only a timeout counts as Error and stops WriteParList; every other failure is a
            // Warning.
            get { return this._Res == ReplyResult.ERROR_TIMEOUT; }
        }

        public bool Warning
        {
            get { return this._Res != ReplyResult.ERROR_TIMEOUT && this._Res != ReplyResult.OK; }
        }


        // DIALOG
        private string _DialogMsg = "";
        public bool DialogShow
        {
            get { return !String.IsNullOrEmpty(_DialogMsg); }
        }

        public string DialogMsg
        {
            get { return _DialogMsg; }
        }

        private string _LogMsg;
        public string LogMsg
        {
            get { return _LogMsg; }
        }

        private ReplyResult _Res;
        public ReplyResult Res
        {
            get { return _Res; }
        }






        public override string ToString()
        {
            switch (this.Res)
            {
                case ReplyResult.OK: return "Success";
                case ReplyResult.ERROR_PAR_ACCESS: return "Wrong user level";
                case ReplyResult.ERROR_PAR_ARGS: return "Wrong arguments (host side)";
                case ReplyResult.ERROR_PAR_DEVICE_RUNNING: return "Cannot write as device is running";
                case ReplyResult.ERROR_PAR_HW_ERROR: return "Target non volatile storage hw error";
                case ReplyResult.ERROR_PAR_MAP_ERROR: return "Parameter map error";
                case ReplyResult.ERROR_PAR_NOT_USED: return "Parameter not used";
                case ReplyResult.ERROR_PAR_NUMBER: return "Parameter wrong number";
                case ReplyResult.ERROR_PAR_READBACK_NUMBER: return "Parameter wrong number readback";
                case ReplyResult.ERROR_PAR_SAVEALL_BUSY: return "Parameter save was busy";
                case ReplyResult.ERROR_PAR_VALUE_ERROR: return "Wrong value";
                case ReplyResult.ERROR_PAR_UNKNOWN: return "Unknown error";
                case ReplyResult.ERROR_TIMEOUT: return "Target timeout";
            }
            // Throws for any ReplyResult not listed, so new result codes must be added here.
            throw new Exception("Res value was not related to a parameter");
        }
    }



    /// <summary>
    /// Indicate the state after a write compleated error, should break or warning
    /// </summary>
    public class WriteParListRes
    {
        public bool BasicError
        {
            get { return BasicParsRes.Count(x => x.Value.Error) > 0; }
        }

        public int BasicOkCount
        {
            get { return BasicParsRes.Count(x => x.Value.Res == ReplyResult.OK); }
        }

        public int BasicTotalCount
        {
            get { return BasicParsRes.Count; }
        }

        /// <summary>
        /// UserPar user par param requested to be written
        /// Ok, all basic par returned OK
        /// DataMiss for UserPar that where not written as at least one basic par data was missing
        /// </summary>
        public List<Param> UserPars = new List<Param>();
        public List<Param> UserParsOk = new List<Param>();
        public List<Param> DataMissUserPars = new List<Param>();


        /// <summary>
        /// In case of overlapping user parameters, consider user par OK if one of it basic pars has OK
        /// </summary>
        public bool UserParsOkContains(ParamDesc desc)
        {
            // Name is unique
            string par_name = desc.FormatPathName();
            // Comparison is by path name, so distinct Param objects for the same parameter count
            // as one.
            return (UserParsOk.Exists(x => x.Desc.FormatPathName() == par_name));
        }


        /// <summary>
        /// DictWriteRes key= basic_par_number result=ReplyResult
        /// </summary>
        public Dictionary<ushort, WriteBasicParRes> BasicParsRes = new Dictionary<ushort, WriteBasicParRes>();
    }








    /// <summary>
    /// CHECK userParamList corresponds to the  description off all parameters of different targets and tables
    /// Check if data is missing
    /// Check if one basic part is used more than one for user par (tracking)
    /// Check if save par conf is required
    /// Return WriteParListRes
    /// OPTIONAL store target info that where written: otherwise for each UserPars re write targets value, because of ReadTargetPar will be refused/ not done
    /// </summary>
    public static WriteParListRes WriteParList(
        AppSettings set, Target.Network net, ComV3 mcom, List<Param> user_params, ComV3.ParamData[][][] out_par_data)
    {
        LOG.Info(String.Format("WriteParList: {0} user par to be written", user_params.Count));

        WriteParListRes ret = new WriteParListRes();
        // The caller's list is stored, not copied.
        ret.UserPars = user_params;
        foreach (var user_par in user_params)
        {
            var basic_numbers = user_par.Desc.GetNumbers();
            var table = user_par.Desc.Table;

            // Checking data length, just to be sure
            if (user_par.Data.Length != basic_numbers.Length)
                throw new Exception(
                    "WriteParList '" + user_par.Desc.FormatPathName() + "': number of basic par mismatch" +
                    String.Format("(data={0}, desc={1})", user_par.Data.Length, basic_numbers.Length));

            // Verify all data is available (not null)
            bool data_ok = true;
            int data_missing_n = 0;
            for (int i = 0; i < user_par.Data.Length; i++)
            {
                // Data missing shows as a null slot; data_missing_n is the slot index, not the
                // parameter number.
                if (user_par.Data[i] == null)
                {
                    data_missing_n = i;
                    data_ok = false;
                    break;
                }
            }
            if (!data_ok)
            {
                ret.DataMissUserPars.Add(user_par);
                LOG.Warning(String.Format("WriteParList '{0}': data missing P{1:d3}; par will be skipped", user_par.Desc.FormatPathName(), data_missing_n));
                continue;
            }

            // Should user save write par to FLASH
            bool save_user_par = UserParIsLast(user_params, user_par);


            // Write
            bool user_par_werror = false;
            bool user_par_ok = true;
            for (int d = 0; d < basic_numbers.Length; d++)
            {
                bool save_basic_par = save_user_par && d == basic_numbers.Length - 1;
                ushort basic_par_number = basic_numbers[d];

                // Write now!!!
                WriteBasicParRes res = WriteBasicPar(set, net, mcom, user_par.Desc, basic_par_number, user_par.Data[d].Value, save_basic_par);

                // Keyed by number alone, so the same number in another target or table overwrites
                // the earlier result.
                if (ret.BasicParsRes.ContainsKey(basic_par_number))
                    ret.BasicParsRes[basic_par_number] = res;
                else
                    ret.BasicParsRes.Add(basic_par_number, res);

                if (res.Error)
                {
                    user_par_werror = true;
                    // A timeout stops this parameter and, via the check after the loop, the whole
                    // list.
                    break;
                }

                // Tracking
                if (res.Res != ReplyResult.OK)
                    user_par_ok = false;

                // If stored correctly, write is now memory, so also to other target data (used to display param)
                if (out_par_data != null && res.Res == ReplyResult.OK)
                {
                    // Only the written value is taken; the entry keeps the target's Min, Max and Default.
                    out_par_data[user_par.Desc.TargetN][(int)table][basic_par_number].Value = user_par.Data[d].Value;
                    out_par_data[user_par.Desc.TargetN][(int)table][basic_par_number].Valid = true;
                }
            }
            if (user_par_werror)
                break;
            if (user_par_ok)
                ret.UserParsOk.Add(user_par);
        }

        if (ret.BasicError)
        {
            LOG.Error(String.Format("WriteParList: error during load; {0} basic_par written", ret.BasicOkCount));
        }
        else
        {
            if (ret.BasicTotalCount != ret.BasicOkCount)
                LOG.Warning(String.Format("WriteParList: {0}/{1} basic_par written", ret.BasicOkCount, ret.BasicTotalCount));
            else
                LOG.Info(String.Format("WriteParList: {0} basic par written", ret.BasicOkCount));

            if (ret.DataMissUserPars.Count > 0)
                LOG.Warning(String.Format("WriteParList: {0} user par skipped (no data), ", ret.DataMissUserPars.Count));
        }

        // result
        return ret;
    }

    /// <summary>
    /// Check next paramters in the list is not of same target/table
    /// Used to consider last written of a group to be saved
    /// </summary>
    private static bool UserParIsLast(List<Param> user_params, Param user_par)
    {
        // IndexOf finds the first occurrence; a duplicate entry gets the answer of the first one.
        var i = user_params.IndexOf(user_par);
        if (i == -1) // not found
            return false;

        bool is_last = true;
        for (int j = i + 1; j < user_params.Count; j++)
        {
            // Is the param with a greater index of the same target and table group?
            bool item_tg_same = user_params[j].Desc.TargetN == user_par.Desc.TargetN;
            bool item_ta_same = user_params[j].Desc.Table == user_par.Desc.Table;
            // WriteParList skips params with missing data, so they cannot carry the save flag
            bool item_data_ok = user_params[j].Data.All(x => x != null);
            if (item_tg_same && item_ta_same && item_data_ok)
            {
                is_last = false;
                break;
            }
        }

        return is_last;
    }


    #endregion





    #region BASIC_PAR


    /// <summary>
    /// Write parameter by number
    /// Obscures all possible low level errors
    /// Relation: in cfg_param_desc.h <-> in en_com_par_res.h <-> in com_cmd_par.c
    /// par_write_res="0" text="Success"
    /// par_write_res="1" text="Wrong user level" 
    /// par_write_res="2" text="Wrong arguments (host)" host side
    /// par_write_res="3" text="Cannot write as device is running"
    /// par_write_res="4" text="Target non volatile storage hw error"
    /// par_write_res="5" text="Parameter map error"
    /// par_write_res="6" text="Parameter not used"
    /// par_write_res="7" text="Parameter wrong number"
    /// par_write_res="8" text="Parameter wrong number readback"
    /// par_write_res="9" text="Parameter save was busy"
    /// par_write_res="10" text="Wrong value"
    /// par_write_res="100" text="Unknown error"
    /// par_write_res="200" text="Target timeout"(only host side)
    /// </summary>
    public static WriteBasicParRes WriteBasicPar(AppSettings set, Target.Network net, ComV3 com,
        ParamDesc desc, ushort number, uint value, bool save)
    {
        ReplyResult res;

        bool par32 = set.WorkingUse32bitPar;
        string target_name = net.Targets[desc.TargetN].Name;
        string log_msg, dialog_msg;

        // Prepare log string
        if (par32)
        {
            log_msg = String.Format("{0} - P{1:d3}=0x{2:x8}  ({3}): ", target_name, number, value, desc.FormatPathName());
        }
        else
        {
            // In 16-bit mode the upper bits are dropped before logging and writing.
            value = value & 0xffff;
            log_msg = String.Format("{0} - P{1:d3}=0x{2:x4}  ({3}): ", target_name, number, value, desc.FormatPathName());
        }

        // Simulate OK for offline targets
        if (!net.Targets[desc.TargetN].Connected)
        {
            // Offline targets report OK, so WriteParList also copies their values into
            // out_par_data.
            return new WriteBasicParRes(ReplyResult.OK, log_msg + "OFFLINE");
        }



        // Makes difference between 16bits and 32bits parameters
        if (par32)
        {
            res = net.Targets[desc.TargetN].Param32_WriteValue(com, number, value, save, desc.Table);
        }
        else
        {
            res = net.Targets[desc.TargetN].Param16_WriteValue(com, number, (ushort)value, save, desc.Table);
        }


        // Return if error, to optionally break
        if (res == ReplyResult.OK)
        {
            return new WriteBasicParRes(ReplyResult.OK, log_msg + (save ? "Write+save OK" : "Write OK"));
        }
        else if (res == ReplyResult.ERROR_PAR_NOT_USED)
        {
            // Log warning but does not warn user, normal for example when picking CAN CCM when quering PC_CCM par
            return new WriteBasicParRes(res, log_msg + " ignored (not used)");
        }
        else
        {
            dialog_msg = string.Format("Unable to write parameter {0}\r\nError={1}", desc.Name, res.ToString());
            // Found error to be write maybe due to format
            return new WriteBasicParRes(res,

                log_msg + String.Format(" Write error={0}", res.ToString()),

                 dialog_msg);
        }
    }

    #endregion





    #region PARAM_READ_WRITE_TOOLS


    /// <summary>
    /// Create an array of parameters according to all main form States
    /// i.g. CCM or FWD, range, mean, under the state they where at the moment, which can be for the user reviewed/modified parameters
    /// </summary>
    public static List<Param> CreateToParamListFromRoot(Target.Network net, ParamDescList[,] pars_desc, ComV3.ParamData[][][] pars_data, int lang)
    {
        List<Param> par_list = new List<Param>();

        // Loop all parameter states, and construct new Params with the user reviewed/modified parameters
        for (int n = 0; n < net.Targets.Length; n++)
        {
            foreach (ParamDesc desc in pars_desc[n, lang])
            {
                var par = new Param();
                par.Desc = desc;

                byte t = par.Desc.Table;
                var numbers = par.Desc.GetNumbers();

                par.Data = new ComV3.ParamData[numbers.Length];
                for (int i = 0; i < numbers.Length; i++)
                {
                    ushort par_n = numbers[i];
                    // Slots reference the shared data arrays, not copies; null entries stay null.
                    par.Data[i] = pars_data[n][t][par_n];
                }

                par_list.Add(par);
            }
        }

        return par_list;
    }






    #endregion






    #region TOOLS

    /// <summary>
    /// Build a list of params taking in account that the same parameter number, i.g. a graph can appear more than one
    /// </summary>
    public static List<ushort>[][] GetParamIdx(ParamDescList[,] par_desc, List<Param> par_list, int ntargets)
    {
        var par_idx = new List<ushort>[ntargets][];

        // Fill [targets][tables]
        for (int tr = 0; tr < ntargets; tr++)
        {
            // Table count is taken from language column 0 for every target.
            uint table_n = par_desc[tr, 0].GetTableN();
            par_idx[tr] = new List<ushort>[table_n];

            // Prepare 
            for (uint table_i = 0; table_i < table_n; table_i++)
                par_idx[tr][table_i] = new List<ushort>();
        }

        foreach (var par in par_list)
        {
            // A number shared by several parameters is added more than once and stays duplicated
            // after sorting.
            par_idx[par.Desc.TargetN][par.Desc.Table].AddRange(par.Desc.GetNumbers());
        }

        for (int tr = 0; tr < ntargets; tr++)
        {
            for (int ta = 0; ta < par_idx[tr].Length; ta++)
                par_idx[tr][ta].Sort();
        }

        return par_idx;
    }


    #endregion
}
