/*
 * Builds the main form's parameter model entirely in the constructor. For each target and project
 * language it loads a parameter description list, registers that list's parameter groups in a
 * per-language dictionary keyed by path, and finally allocates the parameter value arrays.
 * Descriptions are stored in Desc[target, language], groups in LockedPath[language], and values in
 * Datas[target][table][ParN], sized from the largest ParN found across all languages. A missing
 * file name only yields an empty description and clears DescValid, but a named file that is
 * missing or unreadable aborts construction with an exception.
 */
using System;

namespace Norlania
{
    // Manages parameter descriptions and parameter data for the main form
    public class MainFormParamManager
    {
        /// <summary>
        ///  Parameter Description    per Target and per Language Desc[TargetNo, LangNo]
        /// </summary>
        public ParamDescList[,] Desc;
        /// <summary>
        /// Flag that all needed Desc are valid.
        /// </summary>
        public bool DescValid;
        /// <summary>
        /// Parameter Groups per Language  
        /// </summary>
        public ParamGroupDict[] LockedPath;

        /// <summary>
        /// Parameter Data per Target
        /// </summary>
        public Norlania.Com.ComV3.ParamData[][][] Datas; //indexed by TargetN->TableID with ParN count
        private AppSettings AppSet;
        private Target.Network Net;

        /// <summary>
        /// AppSet.Targets is indexed with the same t as Net.Targets, so it needs at least as many
        /// entries. ParamFileName and ParamFileCrypted are indexed per language.
        /// </summary>
        public MainFormParamManager(AppSettings set, Target.Network net)
        {
            AppSet = set;
            Net = net;
            Desc = new ParamDescList[Net.Targets.Length, AppSet.ProjectLanguages.Length];
            LockedPath = new ParamGroupDict[AppSet.ProjectLanguages.Length];
            for (int l = 0; l < AppSet.ProjectLanguages.Length; l++)
            {
                LockedPath[l] = new ParamGroupDict();
            }
            // Starts out true and is cleared as soon as any target/language pair has no
            // description file.
            DescValid = true;

            for (int t = 0; t < Net.Targets.Length; t++)
            {

                // Load parameters for each language
                string[] fn_list = AppSet.Targets[t].ParamFileName;
                bool[] par_crypted = AppSet.Targets[t].ParamFileCrypted;
                for (int l = 0; l < AppSet.ProjectLanguages.Length; l++)
                {
                    // A null list affects every language of this target, each of which then gets
                    // an empty description.
                    if (fn_list == null || String.IsNullOrEmpty(fn_list[l]))
                    {
                        // empty desc but no error
                        LOG.Info("No parameter desc for target '" + Net.Targets[t].Name + "'");
                        Desc[t, l] = new ParamDescList();
                        DescValid = false;
                        continue;
                    }
                    // File names are resolved relative to AppSet.StartPath.
                    string local_name = System.IO.Path.Combine(AppSet.StartPath, fn_list[l]);
                    if (!System.IO.File.Exists(local_name))
                    {
                        throw new System.Exception("Unable to find parameter file\r\n'" + local_name + "'"
                            + "\r\n" + "\r\n" + "Please check installation package");
                    }

                    try
                    {
                        Desc[t, l] = new ParamDescList(local_name, t, AppSet.WorkingUse32bitPar, par_crypted[l]);
                    }
                    catch (System.Exception e)
                    {
                        // The caught exception is kept as InnerException, and its message is
                        // embedded in the new one.
                        throw new System.Exception("Unable to open parameter file" + "\r\n"
                            + "\r\n" + e.Message
                            + "\r\n" + "\r\n" + "Please check installation package", e);
                    }
                    // register parameter groups
                    // avoid 'Locked' duplicate
                    foreach (ParamGroupDesc pgdesc in Desc[t, l].GetGroupList())
                    {
                        string path = pgdesc.FormatPath(false);
                        // A group counts as locked exactly when it has a non-empty password.
                        bool isLocked = true;
                        if (String.IsNullOrEmpty(pgdesc.Password))
                        {
                            isLocked = false;
                        }
                        ParamGroupData pgdata = new ParamGroupData();
                        pgdata.Locked = isLocked;
                        // Every group starts hidden, whether or not it is locked.
                        pgdata.Visible = false; // хотим, чтобы по умолчанию были скрыты все закрытые группы
                        pgdata.Desc = pgdesc;
                        pgdata.TargetN = t;
                        // Groups from every target share one dictionary per language, keyed by the
                        // formatted path.
                        LockedPath[l].Add(path, pgdata);
                    }
                    LOG.Info("ParDesc '" + local_name + "' loaded");
                } // for l
            } // for t

            Datas = new Norlania.Com.ComV3.ParamData[Net.Targets.Length][][];
            for (int t = 0; t < Net.Targets.Length; t++)
            {
                // The table count comes from language 0 only; the other languages are consulted
                // only to size the ParN arrays.
                uint tablen = Desc[t, 0].GetTableN();
                Datas[t] = new Norlania.Com.ComV3.ParamData[tablen][];
                for (byte table = 0; table < tablen; table++)
                {
                    //max ParN
                    uint maxparn = 0;
                    for (int l = 0; l < AppSet.ProjectLanguages.Length; l++)
                    {
                        uint nl = Desc[t, l].FindMaxParN(table);
                        if (nl > maxparn) maxparn = nl;
                    }
                    // One slot more than the largest ParN, so values can be indexed by ParN
                    // directly; a maximum of 9 gives 10 entries, numbered 0–9.
                    uint size = maxparn + 1;
                    Datas[t][table] = new Norlania.Com.ComV3.ParamData[size];
                    for (int i = 0; i < size; i++)
                    {
                        // Every slot is pre-filled, so no entry is ever null, and each value's
                        // format flags come from the working settings.
                        Datas[t][table][i] = new Norlania.Com.ComV3.ParamData(AppSet.WorkingUse32bitPar, AppSet.WorkingUseExtUl);
                    } // for i
                }//for table
            } // for t
        }//ctor

    }//class

}
