/*
 * Starts a second copy of this program's own assembly as a separate process to edit one file, and
 * keeps that process and the file's path in static state that other code reads through FilePath. A
 * repeat call for the same path while that editor is still running does nothing. The Exited
 * handler clears the state only if it still belongs to the process that ended.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Console.Shared
{
    /// <summary>
    /// The layout file open in the layout editor: EditFile starts this program in design mode
    /// ("&lt;path&gt;" /design) and FilePath names that file until the editor process ends.
    /// </summary>
    public static class SolutionBuilderLock
    {
        private static Process _Editor;

        public static string FilePath { get; private set; }

        public static void EditFile(Form owner, string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            if (_Editor != null && !_Editor.HasExited && path.Equals(FilePath, StringComparison.OrdinalIgnoreCase))
                return;

            string exe = typeof(SolutionBuilderLock).Assembly.Location;
            string args = "\"" + path + "\" /design";
            // The Mono.Runtime type exists only under Mono, so there the assembly path is handed
            // to the mono executable instead of being run directly.
            ProcessStartInfo psi = Type.GetType("Mono.Runtime") != null
                ? new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
                : new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["SUPPORTDIR"] = INI.SupportDir;
            Process p = new Process { StartInfo = psi, EnableRaisingEvents = true };
            p.Exited += (s, e) =>
            {
                // A later call may already have replaced _Editor with a newer process, and this
                // check keeps that newer state from being cleared.
                if (_Editor == p)
                {
                    _Editor = null;
                    FilePath = null;
                }
                p.Dispose();
            };
            _Editor = p;
            FilePath = path;
            try
            {
                p.Start();
            }
            catch (Exception x)
            {
                _Editor = null;
                FilePath = null;
                p.Dispose();
                MessageBox.Show(owner, x.Message, AppInfo.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
