// Namespaces of the project that MainForm2 and DebugTerminal name in `using` lines only; no type
// is declared in them. Names that classes use inside namespace Norlania
// (Target, Network, Symbol, UpdateDialog, HilViewer) are not declared here: a namespace of that
// name would hide them.

namespace Norlania.DataViewer
{
}

namespace Norlania.ParamEditor
{
}

namespace Norlania.PasswordDialog
{
}

namespace Norlania.PropertyList
{
}

namespace Norlania.Log
{
}

namespace Norlania.WebServices
{
}

namespace Norlania.Pdf
{
}

// Viewer2 imports the members of these two with `using static`; it uses none of them.
namespace BurnSysTools
{
    static class SysColors
    {
    }

    static class LogContext2
    {
    }
}
