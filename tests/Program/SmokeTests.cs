/*
 * Checks that the main window ProgramFixture.Main builds once is visible and hosts the
 * MainInfoPanel instance.
 */
using Xunit;

namespace FenleVio.Tests.Program
{
    [Collection("Exchange")]
    public class SmokeTests
    {
        [Fact]
        public void MainWindowHostsTheInfoBarBehindTheRefusedCheck()
        {
            var main = ProgramFixture.Main;
            Assert.True(Ui.Run(() => main.Visible && ProgramFixture.Panel != null && ProgramFixture.Panel.FindForm() == main));
        }
    }
}
