using System.IO;
using System.Windows.Forms;
using System.Linq;
using Console;
using Console.Shared;
using Xunit;

namespace AutomationPanel.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensTheDefaultLayoutAndItsTimerUpdatesThePanels()
        {
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    TestSupport.Pump();
                    LayoutForm lf = main.Layouts.Single();
                    Assert.Equal("Engine", lf.FileName);
                    Assert.Equal(2, lf.Panels.Count);

                    RDB.RDBGetHandleWriteDouble("voEngineSpeed", 1234);
                    main.UpdateLayouts();
                    Label tile = lf.Panels[0].Panel.Controls[0].Controls.OfType<Label>().First();
                    Assert.Contains("1234 rpm", tile.Text);
                }
            });
        }
    }
}
