using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxviTec.Client;
using IxviTec.Server;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using Xunit;

namespace PeldeLor.Tests
{
    /// <summary>
    /// The SIB V2.0 master board with its SP3x sub-board: SP37SIBFpgaBoard's jobs from the window,
    /// and the board library's rules they rest on.
    /// </summary>
    public sealed class SibBoardTests : IDisposable
    {
        /// <summary>
        /// The entry text in the board list, made of the kind followed by the serial.
        /// </summary>
        const string Board = "SIBBoard: SIB20001A";

        /// <summary>
        /// The program keeps the SIB board open after its jobs; a new search (of the default
        /// boards again) lets other tests open it.
        /// </summary>
        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards, so this runs
            // after every test here.
            ProgramWindow.Instance.SelectTab("BoardSelectionPage");
            ProgramWindow.Instance.Restart();
        }

        static ProgramWindow SelectBoard(bool withCodeAddress)
        {
            ProgramWindow window = ProgramWindow.Instance;
            window.SelectTab("BoardSelectionPage");
            window.SelectBoard(Board);
            if (withCodeAddress)
            {
                window.SelectCombo("SiliconComboBox", "A4/5/7");
                window.SelectCombo("CodeAdressComboBox", "0x4000");
            }
            // Messages raised by the selection are dropped, so each test sees only its own.
            window.TakeMessages();
            return window;
        }

        static string HexFile()
        {
            // There are two data records, one at the 0x4000 code address and one further up.
            return ProgramWindow.HexFile(ProgramWindow.HexRecord(0x4000, 0, 0x02, 0x40, 0x03, 0x75, 0x81, 0x30), ProgramWindow.HexRecord(0x5780, 0, 0x12, 0x34, 0x56));
        }

        [Fact]
        public void SelectingTheBoardReadsBoardAndFirmwareInformation()
        {
            ProgramWindow window = SelectBoard(false);

            Assert.Equal(new[] { "SIB2M001", "SIB 2.0 Master Board", "0x0100", "0x0100" }, new[] {
                window.Info("MainboardInfoGrid", "ID"), window.Info("MainboardInfoGrid", "Description"),
                window.Info("MainboardInfoGrid", "FirmwareVersion"), window.Info("MainboardInfoGrid", "FpgaVersion") });
            Assert.Equal(new[] { "SP350001", "SP3x" }, new[] { window.Info("SubboardInfoGrid", "ID"), window.Info("SubboardInfoGrid", "BoardTypeMajor") });
            Assert.Equal("SP37", window.Text("DeviceLabel"));
            Assert.Equal(new object[] { "A4/5/7" }, window.Get(() => window.Control<ComboBox>("SiliconComboBox").Items.Cast<object>().ToArray()));
            Assert.Equal(new object[] { "0x4000" }, window.Get(() => window.Control<ComboBox>("CodeAdressComboBox").Items.Cast<object>().ToArray()));
            Assert.Equal(new List<string> { "Read ID && product code", "Set shipping state" }, window.FeatureButtons());
        }

        [Fact]
        public void EditedSubboardInformationIsWrittenAndReadAgain()
        {
            ProgramWindow window = SelectBoard(false);
            // A random suffix makes sure that the value read back comes from this write and not
            // from an earlier run.
            string description = "SP3x board " + Guid.NewGuid().ToString("N").Substring(0, 8);
            window.Do(delegate
            {
                foreach (DataGridViewRow row in window.Control<DataGridView>("SubboardInfoGrid").Rows)
                    if ((string)row.Cells[0].Value == "Description") row.Cells[1].Value = description;
            });

            window.Click("WriteSubboardButton");
            Assert.Equal("Writing Subboard Eeprom successful", window.Get(() => window.Control<ToolStripStatusLabel>("StatusLabel").Text));
            Assert.Empty(window.TakeMessages());

            // Selecting the board again reads the sub-board EEPROM afresh.
            window.SelectBoard(Board);
            Assert.Equal(description, window.Info("SubboardInfoGrid", "Description"));
        }

        [Fact]
        public void OptionsTreeFollowsItsRules()
        {
            ProgramWindow window = SelectBoard(true);
            Assert.Equal(new[] { "Program Flash", "Use Programming Connector", "Erase Flash", "Set Lock", "Verify Flash", "Run after Download (Normal Mode)" },
                window.Get(() => window.Control<TreeView>("OptionsTreeView").Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray()));

            window.Check("Set Lock", true);
            // The lock rules are the same as on the SP4x board.
            Assert.True(window.Option("Set Lock->Code Sector").Checked && window.Option("Set Lock->User Config Sector").Checked);

            window.Check("Set Lock->Code Sector", false);
            Assert.False(window.Option("Set Lock->User Config Sector").Checked || window.Option("Set Lock").Checked);
        }

        [Fact]
        public void IdAndProductCodeAreRead()
        {
            ProgramWindow window = SelectBoard(true);
            window.SelectTab("AdvancedPage");

            window.Click("Read ID && product code");

            Assert.Equal("0x35003203", window.Text("SensorIDTextBox"));
            Assert.Equal("0x0001", window.Text("ProductCodeTextBox"));
            Assert.Empty(window.TakeMessages());
        }

        [Fact]
        public void HexFileIsProgrammedAndVerifiedUnlessItsSectorIsNotErased()
        {
            ProgramWindow window = SelectBoard(true);
            string hex = HexFile();
            try
            {
                window.SelectTab("ProgrammingPage");
                window.Program(hex);
                Assert.Equal("Verification successful", window.Text("ProgStatusLabel"));
                Assert.Empty(window.TakeMessages());

                // With code-sector erase off, the same file has to be refused.
                window.Check("Erase Flash->Code Sector", false);
                window.Program(hex);
                Assert.Equal("Programming not successful", window.Text("ProgStatusLabel"));
                Assert.Equal(new List<string> { "Error: Operation ended with error: Code sector shall be written, but erase Flash Option is disabled for this sector!" },
                    window.TakeMessages());
            }
            finally
            {
                File.Delete(hex);
            }
        }

        [Fact]
        public void ShippingStateErasesAProgrammedChipAfterThePp2Message()
        {
            ProgramWindow window = SelectBoard(true);
            string hex = HexFile();
            try
            {
                window.SelectTab("ProgrammingPage");
                window.Program(hex);
                Assert.Equal("Verification successful", window.Text("ProgStatusLabel"));
            }
            finally
            {
                File.Delete(hex);
            }
            window.SelectTab("AdvancedPage");

            window.Click("Set shipping state");

            // The warning to pull PP2 low comes before the status that reports success.
            Assert.Equal(new List<string> { "Warning: Pull PP2 now down to GND in order to make this command work" }, window.TakeMessages());
            Assert.Equal("Device set to shipping state", window.Get(() => window.Control<ToolStripStatusLabel>("StatusLabel").Text));
        }

        /// <summary>
        /// Opens and resets a master board of the settings file given as lines, hands it to the
        /// test, then closes it and brings back the default boards.
        /// </summary>
        static void WithBoards(string serial, string[] settings, Action<MasterBoard> test)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, settings);
            MasterBoard board = null;
            try
            {
                ProgramWindow.UseSettings(path);
                SibConfiguration.ConfigureFromAppConfig();
                Ft2232Device device = new Ft2232Device();
                // The serial has to match the serial in the settings lines.
                device.Set_SerialNumber(serial);
                device.Set_Description("SIB V2.0");
                board = new MasterBoard(device);
                board.Open();
                // The board is reset so that each test starts from the same state.
                board.Reset();
                test(board);
            }
            finally
            {
                // board stays null if opening failed, and then there is nothing to close.
                if (board != null) board.Close();
                ProgramWindow.UseSettings(null);
                File.Delete(path);
            }
        }

        [Fact]
        public void UnansweredFrameTimesOutAndAnEscReplyIsSentAgain()
        {
            // 0x42: GetµcSystemTime is left unanswered; 0x01: GetBoardId is answered Esc first.
            WithBoards("SIBQ0001", new[] { "[board]", "kind = sib", "serial = SIBQ0001", "sensor = sp35", "sib_no_reply = 42", "sib_esc = 01" }, board =>
            {
                // A short timeout keeps the unanswered query quick.
                board.Timeout = 300;
                IList replies = board.Query(new GetµcSystemTimeCommand().GenerateRequestFrames(), board.Timeout);
                // Query returns null for an unanswered frame, while the command method throws a
                // timeout exception.
                Assert.Null(replies[0]);
                Assert.Equal("A timeout occurred while sending a 'Get µC System Time' command.", Assert.Throws<IxviTecException>(() => board.GetµcSystemTime()).Message);

                // The first reply is Esc, the frame is sent again, and the second reply is the Ack
                // checked here.
                ResponseFrame reply = (ResponseFrame)board.Query(new GetBoardIdCommand().GenerateRequestFrames(), board.Timeout)[0];
                Assert.Equal(ResponseFrameStatus.Ack, reply.Status);
                Assert.Equal("SIB2M001", System.Text.Encoding.ASCII.GetString(reply.GetData()));
            });
        }

        [Fact]
        public void SubboardWhoseTypeNoDeviceClassNamesBecomesADefaultDevice()
        {
            WithBoards("SIBQ0002", new[] { "[board]", "kind = sib", "serial = SIBQ0002", "sib_subboard_type = XY99" }, board =>
            {
                DeviceBase subboard = board.GetConnectedSubboards().Single();
                // A type with no device class becomes a DefaultDevice, and the EEPROM type is
                // still kept.
                Assert.IsType<DefaultDevice>(subboard);
                Assert.Equal("XY99", subboard.EepromContent.BoardTypeMajor);
            });
        }
    }
}
