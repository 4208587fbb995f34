/*
 * Wraps two native entry points of SEGDiagnostics.dll: Attach passes the shared application data
 * folder as the dump folder argument, and Detach calls the matching detach function, each
 * returning its boolean result.
 */
using System.Runtime.InteropServices;

namespace GARRETRA.EG.JalraLin
{
    class CrashHandler
    {
        [DllImport("SEGDiagnostics.dll")]
        static extern bool AttachHandler([MarshalAs(UnmanagedType.LPWStr)]string pszDumpFolder);

        [DllImport("SEGDiagnostics.dll")]
        static extern bool DetachHandler();

        internal static bool Attach()
        {
            return AttachHandler(GARRETRA.Shared.SharedEnvironment.ApplicationDataFolder);
        }

        internal static bool Detach()
        {
            return DetachHandler();
        }
    }
}
