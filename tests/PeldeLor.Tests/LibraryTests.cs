/*
 * Runs the board library's public calls against boards described in a per-test settings file and
 * checks what comes back. Each test writes its board sections to a temporary file and points
 * ProgramWindow at it. It then enables the shared MasterBoardManager singleton, opens and resets a
 * board, and drives it directly, through transactions, command sequences, events or remoting
 * listeners. Events are injected through the native boardsim library. The manager and DeviceLoader
 * singletons outlive each test, so Dispose switches the manager off, drops the settings and
 * deletes every temporary file. This keeps one test's boards and options out of the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using IxviTec.Client;
using IxviTec.Client.Eeprom;
using IxviTec.Client.Event;
using IxviTec.Server;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using IxviTec.Server.Loader;
using IxviTec.Server.Scripting;
using SIBClientSP35;
using Xunit;

namespace PeldeLor.Tests
{
    /// <summary>
    /// The board library's jobs through its public calls, on SIB V2.0 stand-in boards
    /// (each with an SP35 sub-board) from each test's own settings file.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Every test works on this one process-wide singleton, so any state a test leaves on it
        /// reaches later tests unless Dispose resets it.
        /// </summary>
        static MasterBoardManager Manager { get { return MasterBoardManager.Instance; } }
        /// <summary>
        /// Paths from TempFile. Dispose deletes them all, including the settings and config files
        /// that the library may still hold open until UseSettings(null) runs first.
        /// </summary>
        readonly List<string> files = new List<string>();

        /// <summary>
        /// Native hook that raises a board event for the board with the given serial. code is the
        /// event code, and only the first n bytes of data are sent.
        /// </summary>
        [DllImport("libboardsim.so")]
        static extern int boardsim_sib_event(string serial, int code, byte[] data, int n);

        public LibraryTests()
        {
            // Reloads the library's configuration for each test, so a timeout or plug-in directory
            // changed elsewhere does not carry over.
            SibConfiguration.ConfigureFromAppConfig();
        }

        public void Dispose()
        {
            // The order matters. Disabling first drops the connected boards, and clearing AutoOpen
            // keeps a later Enabled = true from opening boards on its own. Only then are the
            // settings and files released.
            Manager.Enabled = false;
            Manager.AutoOpen = false;
            ProgramWindow.UseSettings(null);
            files.ForEach(File.Delete);
        }

        static string SibBoard(string serial, string more = "")
        {
            // One settings section per board. The caller's extra "key = value" lines must end in
            // "\n" so that sections joined by UseBoards stay line-separated.
            return "[board]\nkind = sib\nserial = " + serial + "\nsensor = sp35\n" + more;
        }

        string TempFile(string text)
        {
            // GetTempFileName creates the empty file, and WriteAllText replaces its contents.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            files.Add(path);
            return path;
        }

        void UseBoards(params string[] boards)
        {
            // Joins the sections in order. Boards are listed in this order, which is why the
            // serial assertions below compare arrays position by position.
            ProgramWindow.UseSettings(TempFile(string.Concat(boards)));
        }

        /// <summary>
        /// Enabling the manager enumerates the boards from the settings. Single throws if the
        /// serial is missing or appears twice. Reset must follow Open for the status to reach Ok,
        /// and the assert stops a test early if it does not.
        /// </summary>
        static MasterBoard OpenBoard(string serial = "LIB00001")
        {
            Manager.Enabled = true;
            MasterBoard board = Manager.GetConnectedMasterBoards().Single(b => b.SerialNumber == serial);
            board.Open();
            board.Reset();
            Assert.Equal(MasterBoardStatus.Ok, board.Status);
            return board;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 10 seconds. It then asserts the condition once more, so
            // a timeout fails the test and does not pass silently.
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition() && DateTime.Now < end;)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        static string[] Serials()
        {
            // Returns serials in the manager's list order, and an empty array while the manager is
            // disabled.
            return Manager.GetConnectedMasterBoards().Select(b => b.SerialNumber).ToArray();
        }

        /// <summary>
        /// Another application domain on the directory of the tests.
        /// </summary>
        static AppDomain CreateDomain(string name, string configurationFile = null)
        {
            // Pointing ApplicationBase at the test assembly's directory lets the new domain load
            // this assembly. DoCallBack and CreateInstanceAndUnwrap below depend on that.
            return AppDomain.CreateDomain(name, null, new AppDomainSetup {
                ApplicationBase = Path.GetDirectoryName(typeof(LibraryTests).Assembly.Location), ConfigurationFile = configurationFile });
        }

        static void Add(List<string> log, string entry)
        {
            // Locks the list because event handlers and remoting listeners add entries from other
            // threads while the test thread reads them.
            lock (log) log.Add(entry);
        }

        [Fact]
        public void SettingsDecideWhichMasterBoardsAreFoundAndReported()
        {
            // Two boards are found on enable, the settings then change, and the test checks that
            // refresh keeps board objects while recreate replaces them. Every connect and
            // disconnect is logged through direct handlers and through a remoting listener.
            UseBoards(SibBoard("LIB00001"), SibBoard("LIB00002"));
            List<string> events = new List<string>(), heard = new List<string>();
            MasterBoardChangedDelegate connected = (s, a) => Add(events, "+" + a.MasterBoard.SerialNumber);
            MasterBoardChangedDelegate disconnected = (s, a) => Add(events, "-" + a.MasterBoard.SerialNumber);
            MasterBoardManagerListener listener = new MasterBoardManagerListener();
            // The listener is marshalled before it is registered, so the manager can reach it by
            // its remoting identity. The finally block disconnects it again.
            RemotingServices.Marshal(listener);
            listener.MasterBoardConnected += (s, a) => Add(heard, "+" + a.MasterBoard.SerialNumber);
            listener.MasterBoardDisconnected += (s, a) => Add(heard, "-" + a.MasterBoard.SerialNumber);
            Manager.MasterBoardConnected += connected;
            Manager.MasterBoardDisconnected += disconnected;
            ((IMasterBoardManager)Manager).AddListener(listener);
            try
            {
                // Both settings sections, LIB00001 and LIB00002, are found, in file order.
                Manager.Enabled = true;
                Assert.Equal(new[] { "LIB00001", "LIB00002" }, Serials());
                Assert.Equal(new object[] { new Version(1, 4, 8), new Version(), typeof(MasterBoard).Assembly.GetName().Version },
                    new object[] { Manager.FtdiLibraryVersion, Manager.FtdiDriverVersion, Manager.ServerVersion });
                // Index 1 is LIB00002, the only board present in both settings files.
                MasterBoard kept = Manager.GetConnectedMasterBoards()[1];

                UseBoards(SibBoard("LIB00002"), SibBoard("LIB00003"));
                // Refresh adds LIB00003 before it removes LIB00001 (events "+LIB00003" then
                // "-LIB00001"). Assert.Same checks that LIB00002 is the same object and was not
                // rebuilt.
                Manager.RefreshDeviceList();
                Assert.Equal(new[] { "LIB00002", "LIB00003" }, Serials());
                Assert.Same(kept, Manager.GetConnectedMasterBoards()[0]);

                Manager.AutoOpen = true;
                // With AutoOpen set, recreate removes every board, in reverse list order, builds
                // new objects and opens them without an explicit Open. That is why kept is no
                // longer among them and the status is awaited.
                Manager.RecreateDeviceList();
                MasterBoard[] opened = Manager.GetConnectedMasterBoards();
                Assert.DoesNotContain(kept, opened);
                WaitFor(() => opened.All(b => b.Status == MasterBoardStatus.Ok));
                Assert.Equal(new Version(2, 8, 18), Manager.FtdiDriverVersion);

                Manager.Enabled = false;
                Assert.Empty(Serials());
                // The expected order, traced: enable gives +1 +2. Refresh gives +3 -1. Recreate
                // gives -3 -2 +2 +3. Disable gives -3 -2.
                string[] expected = { "+LIB00001", "+LIB00002", "+LIB00003", "-LIB00001", "-LIB00003", "-LIB00002",
                                      "+LIB00002", "+LIB00003", "-LIB00003", "-LIB00002" };
                Assert.Equal(expected, events);
                // Remoting delivers the listener's events asynchronously and possibly out of
                // order. So the test waits for the full count and compares sorted copies, while
                // the direct handlers must match the exact order.
                WaitFor(() => { lock (heard) return heard.Count == expected.Length; });
                Assert.Equal(expected.OrderBy(e => e), heard.OrderBy(e => e));
            }
            finally
            {
                ((IMasterBoardManager)Manager).RemoveListener(listener);
                // Disconnecting after RemoveListener ends the marshalled object's remoting life so
                // the next test's listener does not collide with it.
                RemotingServices.Disconnect(listener);
                Manager.MasterBoardConnected -= connected;
                Manager.MasterBoardDisconnected -= disconnected;
            }
        }

        /// <summary>
        /// Runs inside the other domain through DoCallBack, so it must be static and touch only
        /// that domain's copies of the singletons. Its results travel back as a serializable object
        /// array through SetData.
        /// </summary>
        static void ConfigureInThisDomain()
        {
            SibConfiguration.ConfigureFromAppConfig();
            AppDomain.CurrentDomain.SetData("configured", new object[] {
                SibConfiguration.MasterBoardTimeout, SibConfiguration.PluginDirectory, MasterBoardManager.Instance.AutoOpen });
        }

        [Fact]
        public void ConfigureFromAppConfigTakesTheApplicationsSettings()
        {
            // Sets only MasterBoardTimeout and AutoOpenMasterBoards. The PluginDirectory asserted
            // below is therefore the library's own value ("Plugin").
            string config = TempFile("<configuration><appSettings><add key=\"MasterBoardTimeout\" value=\"1234\" />" +
                "<add key=\"AutoOpenMasterBoards\" value=\"true\" /></appSettings></configuration>");
            AppDomain domain = CreateDomain("configured", config);
            try
            {
                // The configuration is read in the new domain, whose config file is this one. The
                // calling domain's settings stay untouched.
                domain.DoCallBack(ConfigureInThisDomain);
                Assert.Equal(new object[] { 1234, "Plugin", true }, (object[])domain.GetData("configured"));
            }
            finally
            {
                // Unloading drops the other domain's singletons together with the configuration
                // applied there.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void UsbEepromProgramAndEraseChangeTheListedIdentity()
        {
            UseBoards(SibBoard("LIB00001"));
            // After the erase, the device keeps its USB position but reports a blank identity:
            // vendor 0x0403, product 0x6010, an empty serial and "Dual RS232". The manager then
            // lists no master board for it.
            Assert.True(Manager.EraseUsbEeprom(Manager.ListConnectedDevices().Single()));
            Ft2232Device blank = Manager.ListConnectedDevices().Single();
            Assert.Equal(new object[] { 0x0403, 0x6010, "", "Dual RS232" }, new object[] { blank.VendorId, blank.ProductId, blank.SerialNumber, blank.Description });
            Manager.Enabled = true;
            Assert.Empty(Serials());

            // Writing a full identity back makes the device a listed SIB board again, with the new
            // serial LIB00009 taking effect after RefreshDeviceList.
            Assert.True(Manager.ProgramUsbEeprom(blank, new Ft2232EepromData { VendorId = 0x058B, ProductId = 0x002D,
                Manufacturer = "Pelrebex Technologies", ManufacturerId = "IF", Description = "SIB V2.0", SerialNumber = "LIB00009" }));
            Manager.RefreshDeviceList();
            MasterBoard board = Manager.GetConnectedMasterBoards().Single();
            Assert.Equal(new object[] { 0x058B, 0x002D, "LIB00009", "SIB V2.0" }, new object[] { board.VendorId, board.ProductId, board.SerialNumber, board.Description });
        }

        [Fact]
        public void UsbEepromOfAListedBoardThatIsNotOpen()
        {
            UseBoards(SibBoard("LIB00001"));
            Manager.Enabled = true;
            // This is the same reprogramming, but on a board the manager has listed without
            // opening. The refreshed list shows the new serial, and a later erase leaves an empty
            // serial on the raw device.
            Assert.True(Manager.ProgramUsbEeprom(Manager.ListConnectedDevices().Single(), new Ft2232EepromData { VendorId = 0x058B, ProductId = 0x002D,
                Manufacturer = "Pelrebex Technologies", ManufacturerId = "IF", Description = "SIB V2.0", SerialNumber = "LIB00009" }));
            Manager.RefreshDeviceList();
            Assert.Equal(new[] { "LIB00009" }, Serials());
            Assert.True(Manager.EraseUsbEeprom(Manager.ListConnectedDevices().Single()));
            Assert.Equal("", Manager.ListConnectedDevices().Single().SerialNumber);
        }

        [Fact]
        public void UsbEepromOfAnOpenBoardLeavesItUsable()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            // Reprograms the board's USB identity while the board is open, passing the extra false
            // argument. The GPIO write and read-back afterwards check the open board still
            // answers.
            Assert.True(Manager.ProgramUsbEeprom(Manager.ListConnectedDevices().Single(), new Ft2232EepromData { VendorId = 0x058B, ProductId = 0x002D,
                Manufacturer = "Pelrebex Technologies", ManufacturerId = "IF", Description = "SIB V2.0", SerialNumber = "LIB00001" }, false));
            board.GpioWrite(GpioPort.C, 0xFF, 0x5A);
            Assert.Equal(0x5A, board.GpioRead(GpioPort.C));
        }

        [Fact]
        public void OpenResetAndCloseABoardWithItsSubboardAndEeprom()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            // Identity, firmware and FPGA versions as reported after Open and Reset. Each SIB
            // board in these settings supports exactly one product family, SP3x.
            Assert.Equal(new object[] { "SIB V2.0", MasterBoardType.Sib, D2xxType.Device_2232C, 0x0100, 0x0100, "SP3x" },
                new object[] { board.Description, board.MasterBoardType, board.Type, board.FirmwareVersion, board.FpgaVersion, board.SupportedProducts.Single() });
            EepromContent eeprom = board.EepromContent;
            Assert.Equal(new object[] { "SIB2M001", "SIB V2.0", "SIB 2.0 Master Board", 2, 0x0101 },
                new object[] { eeprom.BoardId, eeprom.BoardTypeMajor, eeprom.Description, eeprom.VoltageSources.Count, eeprom.StoredFirmwareVersions[0].FirmwareVersion });
            // The SP35 sensor section yields one sub-board, built as SP35_PMA5110_Device, on the
            // Master port and linked back to its board.
            DeviceBase subboard = board.GetConnectedSubboards().Single();
            Assert.IsType<SP35_PMA5110_Device>(subboard);
            Assert.Equal(new object[] { "SP350001", "SP3x", MasterBoardPort.Master, board },
                new object[] { subboard.EepromContent.BoardId, subboard.EepromContent.BoardTypeMajor, subboard.MasterBoardPort, subboard.ConnectedTo });

            // The tags are written from an edited copy. After Reset, the EepromContent object
            // captured earlier shows the new description and hardware revision, while the other
            // tags are unchanged.
            board.WriteEepromTags(new EepromContent(eeprom) { Description = "Edited", HardwareRevision = 3 });
            board.Reset();
            Assert.Equal(new object[] { "SIB2M001", "Edited", 3, 2, 0x0101 },
                new object[] { eeprom.BoardId, eeprom.Description, eeprom.HardwareRevision, eeprom.VoltageSources.Count, eeprom.StoredFirmwareVersions[0].FirmwareVersion });

            // After Close, the board reports IsOpen false and status Closed.
            board.Close();
            Assert.Equal(new object[] { false, MasterBoardStatus.Closed }, new object[] { board.IsOpen, board.Status });
        }

        /// <summary>
        /// A .bit file whose bitstream, after the sync word, writes idcode to the IDCODE register.
        /// </summary>
        static byte[] BitFile(string part, uint idcode)
        {
            // The part-name field's length byte is part.Length + 1 because the name is written
            // with a terminating NUL on the next line.
            List<byte> file = new List<byte> { 0, 9, 0x0F, 0xF0, 0x0F, 0xF0, 0x0F, 0xF0, 0x0F, 0xF0, 0, 0, 1, (byte)'a', 0, 1, 0, (byte)'b', 0, (byte)(part.Length + 1) };
            file.AddRange(Encoding.ASCII.GetBytes(part + "\0"));
            file.AddRange(new byte[] { (byte)'c', 0, 0, (byte)'d', 0, 0, (byte)'e', 0, 0, 0, 16, 0xAA, 0x99, 0x55, 0x66, 0x30, 0x01, 0x80, 0x01 });
            // The idcode is written most significant byte first. For example, 0x01428093 gives 01
            // 42 80 93.
            file.AddRange(new byte[] { (byte)(idcode >> 24), (byte)(idcode >> 16), (byte)(idcode >> 8), (byte)idcode, 0x20, 0, 0, 0 });
            return file.ToArray();
        }

        [Fact]
        public void ProgramFpgaAndPromFromBitFilesAndTheDefaultImageAtReset()
        {
            // fpga_configured = 0 starts the board with an unconfigured FPGA.
            UseBoards(SibBoard("LIB00001", "fpga_configured = 0\n"));
            MasterBoard board = OpenBoard(); // Reset configures the unconfigured FPGA with the default image
            string bitFile = TempFile("");
            File.WriteAllBytes(bitFile, BitFile("3s1000", 0x01428093));
            // The same image goes in twice, from a file path and from a stream. The boolean
            // selects the FPGA (false) or the PROM (true), the two targets named in the test.
            board.ProgramFpga(bitFile, false);
            board.ProgramFpga(new MemoryStream(BitFile("3s1000", 0x01428093)), true);

            // This image names another part and carries a different idcode, 0x01414093 instead of
            // 0x01428093, so both targets reject it with the library's generic message.
            byte[] otherDevice = BitFile("3s200", 0x01414093);
            Assert.Equal("Failed to program FPGA.", Assert.Throws<IxviTecException>(() => board.ProgramFpga(otherDevice, false)).Message);
            Assert.Equal("Failed to program FPGA.", Assert.Throws<IxviTecException>(() => board.ProgramFpga(otherDevice, true)).Message);
        }

        [Fact]
        public void ProgramAndStartFirmwareFromAHexFileOrTheEeprom()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            // The board's clock is pushed past one second first, so that the drop below one second
            // after the restart proves the firmware restarted.
            board.Sleep(1000000);
            Assert.True(board.GetµcSystemTime() >= TimeSpan.FromSeconds(1));

            // A two-record Intel HEX file: one data record, then the end-of-file record. After it
            // starts, the board reports firmware 0x0100, while the version stored in the EEPROM is
            // 0x0101.
            board.ProgramAndStartFirmware(TempFile(":0400000001020304F2\n:00000001FF\n"));
            Assert.True(board.GetµcSystemTime() < TimeSpan.FromSeconds(1)); // the firmware started anew
            Assert.Equal(0x0100, board.FirmwareVersion);

            // Starting the stored image switches the reported version to that image's 0x0101.
            board.StartFirmwareProgram(board.EepromContent.StoredFirmwareVersions[0]);
            Assert.Equal(0x0101, board.FirmwareVersion);
        }

        [Fact]
        public void BoardIoRunsDirectlyAndQueuedInOneTransaction()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            board.GpioDirectionWrite(GpioPort.C, 0xFF, 0x0F);
            board.GpioWrite(GpioPort.C, 0xFF, 0x5A);
            Assert.Equal(new[] { 0x0F, 0x5A }, new[] { board.GpioDirectionRead(GpioPort.C), board.GpioRead(GpioPort.C) });
            // A timed query with 1000 passed as its first number returns the two values it wrote,
            // {1, 2}.
            Assert.Equal(new short[] { 1, 2 }, board.GpioQuery(GpioPort.C, 1000, 0xFF, new short[] { 1, 2 }));
            board.GpioWrite(GpioPort.C, 1000, 0xFF, new short[] { 7, 0x88 });
            board.GpioPulse(GpioPort.C, 1000, 0x80, 2);
            Assert.Equal(new short[] { 8, 8 }, board.GpioRead(GpioPort.C, 1000, 2));
            board.GpioSetEventMask(GpioPort.C, 0x01);

            board.SetVoltage(1, 2500);
            // The voltage read back is accepted within ±10 mV of the 2500 set.
            Assert.InRange(board.GetVoltage(1), 2490, 2510);
            Assert.True(board.IsVoltageSourceEnabled(1));
            board.SetVoltageSourceEnabled(1, false);
            Assert.False(board.IsVoltageSourceEnabled(1));
            // start is taken before this 500 ms sleep. The transaction below adds another 500 ms,
            // so its time result must be at least 1 s after start.
            TimeSpan start = board.GetµcSystemTime();
            board.Sleep(500000);
            Assert.True(board.GetµcSystemTime() - start >= TimeSpan.FromMilliseconds(500));

            // Calls that take the transaction only queue an item and return nothing. Nothing
            // reaches the board until Execute.
            ITransaction transaction = board.CreateTransaction();
            board.GpioDirectionWrite(GpioPort.D, 0xFF, 0xF0, transaction);
            board.GpioWrite(GpioPort.D, 0xFF, 0x33, transaction);
            board.GpioQuery(GpioPort.D, 1000, 0xFF, new short[] { 4 }, transaction);
            board.GpioWrite(GpioPort.D, 1000, 0xFF, new short[] { 0x85 }, transaction);
            board.GpioPulse(GpioPort.D, 1000, 0x80, 1, transaction);
            board.GpioSetEventMask(GpioPort.D, 0x01, transaction);
            board.GpioRead(GpioPort.D, 1000, 1, transaction);
            board.GpioRead(GpioPort.D, transaction);
            board.GpioDirectionRead(GpioPort.D, transaction);
            board.Sleep(500000, transaction);
            board.GetµcSystemTime(transaction);
            Assert.Equal(11, transaction.ItemCount);
            // Execute returns one entry per item, in queue order: null for writes, pulses, the
            // mask and the sleep, the values for reads and queries, and a TimeSpan last. It then
            // empties the queue, so ItemCount drops to 0.
            IList results = transaction.Execute();
            Assert.Equal(new object[] { null, null, new short[] { 4 }, null, null, null, new short[] { 5 }, 5, 0xF0, null },
                results.Cast<object>().Take(10));
            // Index 10 is the GetµcSystemTime item, the last one queued.
            Assert.True((TimeSpan)results[10] - start >= TimeSpan.FromSeconds(1));
            Assert.Equal(0, transaction.ItemCount);
        }

        [Fact]
        public void ATransactionsRepliesGoBackToItsCommandsEvenWhenOneIsSentAgain()
        {
            // Each reply must still land in its own command's result slot after one command is
            // resent.
            UseBoards(SibBoard("LIB00001", "sib_esc = 42\n")); // GetµcSystemTime (66) is answered Esc once, then resent
            MasterBoard board = OpenBoard();
            ITransaction transaction = board.CreateTransaction();
            board.GpioWrite(GpioPort.C, 0xFF, 0x21, transaction);
            board.GetµcSystemTime(transaction);
            board.GpioQuery(GpioPort.C, 1000, 0xFF, new short[] { 5, 6 }, transaction);
            board.GpioRead(GpioPort.C, transaction);
            IList results = transaction.Execute();
            // The query's {5, 6} is the last value written, so the read that follows returns 6. A
            // misrouted reply would put the wrong type or value in one of these slots.
            Assert.Equal(new object[] { null, typeof(TimeSpan), new short[] { 5, 6 }, 6 },
                new[] { results[0], results[1].GetType(), results[2], results[3] });
        }

        [Fact]
        public void CommandSequencesRunOnTheBoardAndItsSubboards()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            // A lone write yields null. A read returns its value in decimal, so 0x21 reads back as
            // "33".
            Assert.Null(board.ExecuteCommandSequence("GPIO:Write C,0xFF,0x21"));
            Assert.Equal("33", board.ExecuteCommandSequence("GPIO:Read? C"));
            // Each command in a ';'-separated sequence adds one field, empty for the write. "Read
            // C" inherits the GPIO prefix, and the @'{0:X4}' suffix formats the value, so 0x44
            // gives 68 and then "0044".
            Assert.Equal(";68;0044", board.ExecuteCommandSequence("GPIO:Write C,0xFF,0x44;Read C;Read C @'{0:X4}'"));
            // An "@BOARD:" prefix addresses the master board itself.
            Assert.Equal("68", board.ExecuteCommandSequence("@BOARD:GPIO:Read? C"));
            Assert.Equal(";0", board.ExecuteCommandSequence("GPIO:Write C,0xFF,0;Read C"));

            board.GpioWrite(GpioPort.A, 0xF0, 0x50); // port X of the sub-board on the Master port
            // "@BOARD0:" addresses the sub-board on the Master port. Its port X is the same as the
            // board's port A written just above.
            Assert.Equal(board.GpioRead(GpioPort.A).ToString(), board.ExecuteCommandSequence("@BOARD0:GPIO:Read? X"));
            // The expected string is built before the sequence runs, from port A still at 0x50 in
            // its upper nibble. Writing 0x60 under mask 0xF0 flips bits 0x50 ^ 0x60 = 0x30, and
            // the sub-board's serial works as the address too.
            Assert.Equal(";" + (board.GpioRead(GpioPort.A) ^ 0x30), board.ExecuteCommandSequence("@SP350001:GPIO:Write X,0xF0,0x60;Read X"));
            Assert.Throws<SibScriptingException>(() => board.ExecuteCommandSequence("No:Such:Command"));
        }

        [Fact]
        public void ACommandSequenceWithABadParameterRunsNone()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            board.GpioWrite(GpioPort.C, 0xFF, 0x11);
            // Every command is checked before any runs. The valid write of 0x22 never happens
            // because the second command's value does not parse, and an unknown port or a trailing
            // comma also throws.
            Assert.Throws<SibScriptingException>(() => board.ExecuteCommandSequence("GPIO:Write C,0xFF,0x22;Write C,0xFF,twenty"));
            Assert.Throws<SibScriptingException>(() => board.ExecuteCommandSequence("GPIO:Read? Q"));
            Assert.Throws<SibScriptingException>(() => board.ExecuteCommandSequence("GPIO:Read? C,"));
            Assert.Equal(0x11, board.GpioRead(GpioPort.C));
        }

        /// <summary>
        /// A plug-in device class for the sub-board type LIBTEST; Probe sends a command code the
        /// board does not know.
        /// </summary>
        [Device("LIBTEST")]
        public class ProbeDevice : DeviceBase
        {
            /// <summary>
            /// A single-frame command whose request carries code 0x7F. Its reply is ignored.
            /// </summary>
            class UnknownCommand : Command
            {
                public UnknownCommand() : base(1) { }
                protected override void PrepareCommand() { RequestFrames[0] = new RequestFrame { CommandCode = 0x7F }; }
                protected override void InterpretCommand() { }
            }

            /// <summary>
            /// The failure surfaces as the board's ErrorFrameReceived event, which the events test
            /// below expects as "7F True".
            /// </summary>
            public void Probe() { Execute(new UnknownCommand()); }
            /// <summary>
            /// The FPGA and firmware versions are -1, and every I/O override does nothing, so the
            /// device has only what loading and Probe need.
            /// </summary>
            public override int FpgaVersion { get { return -1; } }
            public override byte[] GetFpgaProgram(MasterBoardType type) { return null; }
            public override int FirmwareVersion { get { return -1; } }
            public override byte[] GetFirmwareProgram(MasterBoardType type) { return null; }
            public override void Reset() { }
            protected internal override void Initialize() { }
            public override void Write(byte[] buffer) { }
            public override void Write(byte[] buffer, ITransaction transaction) { }
            public override void Write(byte[] buffer, int offset, int count) { }
            public override void Write(byte[] buffer, int offset, int count, ITransaction transaction) { }
            public override byte[] Read(int count) { return null; }
            public override void Read(int count, ITransaction transaction) { }
            protected override void SetVoltageCore(VoltageSourceEntry source, int value) { }
        }

        /// <summary>
        /// Event names looked up by reflection on both MasterBoard and MasterBoardListener. A name
        /// missing on either type makes GetEvent return null, and Attach then fails.
        /// </summary>
        static readonly string[] BoardEvents = { "SubboardConnected", "SubboardDisconnected", "PushButtonUp", "PushButtonDown",
            "GpioPinValueChanged", "VadjErrorFlagUp", "VadjErrorFlagDown", "UnknownEventOccurred", "ErrorFrameReceived" };

        class EventLog
        {
            readonly List<string> log;
            readonly string name;

            /// <summary>
            /// Logs every event of BoardEvents that source (a board or a listener) raises, as its
            /// name and what it tells.
            /// </summary>
            public static void Attach(object source, List<string> log)
            {
                foreach (string name in BoardEvents)
                {
                    System.Reflection.EventInfo e = source.GetType().GetEvent(name);
                    // Each event gets its own EventLog carrying the event's name. The delegate is
                    // bound to Add through the event's own handler type, which works because every
                    // handler's argument type derives from EventArgs.
                    e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, new EventLog(log, name), typeof(EventLog).GetMethod("Add")));
                }
            }

            EventLog(List<string> log, string name)
            {
                this.log = log;
                this.name = name;
            }

            public void Add(object sender, EventArgs args)
            {
                // Formats the entry from the argument's type. Any argument not matched earlier is
                // cast to ErrorFrameEventArgs, so an unexpected type throws here.
                LibraryTests.Add(log, name + " " + (args is SubboardChangedEventArgs s ? s.Subboard.EepromContent.BoardId
                    : args is PushButtonEventArgs p ? p.PushButton.Name
                    : args is IOPinEventArgs g ? g.Port + " " + g.PortValue
                    : args is VoltageSourceEventArgs v ? v.VoltageSource.Description
                    : args is UnknownMasterBoardEventArgs u ? u.CommandCode.ToString("X")
                    : ((ErrorFrameEventArgs)args).CommandCode.ToString("X") + " " + (((ErrorFrameEventArgs)args).ErrorCode == ErrorCode.UnknownCommand)));
            }
        }

        [Fact]
        public void BoardEventsReachHandlersAndListeners()
        {
            // The second board's sub-board is of type LIBTEST and becomes a ProbeDevice once that
            // class is registered. This registration stays in the loader singleton after the test
            // ends.
            UseBoards(SibBoard("LIB00001"), SibBoard("LIB00002", "sib_subboard_type = LIBTEST\n"));
            DeviceLoader.Instance.RegisterDeviceExtension(typeof(ProbeDevice));
            MasterBoard board = OpenBoard(), probeBoard = OpenBoard("LIB00002");
            List<string> seen = new List<string>(), heard = new List<string>();
            MasterBoardListener listener = new MasterBoardListener();
            RemotingServices.Marshal(listener);
            // The listener records to heard and the boards record to seen, so every event must
            // appear once in each log.
            EventLog.Attach(listener, heard);
            foreach (MasterBoard b in new[] { board, probeBoard })
            {
                EventLog.Attach(b, seen);
                ((IMasterBoard)b).AddListener(listener);
            }
            try
            {
                // Only pins 0-3 of port C raise changes. Writing 0x12 changes them and is logged
                // as value 18. The next write alters only the upper nibble (0x12 to 0x32), so it
                // adds no event.
                board.GpioSetEventMask(GpioPort.C, 0x0F);
                board.GpioWrite(GpioPort.C, 0xFF, 0x12);
                board.GpioWrite(GpioPort.C, 0xF0, 0x32); // no masked pin changes
                boardsim_sib_event("LIB00001", 0xFFFB, new byte[] { 2 }, 1);
                boardsim_sib_event("LIB00001", 0xFFFC, new byte[] { 2 }, 1);
                boardsim_sib_event("LIB00001", 0xFFF8, new byte[] { 1 }, 1);
                boardsim_sib_event("LIB00001", 0xFFF7, new byte[] { 2 }, 1);
                boardsim_sib_event("LIB00001", 0xF123, new byte[] { 1, 2 }, 2);
                boardsim_sib_event("LIB00001", 0xFFFD, Encoding.ASCII.GetBytes("SP350001"), 8);
                boardsim_sib_event("LIB00001", 0xFFFE, Encoding.ASCII.GetBytes("SP350001"), 8);
                // Uses the short 200 ms timeout so the unanswered probe does not hold the test up.
                ProbeDevice probe = (ProbeDevice)probeBoard.GetConnectedSubboards().Single();
                probe.Timeout = 200;
                probe.Probe();

                // The events arrive on other threads, so both logs are sorted ordinally and
                // compared against this sorted list. The first board must still be Ok afterwards.
                string[] expected = { "ErrorFrameReceived 7F True", "GpioPinValueChanged C 18", "PushButtonDown Push Button 0",
                    "PushButtonUp Push Button 0", "SubboardConnected SP350001", "SubboardDisconnected SP350001",
                    "UnknownEventOccurred F123", "VadjErrorFlagDown VADJ2", "VadjErrorFlagUp VADJ1" };
                WaitFor(() => { lock (seen) lock (heard) return seen.Count == expected.Length && heard.Count == expected.Length; });
                Assert.Equal(expected, seen.OrderBy(e => e, StringComparer.Ordinal));
                Assert.Equal(expected, heard.OrderBy(e => e, StringComparer.Ordinal));
                Assert.Equal(MasterBoardStatus.Ok, board.Status);
            }
            finally
            {
                ((IMasterBoard)board).RemoveListener(listener);
                ((IMasterBoard)probeBoard).RemoveListener(listener);
                // RemoveListener comes first for both boards, and only then is the shared listener
                // disconnected from remoting.
                RemotingServices.Disconnect(listener);
            }
        }

        /// <summary>
        /// A client in another application domain that listens to a board through remoting.
        /// </summary>
        public class RemoteClient : MarshalByRefObject
        {
            /// <summary>
            /// Lives in the client domain. The test domain reads it only through Heard, which
            /// returns a copy taken under the lock.
            /// </summary>
            readonly List<string> heard = new List<string>();

            public void Listen(IMasterBoard board)
            {
                MasterBoardListener listener = new MasterBoardListener();
                // The entry is prefixed with the domain name, which proves the handler ran in the
                // client domain. The board is reached there through a remoting proxy.
                listener.PushButtonDown += (s, a) => { lock (heard) heard.Add(AppDomain.CurrentDomain.FriendlyName + ": " + a.PushButton.Name + " down"); };
                board.AddListener(listener);
            }

            public string[] Heard()
            {
                lock (heard) return heard.ToArray();
            }
        }

        [Fact]
        public void AListenerInAnotherAppDomainHearsTheBoardsEvents()
        {
            UseBoards(SibBoard("LIB00001"));
            MasterBoard board = OpenBoard();
            AppDomain domain = CreateDomain("client");
            try
            {
                // The client is created in the other domain and used through a proxy. The board
                // passed to Listen crosses as IMasterBoard.
                RemoteClient client = (RemoteClient)domain.CreateInstanceAndUnwrap(typeof(RemoteClient).Assembly.FullName, typeof(RemoteClient).FullName);
                client.Listen(board);
                boardsim_sib_event("LIB00001", 0xFFFB, new byte[] { 3 }, 1);
                // The event arrives asynchronously across domains, so the test waits before
                // asserting that exactly one entry came in.
                WaitFor(() => client.Heard().Length > 0);
                Assert.Equal(new[] { "client: Push Button 1 down" }, client.Heard());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void DeviceLoaderMakesSubboardsOfTheRegisteredDeviceClasses()
        {
            UseBoards(SibBoard("LIB00001", "sib_subboard_type = LIBTEST\n"));
            DeviceLoader loader = DeviceLoader.Instance;
            // Reloading drops classes registered earlier, including ProbeDevice from the events
            // test, so only the SP35 plug-in class remains.
            loader.ReloadPlugins();
            Assert.Equal(new[] { typeof(SP35_PMA5110_Device) }, loader.GetLoadedDeviceExtensions().Select(d => d.GetType()));
            MasterBoard board = OpenBoard();
            // A LIBTEST sub-board with no registered class falls back to DefaultDevice.
            Assert.IsType<DefaultDevice>(board.GetConnectedSubboards().Single());

            loader.RegisterDeviceExtension(typeof(ProbeDevice));
            Assert.Equal(new[] { typeof(SP35_PMA5110_Device), typeof(ProbeDevice) }, loader.GetLoadedDeviceExtensions().Select(d => d.GetType()));
            // Registering a class does not affect sub-boards already built. Reset rebuilds them
            // with ProbeDevice.
            board.Reset();
            Assert.IsType<ProbeDevice>(board.GetConnectedSubboards().Single());

            loader.ReloadPlugins(); // the open board resets itself with the plug-ins loaded anew
            // The reload again drops ProbeDevice, and the board's own reset finishes
            // asynchronously, so the test waits for both Ok status and DefaultDevice.
            WaitFor(() => board.Status == MasterBoardStatus.Ok && board.GetConnectedSubboards().SingleOrDefault() is DefaultDevice);
        }
    }
}
