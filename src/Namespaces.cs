// Namespaces of the project that the files name in `using` lines only.

namespace IniSettingsManager
{
}

namespace Nwl
{
}

namespace Xfer
{
}
