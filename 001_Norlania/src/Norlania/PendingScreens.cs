// TEMPORARY build scaffolding, not a part of the program: the screens whose own issue has not
// landed yet, with only the members that MainForm2 names, so that the main window and the screens
// that have landed build together. Each issue deletes its class here when the real one comes in.
using System;
using System.Collections.Generic;

namespace Norlania
{
    public class DataViewer2 : Viewer2
    {
        public DataViewer2(MainForm2 root) : base(root) { throw new NotImplementedException(); }
        public bool IsDetached;
        public string FullFileName;
        public static DataViewer2 CreateFromModel(MainForm2 root, DataViewerModel m) { throw new NotImplementedException(); }
        public bool IsLogging() { throw new NotImplementedException(); }
        public void LogConnect() { throw new NotImplementedException(); }
        public void LogDisconnect() { throw new NotImplementedException(); }
        public bool TraceInProgress() { throw new NotImplementedException(); }
        public bool IsModified() { throw new NotImplementedException(); }
        public void StopLogToCsv() { throw new NotImplementedException(); }
        public bool Save() { throw new NotImplementedException(); }
    }

    public class DataListViewer2 : Viewer2
    {
        public DataListViewer2(MainForm2 root, List<DataViewer2> l) : base(root) { throw new NotImplementedException(); }
    }


    public class PanelViewer2 : Viewer2
    {
        public PanelViewer2(MainForm2 root, string source, bool par_on_click) : base(root) { throw new NotImplementedException(); }
    }

}
