/*
 * Starts the program: reads the command-line switches, loads the settings file and then runs
 * either a console text server, a TCP server or the main window. Switches are found anywhere in
 * args; the first argument ending in .ini or .zni is taken as the settings path. A settings load
 * failure is shown on the console in server modes and in a message box otherwise, with exit code
 * 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Norlania.Server;

namespace Norlania
{
    /// <summary>
    /// The start: Norlania.exe [settings.ini] [com_debug] [sym_debug] [server | tcp_server PORT].
    /// The settings file defaults to Application.ini beside the exe; "server" runs the text server on
    /// standard input and "tcp_server PORT" the one on 127.0.0.1:PORT instead of the window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool com_debug = args.Contains("com_debug");
            bool sym_debug = args.Contains("sym_debug");
            int srv = Array.IndexOf(args, "server"), tcp = Array.IndexOf(args, "tcp_server");
            string path = args.FirstOrDefault(a => a.EndsWith(".ini", StringComparison.OrdinalIgnoreCase) || a.EndsWith(".zni", StringComparison.OrdinalIgnoreCase))
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Application.ini");

            AppSettings AppSet;
            try
            {
                AppSet = new AppSettings(path);
            }
            catch (Exception ex)
            {
                // In server modes there may be no one to close a message box, so the error goes to
                // standard error instead.
                if (srv >= 0 || tcp >= 0) Console.Error.WriteLine(path + ": " + ex.Message);
                else MessageBox.Show(ex.Message, path, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.ExitCode = 1;
                return;
            }
            // Later relative paths, such as the CAN channel's dump file, resolve against the
            // settings' start path.
            Directory.SetCurrentDirectory(AppSet.StartPath);

            // "server" is checked first, so it wins if both server switches are given.
            if (srv >= 0) { new MainServer(AppSet, com_debug).Execute(); return; }
            // The port must be the argument right after "tcp_server"; a missing or non-numeric one
            // makes the indexing or ushort.Parse throw.
            if (tcp >= 0) { new MainTcpServer(AppSet, com_debug, ushort.Parse(args[tcp + 1])).Execute(); return; }

            if (AppSet.ProjectEnableCrashReport)
            {
                // The mode must be set before any window is created; it routes UI-thread
                // exceptions to ThreadException instead of the default error dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += (s, e) => DebugTerminal.SaveExceptionToLogFile(DateTime.Now, e.Exception.GetType().ToString(), e.Exception.Message, e.Exception.StackTrace, e.Exception.ToString(), com_debug);
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm2(AppSet, com_debug, sym_debug));
        }
    }
}
