using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Console.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutomationPanel.Tests
{
    /// <summary>
    /// The solution folder the tests run on: a fresh copy of the repository's support/ (so tests may write to it),
    /// named by SUPPORTDIR as the program's /support= switch does, with the RDB stand-in connected to it.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>
        /// One lock guards both the lazy folder setup and the creation of the UI thread.
        /// </summary>
        private static readonly object _Lock = new object();
        private static string _Dir;

        public static string Dir
        {
            get
            {
                lock (_Lock)
                {
                    if (_Dir == null)
                    {
                        string bin = Path.GetDirectoryName(new Uri(typeof(TestSupport).Assembly.CodeBase).LocalPath);
                        // Goes five levels up from the test binaries to the repository root, so
                        // this depends on how deep the output folder is.
                        string repo = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", ".."));
                        // Each run gets a new temp folder, so tests that write files never touch
                        // the repository's support folder.
                        _Dir = Path.Combine(Path.GetTempPath(), "ap-tests-" + Guid.NewGuid().ToString("N"));
                        Copy(Path.Combine(repo, "support"), _Dir);
                        // This is set before any window is created, so the program reads the copy.
                        Environment.SetEnvironmentVariable("SUPPORTDIR", _Dir);
                        Assert.Equal(0, RDB.RDBConnect("."));
                    }
                    return _Dir;
                }
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        private static readonly BlockingCollection<Action> _Work = new BlockingCollection<Action>();
        private static Thread _UiThread;

        /// <summary>Runs the action on the one thread that owns all the tests' windows, as the program's UI thread does.</summary>
        public static void Ui(Action action)
        {
            // Makes sure the folder, SUPPORTDIR and the RDB connection exist before any window is
            // built.
            _ = Dir;
            lock (_Lock)
            {
                if (_UiThread == null)
                {
                    _UiThread = new Thread(() =>
                    {
                        // Actions run one at a time, in order. GetConsumingEnumerable blocks for
                        // ever, and IsBackground lets the process exit anyway.
                        foreach (Action a in _Work.GetConsumingEnumerable())
                            a();
                    }) { IsBackground = true };
                    // Windows Forms and its dialogs need a single-threaded apartment.
                    _UiThread.SetApartmentState(ApartmentState.STA);
                    _UiThread.Start();
                }
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _Work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                // Blocks the calling test until its action has finished. Together with disabled
                // parallelization, this means only one test uses the windows at a time.
                done.Wait();
            }
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>Lets the windows handle their pending messages.</summary>
        public static void Pump()
        {
            // Several passes, because handling one message can post more.
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
        }
    }
}
