/*
 * Exercises the SP35 sub-board interface of the master board with serial SIB20001, driving it the
 * way a client program would. xUnit builds a new instance for each test, so the constructor opens
 * and resets the board before every test and Dispose closes it afterwards. Most tests first pick a
 * mode with Reset, because many calls are allowed only in certain modes. The listener events are
 * gathered by Listen into a blocking queue, and Next takes them from it with a timeout. Several
 * tests also send a command-sequence string through ExecuteCommandSequence and compare its text
 * result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;
using IxviTec.Client;
using IxviTec.Server;
using SIBInterfaceSP35;
using Xunit;

namespace PeldeLor.Tests
{
    // The SP35 sub-board of the SIB V2.0 stand-in (serial SIB20001 of the default settings),
    // plugged in anew, opened and reset for each test and closed after it.
    public sealed class SP35DeviceTests : IDisposable
    {
        /// <summary>
        /// Native export of libboardsim. It raises the board event code for the board with this
        /// serial, with the first n bytes of data as payload. The tests ignore its return value.
        /// </summary>
        [DllImport("libboardsim.so")]
        static extern int boardsim_sib_event(string serial, int code, byte[] data, int n);

        readonly MasterBoard board;
        /// <summary>
        /// The first connected subboard, cast to the SP35 interface. The constructor throws if
        /// there is no subboard or if it is of another type.
        /// </summary>
        readonly ISP35Device sp;

        public SP35DeviceTests()
        {
            ProgramWindow.UseSettings(null);     // also frees the board if the program window holds it
            // Configuration is loaded only after the program window has let go of the board, and
            // before the FT2232 device that names the board is built.
            SibConfiguration.ConfigureFromAppConfig();
            var ft = new Ft2232Device();
            // Serial and description pick the board to open. The serial must match the one passed
            // to boardsim_sib_event, or injected events reach no listener here.
            ft.Set_SerialNumber("SIB20001");
            ft.Set_Description("SIB V2.0");
            board = new MasterBoard(ft);
            board.Open();
            board.Reset();
            // Open and Reset must come first; the subboard list is read only after them.
            sp = (ISP35Device)board.GetConnectedSubboards()[0];
        }

        public void Dispose()
        {
            // Closing after each test lets the next test's constructor open the same board again.
            board.Close();
        }

        /// <summary>
        /// Builds n bytes from f(i), keeping only the low 8 bits of each value. For example,
        /// Bytes(3, i =&gt; i + 1) gives {1, 2, 3}, and a value of 259 would become 3.
        /// </summary>
        static byte[] Bytes(int n, Func<int, int> f)
        {
            return Enumerable.Range(0, n).Select(i => (byte)f(i)).ToArray();
        }

        // The device's events as a listener gets them (on a thread-pool thread), in arrival order.
        // Listeners are keyed by their remoting URI, so a local one is marshalled first, as a
        // remote client's would be.
        BlockingCollection<EventArgs> Listen()
        {
            var events = new BlockingCollection<EventArgs>();
            var listener = new PmaListener();
            RemotingServices.Marshal(listener);
            listener.BreakpointReached += (s, e) => events.Add(e);
            listener.I2CSlaveModeDataReceived += (s, e) => events.Add(e);
            listener.I2CSlaveModeReadRequested += (s, e) => events.Add(e);
            listener.SPISlaveModeDataReceived += (s, e) => events.Add(e);
            listener.UartDataReceived += (s, e) => events.Add(e);
            // The listener is registered only after every handler is attached, so no event raised
            // after registration is lost.
            sp.AddListener(listener);
            return events;
        }

        /// <summary>
        /// TryTake waits up to ms milliseconds. On timeout e stays null and the cast yields null,
        /// which tests check with Assert.Null to show that nothing arrived. An event of another
        /// type arriving first makes the cast throw.
        /// </summary>
        static T Next<T>(BlockingCollection<EventArgs> events, int ms = 2000) where T : EventArgs
        {
            EventArgs e;
            events.TryTake(out e, ms);
            return (T)e;
        }

        // Debug-mode code at 0x4000: LJMP 0x4100; at 0x4100: NOP, NOP, NOP, SJMP $ (at 0x4103).
        void LoadCode()
        {
            // Flash is erased and written in Program mode, then the chip is reset into Debug mode
            // so the stepping and breakpoint calls can run this code.
            sp.Reset(OperationMode.Program);
            sp.EraseSectors(3);
            sp.FlashLineWrite(0x4000, new byte[] { 0x02, 0x41, 0x00 });
            sp.FlashLineWrite(0x4100, new byte[] { 0x00, 0x00, 0x00, 0x80, 0xFE });
            sp.Reset(OperationMode.Debug);
        }

        [Fact]
        public void ResetLatchesTheModeAndCountsPp2Pulses()
        {
            sp.Reset(OperationMode.Test);
            Assert.Equal(OperationMode.Test, sp.OperationMode);
            sp.SetSfr(0xF0, 0x5A);
            Assert.Equal(0x5A, sp.ReadSfr(0xF0));

            sp.ResetPp2Counter();
            // Each Normal-mode reset adds one pulse to the counter that was just cleared, so the
            // count is 2.
            sp.Reset(OperationMode.Normal);
            sp.Reset(OperationMode.Normal);
            Assert.Equal(2, sp.ReadPp2Counter());
            Assert.Throws<ApplicationException>(() => sp.I2CRead(1));   // a Normal-mode chip does not answer

            // The four calls are queued in one transaction. Execute returns their results by
            // position, so index 3 is the ReadPp2Counter result, and it is 0 because the counter
            // was cleared earlier in the same transaction.
            ITransaction t = board.CreateTransaction();
            sp.ResetPp2Counter(t);
            sp.SetMultiplexer(0x21, t);
            sp.EnableClockOscillator(t);
            sp.ReadPp2Counter(t);
            Assert.Equal(0, (int)t.Execute(sp.Timeout)[3]);
            // Bit 0x800 of port Y is set only while the clock oscillator is enabled; the next line
            // checks that it clears again.
            Assert.Equal(0x800, sp.GpioRead(GpioPort.Y) & 0x800);
            sp.DisableClockOscillator();
            Assert.Equal(0, sp.GpioRead(GpioPort.Y) & 0x800);

            // A command without a return value gives null, and the mode it sets is seen through
            // the device object too.
            Assert.Null(board.ExecuteCommandSequence("@BOARD0:ResetSP35 Program"));
            Assert.Equal(OperationMode.Program, sp.OperationMode);
            Assert.Equal("0", board.ExecuteCommandSequence("@BOARD0:PP2Counter:Read?"));

            sp.DutRevision = DutRevision.Sp37A1;
            // With revision Sp37A1 SetMargin returns the margin it set. CodeLockStatusAndMargin
            // expects 0 from the default revision.
            Assert.Equal(0x4C, sp.SetMargin(0x4C));
        }

        // CheckErased(3): the sectors still holding data; in Test mode the command returns -1 and
        // leaves the chip's answer on the bus.
        int NotErased()
        {
            int r = sp.CheckErased(3);
            // In Test mode the returned -1 is dropped and the chip's first byte on the bus is used
            // instead, so both modes yield the same count.
            return sp.OperationMode == OperationMode.Test ? sp.I2CRead(1)[0] : r;
        }

        [Fact]
        public void FlashLinesAndBlocksReadBackInProgramAndTestMode()
        {
            // The line is 32 bytes of i * 7 (0, 7, ..., 217) and the block 70 bytes counting down
            // from 255 to 186. Neither needs truncation.
            byte[] line = Bytes(32, i => i * 7), block = Bytes(70, i => 255 - i);
            foreach (OperationMode mode in new[] { OperationMode.Program, OperationMode.Test })
            {
                sp.Reset(mode);
                sp.EraseSectors(3);
                Assert.Equal(0, NotErased());
                sp.FlashLineWrite(0x4020, line);
                sp.FlashBlockWrite(0x4100, block);
                Assert.Equal(line, sp.FlashLineRead(0x4020));
                // Only the first 70 bytes of the block read are compared.
                Assert.Equal(block, sp.FlashBlockRead(0x4100, 70).Take(70));
                Assert.Equal(1, NotErased());

                ITransaction t = board.CreateTransaction();
                // Writes 32 bytes of block starting at offset 38, which is exactly block[38..69]
                // (70 - 38 = 32). Result 1 of the transaction is the FlashBlockRead that follows
                // it.
                sp.FlashLineWrite(0x4200, block, 38, 32, t);
                sp.FlashBlockRead(0x4200, 32, t);
                Assert.Equal(block.Skip(38), (byte[])t.Execute(sp.Timeout)[1]);
            }
            Assert.Equal(sp.FlashLineRead(0x4020, true), sp.FlashLineRead(0x4020));   // reduced form
            // The loop left the chip in Test mode, so this erase and the reads after it run in
            // Test mode.
            sp.DutRevision = DutRevision.Sp37A1;                     // the Test-mode erase then reads its result
            Assert.Equal(0, sp.EraseSectors(3, false));
            Assert.Equal(Bytes(32, i => 0xD1), sp.FlashLineRead(0x4020));

            // A scripting sequence runs as one transaction and gives each command's result.
            sp.Reset(OperationMode.Program);
            // The three results are joined by ';': "0" from Erase, nothing from WriteLine, and 32
            // values from ReadLine. 16448 is 0x4040, and the 30 bytes after 7 and 8 read back as
            // 0.
            Assert.Equal("0;;{7,8," + string.Join(",", new string[30].Select(x => "0")) + "}",
                board.ExecuteCommandSequence("@BOARD0:Flash:Erase 3;WriteLine 16448,{7,8};ReadLine 16448"));
        }

        [Fact]
        public void ProgramPmaWritesAHexFileThatReadsBackLineByLine()
        {
            // 100 bytes give seven HEX data records of at most 16 bytes: six full ones and a last
            // one of 4 bytes at 0x4060.
            byte[] code = Bytes(100, i => i * 3 + 1);
            var hex = new StringBuilder();
            for (int a = 0; a < code.Length; a += 16)
            {
                // The Intel HEX checksum covers the byte count, both address bytes and the data.
                // For the first record, 16 + 0x40 + 0x00 = 80 before the data bytes are added.
                int n = Math.Min(16, code.Length - a), addr = 0x4000 + a, sum = n + (addr >> 8) + (addr & 0xFF);
                hex.AppendFormat(":{0:X2}{1:X4}00", n, addr);
                for (int i = 0; i < n; i++) { hex.AppendFormat("{0:X2}", code[a + i]); sum += code[a + i]; }
                // Two's complement of the low byte, so that all the record's bytes sum to 0 modulo
                // 256.
                hex.AppendFormat("{0:X2}\n", -sum & 0xFF);
            }
            // End-of-file record, which the record loop never produces.
            hex.Append(":00000001FF\n");
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, hex.ToString());
                foreach (OperationMode mode in new[] { OperationMode.Program, OperationMode.Test })
                {
                    sp.Reset(mode);
                    sp.EraseSectors(3);
                    sp.ProgramPma(path);
                    for (int a = 0; a < code.Length; a += 32)
                        Assert.Equal(code.Skip(a).Take(32), sp.FlashLineRead(0x4000 + a).Take(Math.Min(32, code.Length - a)));
                }
                sp.Reset(OperationMode.Program);
                sp.EraseSectors(3);
                // The path is quoted inside the command string, and a successful ProgramPma
                // command returns null.
                Assert.Null(board.ExecuteCommandSequence("@BOARD0:ProgramPma \"" + path + "\""));
                Assert.Equal(code.Take(32), sp.FlashLineRead(0x4000));

                // An image that ends below 0x4000 is written whole from 0x4000.
                File.WriteAllText(path, ":040000001122334452\n:00000001FF\n");
                foreach (OperationMode mode in new[] { OperationMode.Program, OperationMode.Test })
                {
                    sp.Reset(mode);
                    sp.EraseSectors(3);
                    sp.ProgramPma(path);
                    Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, sp.FlashLineRead(0x4000).Take(4));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary HEX file is always removed.
                File.Delete(path);
            }
        }

        [Fact]
        public void FlashCrcCheckPassesOverProgrammedLinesAndFailsAfterAChange()
        {
            sp.Reset(OperationMode.Program);
            sp.EraseSectors(3);
            sp.FlashBlockWrite(0x4000, Bytes(96, i => i));
            FlashCheckCrcItem first = sp.FlashCheckCrcEx();
            // No matching CRC is stored yet, so the check fails, but first.Crc already holds the
            // computed value used below.
            Assert.Equal(CrcError.CrcFailed, first.CrcError);

            byte[] last = sp.FlashLineRead(0x5760);        // the CRC is kept big-endian at 0x577D
            // 0x5760 + 29 = 0x577D: offset 29 takes the high byte and offset 30 the low byte.
            last[29] = (byte)(first.Crc >> 8);
            last[30] = (byte)first.Crc;
            sp.FlashLineWrite(0x5760, last);
            FlashCheckCrcItem ok = sp.FlashCheckCrcEx();
            Assert.Equal(CrcError.None, ok.CrcError);
            // Storing the CRC must leave the computed value unchanged, or this equality would not
            // hold.
            Assert.Equal(first.Crc, ok.Crc);

            sp.FlashLineWrite(0x4020, Bytes(32, i => 0xEE));
            // Changing any programmed line after the CRC was stored makes the check fail again,
            // and the next lines show it fails in Test mode too.
            Assert.Equal(CrcError.CrcFailed, sp.FlashCheckCrcEx().CrcError);
            sp.Reset(OperationMode.Test);
            Assert.Equal(CrcError.CrcFailed, sp.FlashCheckCrcEx().CrcError);
#pragma warning disable 618
            Assert.Equal(CrcError.CrcFailed, sp.FlashCheckCrc());
#pragma warning restore 618
            sp.EraseSectors(3);                            // no code lock left armed for other tests
        }

        [Fact]
        public void CodeLockStatusAndMargin()
        {
            sp.Reset(OperationMode.Program);
            sp.EraseSectors(3);
            sp.FlashLineWrite(0x4000, Bytes(32, i => i + 1));
            Status status = sp.ReadStatus();
            // Right after erase and a plain write, the status must show no errors.
            Assert.Equal(0, status.ErrorCount);
            Assert.False(status.CrcFail || status.LengthExecError);

            sp.SetCodeLock();
            Assert.Equal(Bytes(32, i => 0xD1), sp.FlashLineRead(0x4000));   // a locked sector reads blank
            sp.FlashLineWrite(0x4020, Bytes(32, i => 1));
            // The write into the locked sector is not rejected by an exception; it shows up in the
            // status as LengthExecError with an error count of 1.
            status = sp.ReadStatus();
            Assert.True(status.LengthExecError);
            Assert.Equal(1, status.ErrorCount);

            // After this erase the sector accepts writes again and reads back what was written.
            sp.EraseSectors(1);
            sp.FlashLineWrite(0x4000, Bytes(32, i => 2));
            Assert.Equal(Bytes(32, i => 2), sp.FlashLineRead(0x4000));
            Assert.Equal(0, sp.SetMargin(3));                                     // Sp37A0 reads no reply
        }

        [Fact]
        public void MeasurementsInBothModesGiveTheValuesComputedFromTheRawSettings()
        {
            // boards.conf SIB20001: raw_v 3000 mV, raw_t 750 (25 degC), raw_a 1000, raw_p 2300
            sp.Reset(OperationMode.Program);
            MeasureVoltageItem v = sp.MeasureSupplyVoltageProgrammingMode();
            // Raw voltage in integer math: 3000 * 1024 / 3600 = 853.
            Assert.Equal(new[] { 3000, 3000 * 1024 / 3600 }, new[] { v.CompensatedVoltage, v.RawVoltage });
            MeasureTemperatureItem temp = sp.MeasureTemperatureProgrammingMode();
            Assert.Equal(new[] { 25, 750 }, new[] { temp.CompensatedTemperature, temp.RawTemperature });
            MeasureAccelerationItem a = sp.MeasureAccelerationProgrammingMode(64);
            // Compensated acceleration at gain 64: 1000 * 64 / 128 = 500.
            Assert.Equal(new[] { 500, 1000, 750 }, new[] { a.CompensatedAcceleration, a.RawAcceleration, a.RawTemperature });
            MeasurePressureItem p = sp.MeasurePressureProgrammingMode(192, 5);
            // Compensated pressure at 192: 2300 * 192 / 128 = 3450.
            Assert.Equal(new[] { 2300 * 192 / 128, 2300, 750 }, new[] { p.CompensatedPressure, p.RawPressure, p.RawTemperature });

            // The direct forms answer a status and put the value big-endian at the given XDATA address.
            sp.Reset(OperationMode.Debug);
            Assert.Equal(StatusCode.OK, sp.MeasureSupplyVoltage(0x40));
            Assert.Equal(StatusCode.OK, sp.MeasureTemperature(0x42));
            // The three values go to 0x40, 0x42 and 0x44, two bytes each, so a single 6-byte XDATA
            // read at 0x40 covers them all. The pressure call gives no address and is not read
            // back.
            Assert.Equal(StatusCode.OK, sp.MeasureAcceleration(64, 100, 1, 0x44));
            Assert.Equal(StatusCode.OK, sp.MeasurePressure(32, 200));
            byte[] x = ((IPMA5110Device)sp).ReadXDataBlock(0x40, 6);
            // Acceleration with 64 and 100: (1000 - 100) * 64 / 128 = 450.
            Assert.Equal(new[] { 3000, 25, (1000 - 100) * 64 / 128 }, new[] { x[0] << 8 | x[1], x[2] << 8 | x[3], x[4] << 8 | x[5] });
        }

        [Fact]
        public void PmaGpioWritesReadBackAndPulsesCount()
        {
            sp.PmaGpioDirectionWrite(0x3FF, 0x2A5);
            Assert.Equal(0x2A5, sp.PmaGpioDirectionRead());
            sp.PmaGpioWrite(0x3FF, 0x15A);
            Assert.Equal(0x15A, sp.PmaGpioRead());
            // The query must return the same three words that were sent.
            Assert.Equal(new short[] { 0x01, 0x3F8, 0x00 }, sp.PmaGpioQuery(1000, 0x3FF, new short[] { 0x01, 0x3F8, 0x00 }));
            sp.PmaGpioWrite(1000, 0x0F0, new short[] { 0x10, 0x30, 0x70 });
            // The two samples both read the last value of the written sequence, 0x70.
            Assert.Equal(new short[] { 0x70, 0x70 }, sp.PmaGpioRead(1000, 2));

            sp.ResetPp2Counter();
            sp.PmaGpioPulse(1000, 0x004, 3);      // logical bit 2 is PP2
            Assert.Equal(3, sp.ReadPp2Counter());
        }

        [Fact]
        public void I2CReachesTheChipAndTheBoardsOwnSlave()
        {
            sp.Reset(OperationMode.Test);
            sp.I2CBaudrate = 400;
            sp.I2CWrite(new byte[] { 0x42, 0x10, 0x77 });             // test-mode XDATA write
            // By the 8-bit I2C address convention, 0x6C is the write address and 0x6D, with the
            // low bit set, the read address of the same slave.
            sp.I2CWrite(0x6C, new byte[] { 0x45, 0x10 });
            Assert.Equal(new byte[] { 0x77 }, sp.I2CRead(0x6D, 1));
            // A read without an address returns the same byte as the addressed read.
            Assert.Equal(new byte[] { 0x77 }, sp.I2CRead(1));

            BlockingCollection<EventArgs> events = Listen();
            // The 7-bit slave address 0x50 appears on the bus as 0xA0 for writes and 0xA1 for
            // reads.
            sp.EnableI2CSlaveMode(0x50);
            sp.SetI2CReadRequestData(new byte[] { 9, 8, 7 });
            sp.I2CWrite(0xA0, new byte[] { 1, 2 });                     // the board's master to its own slave
            Assert.Equal(new byte[] { 1, 2 }, Next<SlaveModeDataReceivedEventArgs>(events).GetData());
            Assert.Equal(new byte[] { 9, 8, 7 }, sp.I2CRead(0xA1, 3));
            Assert.Equal(3, Next<SlaveModeReadRequestedEventArgs>(events).ReadCount);
            sp.DisableI2CSlaveMode();
            // Once slave mode is off, nothing answers at 0xA1 and the read throws.
            Assert.Throws<ApplicationException>(() => sp.I2CRead(0xA1, 3));
        }

        [Fact]
        public void SpiUartAndLf()
        {
            BlockingCollection<EventArgs> events = Listen();
            sp.SpiEnable();
            sp.SpiConfigure(new SpiConfiguration { DataRate = 1000000, DataLength = 8 });
            Assert.Equal(new byte[] { 1, 2, 3 }, sp.SpiQuery(new byte[] { 1, 2, 3 }));   // MOSI looped to MISO

            sp.EnableSPISlaveMode();
            sp.SetSPIReadRequestData(new byte[] { 0xCA, 0xFE });
            // In slave mode the query returns the preset read data, and the bytes sent arrive as a
            // SlaveModeDataReceived event.
            Assert.Equal(new byte[] { 0xCA, 0xFE }, sp.SpiQuery(new byte[] { 5, 6 }));
            Assert.Equal(new byte[] { 5, 6 }, Next<SlaveModeDataReceivedEventArgs>(events).GetData());
            sp.DisableSPISlaveMode();
            sp.SpiDisable();

            // Nothing in the library sends UART data: the stand-in board's test export makes it
            // arrive as the board's event 0xF014.
            sp.UartBaudrate = 115200;
            Assert.Equal(115200, sp.UartBaudrate);
            boardsim_sib_event("SIB20001", 0xF014, new byte[] { 0x41, 0x42 }, 2);
            Assert.Equal(new byte[] { 0x41, 0x42 }, Next<UartDataReceivedEventArgs>(events).GetData());

            // LF configuration and writing are checked only for completing without an exception.
            sp.LFConfigure(new LFConfiguration { DataRate = 4000, DutyCycle = 50, DutyCycleType = DutyCycleType.B, ValidBits = 7 });
            sp.LFWrite(new byte[] { 0x55, 0xAA });
        }

        [Fact]
        public void UartEnableReachesTheBoard()
        {
            BlockingCollection<EventArgs> events = Listen();
            sp.IsUartEnabled = false;
            Assert.False(sp.IsUartEnabled);
            boardsim_sib_event("SIB20001", 0xF014, new byte[] { 0x41 }, 1);     // a disabled UART receives nothing
            // The short timeout makes Next return null when no event came.
            Assert.Null(Next<UartDataReceivedEventArgs>(events, 500));
            sp.IsUartEnabled = true;
            Assert.True(sp.IsUartEnabled);
            boardsim_sib_event("SIB20001", 0xF014, new byte[] { 0x42 }, 1);
            Assert.Equal(new byte[] { 0x42 }, Next<UartDataReceivedEventArgs>(events).GetData());
        }

        [Fact]
        public void DebugMemoryPcAndSteps()
        {
            LoadCode();
            var pma = (IPMA5110Device)sp;        // XDATA access is declared there, on the same device
            pma.SetXData(0x20, 0x99);
            sp.SetIdata(0x30, 0x44);
            sp.SetSfrBlock(0xE0, new byte[] { 0x12 });
            Assert.Equal(new[] { 0x99, 0x44, 0x12 }, new[] { pma.ReadXData(0x20), sp.ReadIdata(0x30), sp.ReadSfr(0xE0) });
            sp.SetIdataBlock(0x00, Bytes(8, i => i + 0x10));
            // 8051 SFR 0x82 is DPL and 0x83 is DPH, so once mapped these bytes form the data
            // pointer 0x5634.
            pma.SetXDataBlock(0x82, new byte[] { 0x34, 0x56 });
            sp.ExecuteMemoryMappedSfr();                                   // SFRs from XDATA 0x80-0xFF
            Assert.Equal(0x5634, sp.ReadRegisters().dataPointer);

            sp.SetPc(0x4000);
            // One step executes the LJMP at 0x4000, so the PC becomes 0x4100.
            sp.SingleStep();
            Assert.Equal(0x4100, sp.ReadPc());
            sp.Step();
            Registers8051 r = sp.ReadRegisters();
            Assert.Equal(0x4101, r.programCounter);
            // The 8051 registers R0-R7 of bank 0 live at IDATA 0x00-0x07, which were set above.
            Assert.Equal(Bytes(8, i => i + 0x10), r.registers);

            // The test expects the called ROM function, given 100 as its last argument, to return
            // the register set unchanged.
            RegisterSet rs = sp.ExecuteFunctionFromRom(0x1234, new RegisterSet(1, 2, 3, 4, 5, 6, 7, 8, 0xBEEF), 100);
            Assert.Equal("1 2 3 4 5 6 7 8 BEEF", string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8:X}", rs.R0, rs.R1, rs.R2, rs.R3, rs.R4, rs.R5, rs.R6, rs.R7, rs.DataPointer));
            sp.ExecuteCodeFromFlash();
            Assert.Equal(0x4103, sp.ReadPc());                             // ran to its SJMP $
        }

        [Fact]
        public void BreakpointsStopTheRunAndRaiseTheEvent()
        {
            LoadCode();
            BlockingCollection<EventArgs> events = Listen();
            sp.SetPc(0x4000);
            sp.PollBreakpoint(0x4100);
            sp.SingleStep();
            // The single step lands on the polled address, which raises the event with that
            // address.
            Assert.Equal(0x4100, Next<BreakpointReachedEventArgs>(events).Breakpoint);

            // The run stops at the first argument, 0x4102; 0x4200 is never reached.
            sp.RunUntil(0x4102, 0x4200);
            Assert.Equal(0x4102, Next<BreakpointReachedEventArgs>(events).Breakpoint);
            Assert.Equal(0x4102, sp.ReadPc());

            sp.SetPc(0x4000);
            // 0x4300 lies outside the loaded code, so only 0x4103 can be hit.
            sp.PollBreakpoints(0x4300, 0x4103);
            sp.RunInterruptible();                                          // runs to its SJMP $ at 0x4103
            Assert.Equal(0x4103, Next<BreakpointReachedEventArgs>(events).Breakpoint);

            sp.SetPc(0x4000);
            // No event is taken after this run. The null checked at the end shows that neither
            // this run nor the step past the stopped poll queued one.
            sp.RunUntilBreakpoint(0x4101);
            Assert.Equal(0x4101, sp.ReadPc());
            sp.PollBreakpoint(0x4102);
            sp.StopRunUntil();
            sp.Step();
            Assert.Equal(0x4102, sp.ReadPc());
            Assert.Null(Next<BreakpointReachedEventArgs>(events, 300));
        }

        [Fact]
        public void SelfTestsAndRevisionNumbers()
        {
            // The checks leave their one-byte result (0 = as expected) on the bus for an I2C read.
            sp.Reset(OperationMode.Test);
            sp.WriteFlashCheckerboard(InversionSelection.NoInversion);
            sp.ReadFlashCheckerboard(InversionSelection.NoInversion);
            Assert.Equal(new byte[] { 0 }, sp.I2CRead(1));
            sp.ReadFlashCheckerboard(InversionSelection.Inversion);
            // Reading with inversion after a write without it must report a mismatch, 1.
            Assert.Equal(new byte[] { 1 }, sp.I2CRead(1));

            sp.WriteFlashDiag(Diagonal.DiagonalSelection);
            sp.ReadFlashDiag(Diagonal.DiagonalSelection);
            Assert.Equal(new byte[] { 0 }, sp.I2CRead(1));
            sp.FlashLineWrite(0x4020, new byte[32]);
            sp.ReadFlashDiag(Diagonal.DiagonalSelection);
            // Overwriting a line with zeros breaks the diagonal pattern, so the check reports 1.
            Assert.Equal(new byte[] { 1 }, sp.I2CRead(1));

            sp.SetFlashToOnes();
            Assert.Equal(Bytes(32, i => 0xFF), sp.FlashLineRead(0x5000));
            sp.CheckIfFlashIsSetToOnes();
            Assert.Equal(new byte[] { 0 }, sp.I2CRead(1));
            sp.RomTest();
            // Only one byte is read after both tests, so the result of RomTest alone is never
            // checked.
            sp.MemoryTest();
            Assert.Equal(new byte[] { 0 }, sp.I2CRead(1));

            Assert.Equal(0, sp.VinTests());                                 // Test mode: PP0 PP1 PP2 low
            sp.VoutTests(PortDirection.PP0 | PortDirection.PP2, 0x05);
            // With PP0 and PP2 driven by 0x05, VinTests reads back 0x05.
            Assert.Equal(0x05, sp.VinTests());
            // the chip's product information page (stand-in defaults 0x0101 and 0x0001)
            Assert.Equal(new[] { 0x0101, 0x0001 }, new[] { sp.ReadManuRevNumber(false), sp.ReadCstRevNumber(true) });
        }

        [Fact]
        public void CallsInTheWrongModeOrOutOfRangeThrow()
        {
            sp.Reset(OperationMode.Debug);
            // Flash, CRC and margin calls are refused in Debug mode, and memory calls are refused
            // in Program mode below.
            Assert.Throws<InvalidOperationException>(() => sp.FlashLineRead(0x4000));
            Assert.Throws<InvalidOperationException>(() => sp.EraseSectors(3));
            Assert.Throws<InvalidOperationException>(() => sp.FlashCheckCrcEx());
            Assert.Throws<InvalidOperationException>(() => sp.SetMargin(1));
            Assert.Throws<InvalidOperationException>(() => sp.ProgramPma(new byte[0]));
            sp.Reset(OperationMode.Program);
            Assert.Throws<InvalidOperationException>(() => ((IPMA5110Device)sp).ReadXData(0x10));
            Assert.Throws<InvalidOperationException>(() => sp.SetIdata(0x10, 1));

            // Code addresses must fit 16 bits and be non-negative, and multiplexer and I2C address
            // values must fit in 8 bits.
            Assert.Throws<ArgumentOutOfRangeException>(() => sp.FlashLineRead(0x10000));
            Assert.Throws<ArgumentOutOfRangeException>(() => sp.FlashBlockRead(-1, 32));
            Assert.Throws<ArgumentOutOfRangeException>(() => sp.PollBreakpoint(0x10000));
            Assert.Throws<ArgumentOutOfRangeException>(() => sp.SetMultiplexer(0x100));
            Assert.Throws<ArgumentOutOfRangeException>(() => sp.I2CWrite(0x100, new byte[1]));
            Assert.Throws<ArgumentOutOfRangeException>(() => sp.ExecuteFunctionFromRom(0x10000, new RegisterSet()));
        }

        [Fact]
        public void AChipReplyWithoutItsCrcIsRejected()
        {
            sp.Reset(OperationMode.Program);
            // Reset the chip into Test mode behind the device's back: its line read then answers
            // 32 bytes without the CRC the Program-mode read checks.
            sp.GpioWrite(GpioPort.X, 0x203, 0);
            sp.GpioWrite(GpioPort.X, 0x200, 0x200);
            Exception e = Assert.Throws<ApplicationException>(() => sp.FlashLineRead(0x4000));
            // The exception message must name the CRC.
            Assert.Contains("CRC", e.Message);
        }
    }
}
