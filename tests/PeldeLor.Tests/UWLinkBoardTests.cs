/*
 * Drives the program's window through the UWLink mainboard's two board classes and checks what
 * each one reads, writes and refuses. Every test gets the single shared ProgramWindow through
 * Select, which reloads the chosen board's information and requires that loading leave no messages
 * behind. Tests that program flash or run shipping state must call Choose first, because the
 * options tree and some jobs need both the silicon and the code address. Tests that change the
 * board's EEPROM or the board list put the old state back in a finally block, since every later
 * test uses the same window and boards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PeldeLor.Core;
using Xunit;

namespace PeldeLor.Tests
{
    /// <summary>
    /// The jobs of the UWLink mainboard's board classes, SP40SIBBoard ("UWLink: UW400001A") and
    /// SP37SIBBoard ("UWLink: UW370001A"), run from the window on the default stand-in boards.
    /// </summary>
    public class UWLinkBoardTests
    {
        /// <summary>
        /// Shown board names are "UWLink: " plus the mainboard serial plus "A", so Substring(8, 8)
        /// of SP40 gives the serial "UW400001".
        /// </summary>
        const string SP40 = "UWLink: UW400001A", SP37 = "UWLink: UW370001A";

        /// <summary>
        /// Returns ProgramWindow.Instance, so calling Select again inside a test reloads the board
        /// into the same window object the test already holds. TakeMessages is called first to drop
        /// anything left by earlier steps, so the Assert.Empty afterwards only sees messages raised
        /// by loading this board.
        /// </summary>
        static ProgramWindow Select(string board)
        {
            ProgramWindow window = ProgramWindow.Instance;
            window.SelectTab("BoardSelectionPage");
            window.TakeMessages();
            window.SelectBoard(board);
            Assert.Empty(window.TakeMessages());
            return window;
        }

        /// <summary>
        /// Silicon has to be chosen before the address; with only the silicon chosen, the options
        /// tree stays empty.
        /// </summary>
        static void Choose(ProgramWindow window, string silicon, string address)
        {
            window.SelectCombo("SiliconComboBox", silicon);
            window.SelectCombo("CodeAdressComboBox", address);
        }

        /// <summary>
        /// Edits the grid through window.Do and then clicks the write button. A row is changed only
        /// when its first cell names a key in fields, so keys that match no row are ignored.
        /// </summary>
        static void WriteSubboardInfo(ProgramWindow window, Dictionary<string, string> fields)
        {
            window.Do(delegate
            {
                foreach (DataGridViewRow row in window.Control<DataGridView>("SubboardInfoGrid").Rows)
                    if (fields.ContainsKey((string)row.Cells[0].Value)) row.Cells[1].Value = fields[(string)row.Cells[0].Value];
            });
            window.Click("WriteSubboardButton");
        }

        static byte[] NewBytes(int count)
        {
            // A GUID gives 16 fresh bytes per call, so a count above 16 still yields only 16
            // bytes; the tests ask for 12 and 16.
            return Guid.NewGuid().ToByteArray().Take(count).ToArray();
        }

        [Theory]
        [InlineData(SP40, "SP400000", "SP40UW", "SP40", "C13", "0xC000", "Read ID && product code,Set normal mode,Read code flash,Read user-config sector,Read BRIRARA-config sector,Measure acceleration,Measure pressure,Measure temperature,Measure supply voltage")]
        [InlineData(SP37, "SP370000", "SP37UW", "SP37", "A4/5/7", "0x4000", "Read ID && product code,Set shipping state")]
        public void SelectingTheBoardReadsItsInformationAndOffersItsClass(string board, string subboardID, string boardType, string device, string silicon, string address, string features)
        {
            // Loading the board alone has to fill both info grids, the device label, the combo
            // boxes and the feature buttons, with no further clicks.
            ProgramWindow window = Select(board);

            Assert.Equal("IFXUWLNK", window.Info("MainboardInfoGrid", "ID"));
            // For SP40 this is "UW400001", the part of the shown name between "UWLink: " and the
            // trailing "A".
            Assert.Equal(board.Substring(8, 8), window.Info("MainboardInfoGrid", "BoardSerialNumber"));
            Assert.Equal("0x0103", window.Info("MainboardInfoGrid", "FirmwareVersion"));
            Assert.Equal(subboardID, window.Info("SubboardInfoGrid", "ID"));
            Assert.Equal(boardType, window.Info("SubboardInfoGrid", "BoardTypeMajor"));
            Assert.Equal(device, window.Text("DeviceLabel"));
            Assert.Equal(new List<string> { silicon }, window.Items("SiliconComboBox"));
            Assert.Equal(new List<string> { address }, window.Items("CodeAdressComboBox"));
            // Feature buttons are compared by their texts in order, joined with commas, so both a
            // missing button and a reordered one fail.
            Assert.Equal(features, string.Join(",", window.FeatureButtons()));
            Assert.Equal("Read Board-Infos completed", window.Status());
        }

        [Theory]
        [InlineData(SP40)]
        [InlineData(SP37)]
        public void EditedSubboardInformationIsWrittenAndReadAgain(string board)
        {
            ProgramWindow window = Select(board);
            // Kept so the finally block can write the board's original description back for later
            // tests.
            string description = window.Info("SubboardInfoGrid", "Description");
            try
            {
                // More than the subboard's EEPROM holds: the board refuses it and nothing changes.
                string tooLong = new string('x', 255);
                // All four text fields get 255 characters, so a refusal cannot depend on which
                // single field is too long.
                WriteSubboardInfo(window, new Dictionary<string, string> { { "BoardSerialNumber", tooLong }, { "BoardTypeMinor", tooLong }, { "Description", tooLong }, { "Producer", tooLong } });
                Assert.Equal(new List<string> { "Warning: Could not write Subboard Infos: Read Board Info was not acknowledged!" }, window.TakeMessages());
                Assert.Equal(description, window.Info("SubboardInfoGrid", "Description"));

                // The tick count makes the value differ on every run, so a value left on the board
                // by an earlier run cannot pass the read-back.
                string edited = "Edited " + DateTime.Now.Ticks;
                WriteSubboardInfo(window, new Dictionary<string, string> { { "Description", edited }, { "PushButton", "01 02" }, { "EepromFirmware", "0A" }, { "Type", "ModuleBoard" } });
                Assert.Equal("Writing Subboard Eeprom successful", window.Status());

                // Selecting again reads the subboard EEPROM afresh, so the checks below see what
                // the board stored, not what was typed into the grid.
                Select(board);
                Assert.Equal(edited, window.Info("SubboardInfoGrid", "Description"));
                Assert.Equal(new[] { "01 02", "0A", "ModuleBoard" }, new[] { "PushButton", "EepromFirmware", "Type" }.Select(field => window.Info("SubboardInfoGrid", field)));
                // The serial was not edited in this write; it reads back as the mainboard serial
                // plus "-1", such as "UW400001-1".
                Assert.Equal(board.Substring(8, 8) + "-1", window.Info("SubboardInfoGrid", "BoardSerialNumber"));
                Assert.Empty(window.TakeMessages());
            }
            finally
            {
                // Reloads the grid before the restoring write, so rows not named in the dictionary
                // keep the values read from the board.
                Select(board);
                WriteSubboardInfo(window, new Dictionary<string, string> { { "Description", description }, { "PushButton", "" }, { "EepromFirmware", "" }, { "Type", "Unknown" } });
            }
        }

        [Theory]
        [InlineData(SP40, "C13", "0xC000", "Enable RS232")]
        [InlineData(SP37, "A4/5/7", "0x4000", "Ignore read-back errors")]
        public void SiliconAndCodeAddressOfferTheOptionsTreeWithItsRules(string board, string silicon, string address, string lastOption)
        {
            ProgramWindow window = Select(board);
            window.SelectCombo("SiliconComboBox", silicon);
            // With only the silicon chosen there is nothing to offer yet, so the tree has no
            // nodes.
            Assert.Equal(0, window.Get(() => window.Control<TreeView>("OptionsTreeView").Nodes.Count));

            window.SelectCombo("CodeAdressComboBox", address);
            Assert.Equal(new[] { "Program Flash", "Erase Flash", "Set Lock", "Verify Flash", "Run after Download (Normal Mode)", lastOption },
                window.Get(() => window.Control<TreeView>("OptionsTreeView").Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray()));
            // By default the code sector is erased and nothing is locked.
            Assert.True(window.Option("Erase Flash->Code Sector").Checked);
            Assert.False(window.Option("Set Lock").Checked);

            // Checking a parent checks all of its sector children.
            window.Check("Set Lock", true);
            Assert.True(window.Option("Set Lock->Code Sector").Checked && window.Option("Set Lock->User Config Sector").Checked);
            window.Check("Set Lock->Code Sector", false);
            // Unchecking one child also clears its sibling and the parent, so lock settings cannot
            // end up half set.
            Assert.False(window.Option("Set Lock->User Config Sector").Checked || window.Option("Set Lock").Checked);
            Assert.Empty(window.TakeMessages());
        }

        [Theory]
        [InlineData(SP40, "0x40001201", "0x4001")]
        [InlineData(SP37, "0x37002202", "0x0001")]
        public void ReadIDAndProductCode(string board, string id, string productCode)
        {
            ProgramWindow window = Select(board);
            window.SelectTab("AdvancedPage");
            window.Click("Read ID && product code");

            Assert.Equal(id, window.Text("SensorIDTextBox"));
            Assert.Equal(productCode, window.Text("ProductCodeTextBox"));
            Assert.Empty(window.TakeMessages());
        }

        [Theory]
        [InlineData(SP40, "C13", "0xC000", 0xC000, "Erase Flash Option is disabled!")]
        [InlineData(SP37, "A4/5/7", "0x4000", 0x4000, "Code sector shall be written, but erase Flash Option is disabled for this sector!")]
        public void ProgramAHexFileWithTheChosenOptions(string board, string silicon, string address, int codeStart, string refusal)
        {
            ProgramWindow window = Select(board);
            Choose(window, silicon, address);
            window.SelectTab("ProgrammingPage");
            // One record of 12 bytes placed 0x20 into the code sector, such as 0xC020 for SP40 and
            // 0x4020 for SP37.
            string hex = ProgramWindow.HexFile(ProgramWindow.HexRecord(codeStart + 0x20, 0, NewBytes(12)));
            try
            {
                window.Program(hex);
                Assert.Equal("Verification successful", window.Text("ProgStatusLabel"));
                Assert.Empty(window.TakeMessages());

                // The file writes the code sector, so that sector must be erased too.
                window.Check("Erase Flash->Code Sector", false);
                // Same file once more, now with code-sector erasing off; the board class refuses
                // the job, and its wording differs between SP40 and SP37.
                window.Program(hex);
                Assert.Equal(new List<string> { "Error: Operation ended with error: " + refusal }, window.TakeMessages());
                Assert.Equal("Programming not successful", window.Text("ProgStatusLabel"));
            }
            finally
            {
                // The hex file is a temporary file, deleted whether programming passed or failed.
                File.Delete(hex);
            }
        }

        [Fact]
        public void SP40ReadOutsOfCodeUserConfigAndBriraraConfigAreSavedWithTheirBytes()
        {
            ProgramWindow window = Select(SP40);
            Choose(window, "C13", "0xC000");
            // Off by default, and needed here because the second record writes the user-config
            // sector at 0xF300.
            window.Check("Erase Flash->User Config Sector", true);
            byte[] code = NewBytes(16), userConfig = NewBytes(16);
            string hex = ProgramWindow.HexFile(ProgramWindow.HexRecord(0xC000, 0, code), ProgramWindow.HexRecord(0xF300, 0, userConfig));
            window.SelectTab("ProgrammingPage");
            window.Program(hex);
            File.Delete(hex);
            window.SelectTab("AdvancedPage");

            window.Click("Read code flash");
            // The readout must hold exactly the record line that was programmed, so address,
            // length and every data byte are checked together.
            Assert.Contains(ProgramWindow.HexRecord(0xC000, 0, code), window.SaveReadout());
            window.Click("Read user-config sector");
            Assert.Contains(ProgramWindow.HexRecord(0xF300, 0, userConfig), window.SaveReadout());
            window.Click("Read BRIRARA-config sector");
            // An Intel HEX line of 16 bytes at 0xB060 whose first two data bytes, 0x0C 0x13, match
            // the chosen silicon "C13".
            Assert.Contains(window.SaveReadout(), line => line.StartsWith(":10B060000C13")); // the silicon version word
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void SP40SetNormalMode()
        {
            ProgramWindow window = Select(SP40);
            window.SelectTab("AdvancedPage");
            // Needs no silicon or code address; the click alone is enough for SP40.
            window.Click("Set normal mode");

            Assert.Equal("Device set to Normal-Mode", window.Status());
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void SP37SetShippingStateNeedsTheSiliconAndCodeAddress()
        {
            ProgramWindow window = Select(SP37);
            Choose(window, "A4/5/7", "0x4000");
            window.SelectTab("AdvancedPage");
            window.Click("Set shipping state");
            Assert.Equal("Device set to shipping state", window.Status());
            Assert.Empty(window.TakeMessages());

            // Selecting again clears the silicon and address choices, so the same job now fails
            // with the board class's own error.
            Select(SP37);
            window.SelectTab("AdvancedPage");
            window.Click("Set shipping state");
            Assert.Equal(new List<string> { "Error: Operation ended with error: Invalid Code startaddress or silicon version selected!" }, window.TakeMessages());
        }

        [Fact]
        public void SP40MeasurementsGiveTheSensorsRawValues()
        {
            ProgramWindow window = Select(SP40);
            window.SelectTab("AdvancedPage");
            List<string> results = new List<string>();
            // Each button writes to the same text box, so it is read after every click, before the
            // next one replaces it.
            foreach (string button in new[] { "Measure acceleration", "Measure pressure", "Measure temperature", "Measure supply voltage" })
            {
                window.Click(button);
                results.Add(window.Text("MeasurementTextBox"));
            }

            // raw_a, raw_p, raw_t and raw_v of the board's settings, then the status byte
            Assert.Equal(new List<string> { "g (raw): 1200, 1200, 0", "kPa (raw): 2450, 2450, 0", "°C (raw): 780, 780, 0", "mV (raw): 3010, 3010, 0" }, results);
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void AReplyWithABadCrcIsNotAnAcknowledgedReply()
        {
            // The message is built, turned to raw bytes and parsed again; an untouched round trip
            // has to come back acknowledged with the same content.
            byte[] raw = new SIBMessage(7, SIBMessage.CMDTypes.I2CRead, new byte[] { 0x06, 0x41, 0x42 }).ToRawByteArray();
            SIBMessage reply = new SIBMessage(raw);
            Assert.True(reply.Acknowledged);
            Assert.Equal(new byte[] { 0x06, 0x41, 0x42 }, reply.Content);

            raw[8] ^= 0x01; // a data byte changed on the way
            reply = new SIBMessage(raw);
            // A failed check makes the reply unacknowledged and leaves Content empty, so no
            // partial data reaches the board classes.
            Assert.False(reply.Acknowledged);
            Assert.Empty(reply.Content);
        }

        [Fact]
        public void AReplyNotAcknowledgedEndsInTheBoardClassError()
        {
            // Subboards without a sensor: the UWLink refuses their I2C transfers.
            string settings = Path.GetTempFileName();
            // Three UWLink boards: two whose subboards have no sensor, and one whose subboard ID
            // no board class knows.
            File.WriteAllText(settings, "[board]\nkind = uwlink\nserial = UWEMPTY40\nsubboard = SP400000\n[board]\nkind = uwlink\nserial = UWEMPTY37\nsubboard = SP370000\n[board]\nkind = uwlink\nserial = UWOTHER\nsubboard = SP990000\n");
            ProgramWindow window = ProgramWindow.Instance;
            try
            {
                ProgramWindow.UseSettings(settings);
                // Searching again builds the board list from the settings file just given.
                window.Click("SearchButton");
                List<string> messages = new List<string>();
                // Messages from both boards are collected in order, so the check below pins each
                // board class's own error to its own board.
                foreach (string board in new[] { "UWLink: UWEMPTY40A", "UWLink: UWEMPTY37A" })
                {
                    Select(board);
                    window.SelectTab("AdvancedPage");
                    window.Click("Read ID && product code");
                    messages.AddRange(window.TakeMessages());
                }
                Assert.Equal(new List<string> { "Error: Operation ended with error: Could not set SP40 to Programming-Mode!", "Error: Operation ended with error: Could not send read flash-line command!" }, messages);

                // A subboard that no board class knows: its information is shown, and no feature offered.
                Select("UWLink: UWOTHERA");
                Assert.Equal("SP990000", window.Info("SubboardInfoGrid", "ID"));
                Assert.Empty(window.FeatureButtons());
            }
            finally
            {
                // Settings are reset before the file is deleted and before searching again, so the
                // final search brings back the default boards for the other tests.
                ProgramWindow.UseSettings(null);
                File.Delete(settings);
                window.Click("SearchButton");
            }
        }
    }
}
