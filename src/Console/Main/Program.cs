/*
 * Parses the command line into a design-mode flag, a support folder and a '|'-joined list of
 * layouts, then reads settings, connects to the RDB and runs the main window until it closes.
 * After the window closes, it passes automated properties to LeakCheck and writes the performance
 * log.
 */
using System;
using System.Windows.Forms;
using Console.Shared;

namespace Console
{
    static class Program
    {
        /// <summary>
        /// AutomationPanel [layout name or file ...] [/design] [/support=folder]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string layout = null;
            foreach (string arg in args)
            {
                // Case-insensitive switches. "/support=" sets SUPPORTDIR to the text after its
                // nine characters. Any other argument is a layout, so the arguments "a" and "b"
                // give "a|b", which frmMain splits again.
                if (arg.Equals("/design", StringComparison.OrdinalIgnoreCase) || arg.Equals("-design", StringComparison.OrdinalIgnoreCase))
                    AppInfo.DesignMode = true;
                else if (arg.StartsWith("/support=", StringComparison.OrdinalIgnoreCase))
                    Environment.SetEnvironmentVariable("SUPPORTDIR", arg.Substring(9));
                else
                    layout = layout == null ? arg : layout + "|" + arg;
            }
            AppInfo.PerfLogEnabled = INI.ReadBOOL("PerfLog", false);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string machine = INI.Read("RDBMachineName", ".", "");
            // A nonzero result counts as failure: the error box shows, but the main window still
            // opens.
            if (RDB.RDBConnect(machine) != 0)
                MessageBox.Show(string.Format("Could not connect to the RDB on '{0}' (solution folder {1}).", machine, INI.SupportDir), AppInfo.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);

            Application.Run(new frmMain(layout));
            AutomatedProperties.LeakCheck(new MsgLog());
            PerfLog.Write();
        }
    }
}
