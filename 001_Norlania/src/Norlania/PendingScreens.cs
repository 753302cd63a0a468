// TEMPORARY build scaffolding, not a part of the program: the screens whose own issue has not
// landed yet, with only the members that MainForm2 names, so that the main window and the screens
// that have landed build together. Each issue deletes its class here when the real one comes in.
using System;
using System.Collections.Generic;

namespace Norlania
{
    public class PanelViewer2 : Viewer2
    {
        public PanelViewer2(MainForm2 root, string source, bool par_on_click) : base(root) { throw new NotImplementedException(); }
    }

}
