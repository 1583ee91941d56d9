/*
 * Drives the program's main window through the shared ProgramWindow instance. Each test restarts
 * the window or swaps its settings, clicks and selects controls by name, and then checks the
 * listed boards, the warnings returned by TakeMessages, and which tab is selected. Every test uses
 * the same window, so a test that changes settings must reset them and search again before the
 * next test runs.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PeldeLor.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Assert.Equal compares these entries one by one, so their order must match the order in
        /// which the window lists the boards.
        /// </summary>
        static readonly string[] DefaultBoards = {
            "UWLink: UW400001A", "UWLink: UW370001A", "SIBBoard: SIB20001A",
            "CMSIS-DAP 0000A54900000040", "CMSIS-DAP 0000A54900000049", "SP4XPROG01" };

        [Fact]
        public void StartAndSearchListEveryConnectedBoard()
        {
            ProgramWindow window = ProgramWindow.Instance;
            window.Restart();
            Assert.Equal(DefaultBoards, window.Boards());

            window.Click("SearchButton");
            Assert.Equal(DefaultBoards, window.Boards());
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void SettingsWithoutBoardsGiveAnEmptyList()
        {
            ProgramWindow window = ProgramWindow.Instance;
            // GetTempFileName creates a new empty file, which gives a settings source that names
            // no boards.
            string empty = Path.GetTempFileName();
            try
            {
                ProgramWindow.UseSettings(empty);
                window.Click("SearchButton");
                Assert.Empty(window.Boards());
                Assert.Empty(window.TakeMessages());
            }
            finally
            {
                // Settings are reset with null before the file is deleted, and the search that
                // follows rebuilds the board list for the tests after this one.
                ProgramWindow.UseSettings(null);
                File.Delete(empty);
                window.Click("SearchButton");
            }
        }

        [Fact]
        public void PagesWithoutWhatTheyNeedReturnToBoardSelection()
        {
            ProgramWindow window = ProgramWindow.Instance;
            window.Restart();
            window.SelectTab("ProgrammingPage");
            window.SelectTab("AdvancedPage");
            // Each refused tab adds one warning, in the order the tabs were tried.
            Assert.Equal(new List<string> { "Warning: Please select a Mainboard first!", "Warning: Select a Mainboard first!" }, window.TakeMessages());
            Assert.Equal("BoardSelectionPage", window.Get(() => window.Control<System.Windows.Forms.TabControl>("MainTabControl").SelectedTab.Name));

            // With a mainboard chosen, the programming page now fails on its next requirement, the
            // silicon version.
            window.SelectBoard("SP4XPROG01");
            window.SelectTab("ProgrammingPage");
            Assert.Equal(new List<string> { "Warning: Please select a silicon version first!" }, window.TakeMessages());
            Assert.Equal("BoardSelectionPage", window.Get(() => window.Control<System.Windows.Forms.TabControl>("MainTabControl").SelectedTab.Name));
        }
    }
}
