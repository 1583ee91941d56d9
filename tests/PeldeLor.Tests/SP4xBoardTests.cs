/*
 * Tests that drive the shared ProgramWindow instance against the SP4XPROG01 board from the default
 * settings. Each test restarts the window, selects the board, its silicon and code address, opens
 * a tab, then checks control texts, the options tree, saved readouts and the queued messages.
 * Intel-HEX input is built from HexRecord lines joined by HexFile into a file that Program always
 * deletes afterwards. Tests that lock the chip or load other settings restore the defaults in a
 * finally block, so the tests after them find an unlocked board again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PeldeLor.Tests
{
    /// <summary>
    /// The SP4x programming board of the default settings (SP4XPROG01, an SP40 with silicon C13,
    /// code address 0xC000) run from the window through SP4xProgBoard.
    /// </summary>
    public class SP4xBoardTests
    {
        /// <summary>
        /// Sixteen bytes 0xA0 to 0xAF fill exactly one 16-byte record, so the readout at 0xC000 can
        /// be matched against a single HexRecord line.
        /// </summary>
        static readonly byte[] Code = Enumerable.Range(0, 16).Select(i => (byte)(0xA0 + i)).ToArray();
        /// <summary>
        /// Sixteen bytes 0x50 to 0x5F, which the tests write at 0xF300 in the user-config sector.
        /// </summary>
        static readonly byte[] Config = Enumerable.Range(0, 16).Select(i => (byte)(0x50 + i)).ToArray();

        /// <summary>
        /// Selects the board, its only silicon version and code address, then the page.
        /// </summary>
        static ProgramWindow Select(string page)
        {
            // Restart runs before any selection, so the board, silicon and code address are chosen
            // on a freshly started window.
            ProgramWindow window = ProgramWindow.Instance;
            window.Restart();
            window.SelectBoard("SP4XPROG01");
            window.SelectCombo("SiliconComboBox", "C13");
            window.SelectCombo("CodeAdressComboBox", "0xC000");
            window.SelectTab(page);
            return window;
        }

        /// <summary>
        /// An Intel-HEX file with the bytes at the address, in 16-byte records.
        /// </summary>
        static string HexFile(params (int Adress, byte[] Data)[] blocks)
        {
            // Each block is split into records of at most 16 bytes. For example, a 20-byte block
            // at 0xC000 gives a 16-byte record at 0xC000 and a 4-byte record at 0xC010.
            List<string> lines = new List<string>();
            foreach (var block in blocks)
                for (int i = 0; i < block.Data.Length; i += 16)
                    lines.Add(ProgramWindow.HexRecord(block.Adress + i, 0, block.Data.Skip(i).Take(16).ToArray()));
            // HexFile returns the path of a file on disk, and Program deletes that file after use.
            return ProgramWindow.HexFile(lines.ToArray());
        }

        /// <summary>
        /// The finally block deletes the hex file even when programming throws, so every test
        /// leaves no file behind.
        /// </summary>
        static void Program(ProgramWindow window, string hexFile)
        {
            // Errors do not surface here; they are read back through TakeMessages and
            // ProgStatusLabel.
            try { window.Program(hexFile); }
            finally { File.Delete(hexFile); }
        }

        [Fact]
        public void SelectingTheBoardOffersItsInformationDeviceAndChoices()
        {
            ProgramWindow window = ProgramWindow.Instance;
            window.Restart();
            // The board is selected without the Select helper, so the combos still hold their
            // offered items unchosen.
            window.SelectBoard("SP4XPROG01");

            Assert.Equal("SP4XPROG01", window.Info("MainboardInfoGrid", "BoardSerialNumber"));
            Assert.Equal("SP40", window.Info("SubboardInfoGrid", "ID"));
            Assert.Equal("SP40", window.Text("DeviceLabel"));
            // Each combo offers exactly one item, which is why Select can always pick "C13" and
            // "0xC000".
            Assert.Equal(new[] { "C13" }, window.Get(() => window.Control<ComboBox>("SiliconComboBox").Items.Cast<string>().ToArray()));
            Assert.Equal(new[] { "0xC000" }, window.Get(() => window.Control<ComboBox>("CodeAdressComboBox").Items.Cast<string>().ToArray()));
            // In WinForms button text, "&&" displays a single ampersand.
            Assert.Equal(new List<string> { "Read ID && product code", "Set normal mode", "Read code flash", "Read user-config sector",
                "Read BRIRARA-config sector", "Measure acceleration", "Measure pressure", "Measure temperature", "Measure supply voltage" },
                window.FeatureButtons());
            // TakeMessages returns the queued messages; an empty list means the step raised no
            // error.
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void OptionsTreeFollowsItsRules()
        {
            ProgramWindow window = Select("ProgrammingPage");
            Assert.Equal(new[] { "Program Flash", "Erase Flash", "Set Lock", "Verify Flash", "Run after Download (Normal Mode)" },
                window.Get(() => window.Control<TreeView>("OptionsTreeView").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
            Assert.True(window.Option("Erase Flash->Code Sector").Checked);
            Assert.False(window.Option("Erase Flash->User Config Sector").Checked);

            // Locking the user-config sector also checks the code-sector lock.
            window.Check("Set Lock->User Config Sector", true);
            Assert.True(window.Option("Set Lock->Code Sector").Checked);
            // The rule also runs the other way: unlocking the code sector clears the user-config
            // lock.
            window.Check("Set Lock->Code Sector", false);
            Assert.False(window.Option("Set Lock->User Config Sector").Checked);

            // Unchecking the only checked child also unchecks the parent node.
            window.Check("Erase Flash->Code Sector", false);
            Assert.False(window.Option("Erase Flash").Checked);
            // Checking the parent checks all of its children, including the user-config sector
            // that was off by default.
            window.Check("Erase Flash", true);
            Assert.True(window.Option("Erase Flash->Code Sector").Checked);
            Assert.True(window.Option("Erase Flash->User Config Sector").Checked);
        }

        [Fact]
        public void ReadIDAndProductCode()
        {
            ProgramWindow window = Select("AdvancedPage");
            window.Click("Read ID && product code");
            Assert.Equal("0x40006206", window.Text("SensorIDTextBox"));
            Assert.Equal("0x4001", window.Text("ProductCodeTextBox"));
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void ProgrammingAFileWritesAndVerifiesIt()
        {
            ProgramWindow window = Select("ProgrammingPage");
            // The file also writes at 0xF300, so the user-config sector must be set for erase.
            // Without it the run is refused, as CodeWithoutItsEraseOptionIsRefused shows for the
            // code sector.
            window.Check("Erase Flash->User Config Sector", true);
            Program(window, HexFile((0xC000, Code), (0xF300, Config)));
            Assert.Empty(window.TakeMessages());
            Assert.Equal("Verification successful", window.Text("ProgStatusLabel"));

            // The second run verifies by CRC instead of reading back, and writes only the code
            // block.
            window.Check("Verify Flash->Use CRC-method instead of read-back", true);
            Program(window, HexFile((0xC000, Code)));
            Assert.Equal("Verification successful", window.Text("ProgStatusLabel"));
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void ReadOutsReturnTheSectors()
        {
            ProgramWindow window = Select("ProgrammingPage");
            window.Check("Erase Flash->User Config Sector", true);
            Program(window, HexFile((0xC000, Code), (0xF300, Config)));

            window.SelectTab("AdvancedPage");
            window.Click("Read code flash");
            // A successful read enables saving the readout.
            Assert.True(window.Get(() => window.Control<Button>("SaveReadoutButton").Enabled));
            Assert.Contains(ProgramWindow.HexRecord(0xC000, 0, Code), window.SaveReadout());
            window.Click("Read user-config sector");
            Assert.Contains(ProgramWindow.HexRecord(0xF300, 0, Config), window.SaveReadout());
            window.Click("Read BRIRARA-config sector");
            string[] brirara = window.SaveReadout(); // the silicon version and chip name the board selection read
            // The 16-byte record at 0xB060 holds 0x0C and 0x13 followed by fourteen zero bytes.
            Assert.Contains(ProgramWindow.HexRecord(0xB060, 0, new byte[] { 0x0C, 0x13 }.Concat(new byte[14]).ToArray()), brirara);
            Assert.Contains(ProgramWindow.HexRecord(0xB3E0, 0, Encoding.ASCII.GetBytes("SP40")), brirara);
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void SavedReadOutHoldsTheProgrammedBytes()
        {
            ProgramWindow window = Select("ProgrammingPage");
            Program(window, HexFile((0xC000, Code)));
            window.SelectTab("AdvancedPage");
            window.Click("Read code flash");
            string[] saved = window.SaveReadout();
            Assert.Equal(ProgramWindow.HexRecord(0xC000, 0, Code), saved[0]);
            // ":00000001FF" is the Intel-HEX end-of-file record, so the saved readout ends like
            // any hex file.
            Assert.Equal(":00000001FF", saved.Last());
            // Saving the readout disables the button again until the next read.
            Assert.False(window.Get(() => window.Control<Button>("SaveReadoutButton").Enabled));
        }

        [Fact]
        public void AnUncheckedEraseFlashErasesNothing()
        {
            ProgramWindow window = Select("ProgrammingPage");
            Program(window, HexFile((0xC000, Code)));
            // With Program Flash and Erase Flash both off, the second run neither writes nor
            // erases.
            window.Check("Program Flash", false);
            window.Check("Erase Flash", false);
            // Unchecking the parent leaves this child checked.
            Assert.True(window.Option("Erase Flash->Code Sector").Checked);
            Program(window, HexFile((0xC000, Code)));
            window.SelectTab("AdvancedPage");
            window.Click("Read code flash");
            // The code is still there afterwards, which shows that the unchecked parent decides
            // and not its checked child.
            Assert.Equal(ProgramWindow.HexRecord(0xC000, 0, Code), window.SaveReadout()[0]);
        }

        [Fact]
        public void SetNormalModeGivesItsStatus()
        {
            ProgramWindow window = Select("AdvancedPage");
            window.Click("Set normal mode");
            Assert.Empty(window.TakeMessages());
            // This status goes to the window's status strip, not to ProgStatusLabel.
            Assert.Equal("Device set to Normal-Mode", window.Get(() => window.Control<ToolStripStatusLabel>("StatusLabel").Text));
        }

        [Fact]
        public void MeasurementsShowTheRawValuesOfTheSettings()
        {
            ProgramWindow window = Select("AdvancedPage");
            window.Click("Measure acceleration");
            // Each measurement shows three raw values from the default settings: the same value
            // twice, then 0.
            Assert.Equal("g (raw): 1230, 1230, 0", window.Text("MeasurementTextBox"));
            window.Click("Measure pressure");
            Assert.Equal("kPa (raw): 2480, 2480, 0", window.Text("MeasurementTextBox"));
            window.Click("Measure temperature");
            Assert.Equal("°C (raw): 810, 810, 0", window.Text("MeasurementTextBox"));
            window.Click("Measure supply voltage");
            Assert.Equal("mV (raw): 3040, 3040, 0", window.Text("MeasurementTextBox"));
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void CodeWithoutItsEraseOptionIsRefused()
        {
            ProgramWindow window = Select("ProgrammingPage");
            window.Check("Erase Flash->User Config Sector", true);
            // The code sector is left out of the erase while the file writes at 0xC000, so the run
            // is refused.
            window.Check("Erase Flash->Code Sector", false);
            Program(window, HexFile((0xC000, Code)));
            Assert.Equal(new List<string> { "Error: Operation ended with error: Code sector shall be written, but erase Flash Option is disabled for this sector!" }, window.TakeMessages());
            Assert.Equal("Programming not successful", window.Text("ProgStatusLabel"));
        }

        [Fact]
        public void ALockedChipFailsTheCheckErasedOfTheNextProgramming()
        {
            ProgramWindow window = Select("ProgrammingPage");
            try
            {
                // Locking changes the chip for later runs, so the finally block must reset the
                // settings even if an assertion fails.
                window.Check("Set Lock", true);
                Program(window, HexFile((0xC000, Code)));
                Assert.Equal("Verification successful", window.Text("ProgStatusLabel"));

                // The same file programmed again now fails its check-erased step.
                Program(window, HexFile((0xC000, Code)));
                Assert.Equal(new List<string> { "Error: Operation ended with error: Check erased failed (status = 0x0008!" }, window.TakeMessages());
                Assert.Equal("Programming not successful", window.Text("ProgStatusLabel"));
            }
            finally
            {
                // Loading the default settings and searching again gives the next tests an
                // unlocked chip.
                ProgramWindow.UseSettings(null); // an unlocked chip again
                window.Click("SearchButton");
            }
        }

        [Fact]
        public void AReplyWithAWrongCRCEndsInTheBoardsError()
        {
            string settings = Path.GetTempFileName();
            // This settings file describes the same board but adds a bad_crc entry. Under it, the
            // ReadID exchange fails.
            File.WriteAllLines(settings, new[] { "[board]", "kind = sp4x", "serial = SP4XPROG01", "sensor = sp40", "bad_crc = AC" });
            try
            {
                ProgramWindow.UseSettings(settings);
                ProgramWindow window = Select("AdvancedPage");
                window.Click("Read ID && product code");
                Assert.Equal(new List<string> { "Error: Operation ended with error: Could not send ReadID-command!" }, window.TakeMessages());
                // After the failed read the sensor ID box stays empty.
                Assert.Equal("", window.Text("SensorIDTextBox"));
            }
            finally
            {
                ProgramWindow.UseSettings(null);
                File.Delete(settings);
                // The window variable is scoped to the try block, so the search goes through
                // Instance.
                ProgramWindow.Instance.Click("SearchButton");
            }
        }
    }
}
