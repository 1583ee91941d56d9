/*
 * Drives an FtdiJtag adapter to load a Spartan-3 FPGA, or to erase and program an XCF
 * configuration PROM. Each public operation first reads the chain's IDCODEs through GetScanChain,
 * finds the target by name prefix, and computes how many padding bits the other devices need on
 * each side. WriteIR and WriteDR then shift each instruction or data word through the whole chain
 * in one pass. They fill the other devices' instruction registers with ones and their one-bit data
 * registers with zeros.
 */
namespace IxviTec.Server.Jtag {
    using System;
    using System.Collections;
    using System.Threading;
    using IxviTec.Client;

    //
    //  Programmer for SIB018x-compliant devices that use JTAG as
    //  primary communication mechanism between FPGA and MCU.
    //
    //  Supports:
    //      - Spartan-3 FPGAs by Xilinx
    //      - Configuration PROMs by Xilinx
    //
    internal class JtagProgrammer {
        /// <summary>
        /// All TAP state lives in this adapter, so each operation's sequence of shifts assumes
        /// nothing else moves it in between.
        /// </summary>
        private FtdiJtag jtag;

        public JtagProgrammer(FtdiJtag jtag) {
            this.jtag = jtag;
        }

        public FtdiJtag FtdiJtag {
            get { return this.jtag; }
        }

        //
        // Programs the XC3S1000 Spartan-3 FPGA of the SIB018x baseboard.
        //
        public void ProgramXc3s(BitFile bitFile) {
            // Opcodes are 6 bits wide here, matching the IrLength that GetScanChain records for
            // XC3S parts.
            byte[] JPROGRAM = new byte[] { 11 };
            byte[] CFG_IN = new byte[] { 5 };
            byte[] JSTART = new byte[] { 13 };
            byte[] JSHUTDOWN = new byte[] { 12 };
            byte[] BYPASS = new byte[] { 0x3F };

            JtagDevice[] chain = this.GetScanChain();
            int index = this.IndexOf(chain, "XC3S");
            if (index == -1)
                throw new IxviTecException("No XC3S FPGA found.");

            int preIrBits = this.CalculatePreIrBits(chain, index);
            int postIrBits = this.CalculatePostIrBits(chain, index);
            // Align 32 makes the pre and post data padding add up to 32 bits; see
            // CalculatePreDrBits.
            int preDrBits = this.CalculatePreDrBits(chain, index, 32);
            int postDrBits = this.CalculatePostDrBits(chain, index);

            this.WriteIR(JPROGRAM, 6, preIrBits, postIrBits, TapStates.RunTestIdle);
            this.WriteIR(CFG_IN, 6, preIrBits, postIrBits, TapStates.RunTestIdle);

            byte[] configurationWords = new byte[] {
                0xFF, 0xFF, 0xFF, 0xFF,   // Dummy words
                0x55, 0x99, 0xAA, 0x66,   // Synch word
                0x0C,                     // Type 1 write 1 word to command reg.
                0x00,
                0x01,
                0x80,
                0x00, 0x00, 0x00,
                0xE0,
                0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00 };

            // 192 bits covers all 24 bytes of configurationWords.
            this.WriteDR(configurationWords, 192, preDrBits, postDrBits, TapStates.RunTestIdle);

            this.WriteIR(JSTART, 6, preIrBits, postIrBits, TapStates.RunTestIdle);
            // Twelve TCK cycles are clocked after JSTART, before the next instruction is loaded.
            this.jtag.CycleTck(12);
            this.WriteIR(CFG_IN, 6, preIrBits, postIrBits, TapStates.RunTestIdle);

            byte[] configData = new byte[] {
                0x0C, 0x00, 0x01, 0x80, 0x00, 0x00, 0x00, 0x10,     // Type 1 write 1 word to command reg.
                0x00, 0x00, 0x00, 0x00 };

            // Ending in ShiftDR with no post padding leaves the scan open. configData (96 bits,
            // all 12 bytes) and the bit stream then form one continuous data shift: the pre
            // padding comes before configData and the post padding after the bit stream.
            this.WriteDR(configData, 96, preDrBits, 0, TapStates.ShiftDR);

            this.WriteDR(
                bitFile.GetBitStream(),
                bitFile.BitCount, 0, postDrBits,
                TapStates.RunTestIdle);

            // The TAP is reset only after the whole bit stream has been shifted, before the
            // shutdown instructions.
            this.jtag.ResetTapController();

            this.WriteIR(JSHUTDOWN, 6, preIrBits, postIrBits, TapStates.RunTestIdle);
            this.jtag.CycleTck(12);

            this.WriteIR(JSHUTDOWN, 6, preIrBits, postIrBits, TapStates.RunTestIdle);
            // BYPASS is shifted through the adapter directly, as 6 bits with no padding for other
            // devices.
            this.jtag.WriteIR(BYPASS, 0, 6, TapStates.RunTestIdle);

            this.jtag.Flush();
        }

        //
        // Return a flag indicating if the DONE line is driving the corresponding pin on
        // the FTDI or not.
        // This method blocks for max. 0.6s.
        //
        public bool IsDonePinSet() {
            // Configure the DONE pin as input.
            this.jtag.PortDirection &= ~0x80;

            // Read AC port.
            for (int i = 0; i < 6; i++) {
                // Bit 7 is sampled up to six times with a 100 ms sleep after each low reading; the
                // first high reading returns true at once.
                if ((this.jtag.PortValue & 0x80) == 0x80)
                    return true;

                System.Threading.Thread.Sleep(100);
            }

            return false;
        }

        //
        // Erases all configuration memory on the XCF-family PROM of the SIB018x baseboard.
        //
        public void EraseXcs() {
            // Opcodes here are 8 bits wide, matching the IrLength recorded for XCF parts.
            byte[] ISC_ERASE = new byte[] { 0xe8 };
            byte[] ISC_RESET = new byte[] { 0xeb };
            byte[] ADDRESS_INIT = new byte[] { 0xec };
            byte[] ISC_DISABLE = new byte[] { 0xf0 };
            byte[] CSPI_BYPASS_PROM_IR = new byte[] { 0xff };

            JtagDevice[] chain = this.GetScanChain();
            int index = this.IndexOf(chain, "XCF");
            if (index == -1)
                throw new IxviTecException("No XCF configuration PROM found.");

            int preIrBits = this.CalculatePreIrBits(chain, index);
            int postIrBits = this.CalculatePostIrBits(chain, index);
            // Align 0 gives one bypass bit for each device on the TDO side of the PROM.
            int preDrBits = this.CalculatePreDrBits(chain, index, 0);
            int postDrBits = this.CalculatePostDrBits(chain, index);

            this.WriteIR(ISC_DISABLE, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            // This run and the later ones keep the TAP in Run-Test/Idle for the given number of
            // TCK cycles before the next instruction.
            this.jtag.CycleTck(40000);

            this.WriteIR(CSPI_BYPASS_PROM_IR, 8, preIrBits, postIrBits, TapStates.RunTestIdle);

            this.WriteIR(ISC_ERASE, 8, preIrBits, postIrBits, TapStates.RunTestIdle);

            this.WriteIR(ISC_RESET, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            // 16 bits is both bytes of the array.
            this.WriteDR(new byte[] { 0x01, 0x00 }, 16, preDrBits, postDrBits, TapStates.RunTestIdle);
            this.jtag.CycleTck(2);

            this.WriteIR(ADDRESS_INIT, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            this.jtag.CycleTck(4000000);

            this.WriteIR(CSPI_BYPASS_PROM_IR, 8, preIrBits, postIrBits, TapStates.RunTestIdle);

            // Ending in reset leaves every device in Test-Logic-Reset.
            this.jtag.ResetTapController();
            this.jtag.Flush();
        }

        //
        // Program the XCF-family configuration PROM of the SIB018x baseboard with the specified
        // bit file.
        //
        public void ProgramXcs(BitFile bitFile) {
            byte[] ISC_ERASE = new byte[] { 0xe8 };
            byte[] ISC_PROGRAM = new byte[] { 0xea };
            byte[] ISC_PROGRAM_BURST = new byte[] { 0xeb };
            byte[] ADDRESS_SHIFT = new byte[] { 0xed };
            byte[] READ_USER_IR = new byte[] { 0xee };
            byte[] ISC_DISABLE = new byte[] { 0xf0 };
            byte[] CSPI_BYPASS_PROM = new byte[] { 0xff };

            JtagDevice[] chain = this.GetScanChain();
            int index = this.IndexOf(chain, "XCF");
            if (index == -1)
                throw new IxviTecException("No XCF configuration PROM found.");

            int preIrBits = this.CalculatePreIrBits(chain, index);
            int postIrBits = this.CalculatePostIrBits(chain, index);
            int preDrBits = this.CalculatePreDrBits(chain, index, 0x0);
            int postDrBits = this.CalculatePostDrBits(chain, index);

            //
            // Wait for programming algorithm to take effect.
            //
            this.WriteIR(ISC_DISABLE, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            this.jtag.CycleTck(0x1ADB0);

            // Setting CurrentState to TestLogicReset resets the TAP, as GetScanChain does, before
            // the erase instruction is shifted.
            this.jtag.CurrentState = TapStates.TestLogicReset;
            this.jtag.Flush();
            this.WriteIR(ISC_ERASE, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            // Only 6 bits of this byte are shifted as the erase data.
            this.WriteDR(new byte[] { 0x34 }, 6, preDrBits, postDrBits, TapStates.RunTestIdle);
            this.jtag.Flush();

            // Determine amount of data to program.
            int bitCount = bitFile.BitCount;
            byte[] bitStream = bitFile.GetBitStream();

            // One block is 0x200 bytes, the same 0x1000 bits the loop advances on each pass.
            byte[] scrap = new byte[0x200];

            //
            // Write loop for the entire file contents.
            //
            for (int offset = 0; offset < bitCount; offset += 0x1000) {
                // offset counts bits, so each 4096-bit block raises the page number by 32. Offset
                // 0x1000 gives page 32, which is sent below as 20 00, low byte first.
                int pageNumber = offset / 128;

                this.WriteIR(ADDRESS_SHIFT, 8, preIrBits, postIrBits, TapStates.RunTestIdle);

                byte[] shiftArray;

                if (offset + 0x1000 <= bitCount)
                    Buffer.BlockCopy(bitStream, offset / 8, scrap, 0, 512);
                else {
                    // Example: bitCount 10000 gives blocks at 0, 4096 and 8192. The last copies
                    // (10000 - 8192) / 8 = 226 bytes, and the other 286 bytes stay 0xFF, yet all
                    // 4096 bits are still shifted.
                    int remain = (bitCount - offset) / 8;

                    // Clear tail of buffer and copy remaining data.
                    for (int j = 0; j < scrap.Length; j++)
                        scrap[j] = 0xff;

                    Buffer.BlockCopy(bitStream, offset / 8, scrap, 0, remain);
                }

                // Per block, the data goes in first, then the page address under
                // ISC_PROGRAM_BURST, then ISC_PROGRAM with 14000 idle cycles.
                this.WriteDR(scrap, 0x1000, preDrBits, postDrBits, TapStates.RunTestIdle);

                shiftArray = new byte[2];
                shiftArray[0] = (byte)(pageNumber & 0xff);
                shiftArray[1] = (byte)((pageNumber >> 8) & 0xff);
                this.WriteIR(ISC_PROGRAM_BURST, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
                this.WriteDR(shiftArray, 16, preDrBits, postDrBits, TapStates.RunTestIdle);
                this.jtag.CycleTck(2);

                this.WriteIR(ISC_PROGRAM, 8, preIrBits, postIrBits, TapStates.RunTestIdle);

                //
                // Wait for programming algorithm to take effect.
                //
                this.jtag.CycleTck(14000);

                this.jtag.Flush();
            }

            // After the last block the PROM is put back in bypass and the TAP is reset.
            // READ_USER_IR is then shifted before a final reset.
            this.WriteIR(CSPI_BYPASS_PROM, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            this.jtag.ResetTapController();

            this.jtag.Flush();

            this.WriteIR(READ_USER_IR, 8, preIrBits, postIrBits, TapStates.RunTestIdle);
            this.jtag.ResetTapController();

            this.jtag.Flush();
        }

        /// <summary>
        /// Ones are shifted first for the devices on the TDO side, staying in Shift-IR, and then
        /// the opcode follows. If devices lie on the TDI side, ones are shifted for them before
        /// moving to nextState. One Shift-IR pass puts the opcode in the target while the other
        /// devices get all ones, the BYPASS pattern IEEE 1149.1 requires.
        /// </summary>
        private void WriteIR(byte[] data, int bitCount, int preBits, int postBits, TapStates nextState) {
            this.jtag.ShiftBitsIR(preBits, 1, TapStates.ShiftIR);// Shift preIrBits using '1' as fill state.

            if (postBits > 0) {
                this.jtag.WriteIR(data, 0, bitCount, TapStates.ShiftIR);
                this.jtag.ShiftBitsIR(postBits, 1, nextState);  // Shift using '1' as fill state.
            }
            else
                this.jtag.WriteIR(data, 0, bitCount, nextState);
        }

        private void WriteDR(byte[] data, int bitCount, int preBits, int postBits, TapStates nextState) {
            this.WriteDR(data, 0, bitCount, preBits, postBits, nextState);
        }

        /// <summary>
        /// Same pattern as WriteIR, except the padding is zeros, one bit per bypassed device, and
        /// offset is passed through to the adapter unchanged.
        /// </summary>
        private void WriteDR(byte[] data, int offset, int bitCount, int preBits, int postBits, TapStates nextState) {
            this.jtag.ShiftBitsDR(preBits, 0, TapStates.ShiftDR);    // Shift preDrBits using '0' as fill state.

            if (postBits > 0) {
                this.jtag.WriteDR(data, offset, bitCount, TapStates.ShiftDR);
                this.jtag.ShiftBitsDR(postBits, 0, nextState);
            }
            else
                this.jtag.WriteDR(data, offset, bitCount, nextState);
        }

        /// <summary>
        /// After reset, IEEE 1149.1 puts each device's IDCODE, where it has one, into its data
        /// register. Each 32-bit read while shifting in zeros therefore yields the next device's
        /// IDCODE, nearest TDO first. Once every IDCODE has passed out, the shifted-in zeros come
        /// back and end the loop; an all-ones word also ends it. An unknown IDCODE throws.
        /// </summary>
        public JtagDevice[] GetScanChain() {
            byte[] writeArray = new byte[4];
            byte[] readArray = new byte[4];
            ArrayList stack = new ArrayList();

            // Reset TAP controller
            this.jtag.CurrentState = TapStates.TestLogicReset;

            while (true) {
                this.jtag.WriteReadDR(writeArray, 0, readArray, 32, TapStates.ShiftDR);
                // readArray[0] is taken as the least significant byte of the IDCODE.
                uint id = ((uint)readArray[3] << 24) | ((uint)readArray[2] << 16) 
                    | ((uint)readArray[1] << 8) | (uint)readArray[0];

                if (id == 0x00 || id == 0xffffffff)
                    break;

                JtagDevice device = new JtagDevice();
                device.IdCode = id;

                // The top four bits, the version field in IEEE 1149.1, are masked off so any
                // silicon revision matches.
                switch (id & 0xfffffff) {
                    case 0x140d093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S50";
                        break;

                    case 0x1414093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S200";
                        break;

                    case 0x141c093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S400";
                        break;

                    case 0x1428093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S1000";
                        break;

                    case 0x1434093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S1500";
                        break;

                    case 0x1440093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S2000";
                        break;

                    case 0x1448093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S4000";
                        break;

                    case 0x1450093:
                        device.IrLength = 6;
                        device.DeviceName = "XC3S5000";
                        break;

                    //
                    // XCF-family devices
                    //
                    case 0x5044093:
                        device.IrLength = 8;
                        device.DeviceName = "XCF01S";
                        break;

                    case 0x5045093:
                        device.IrLength = 8;
                        device.DeviceName = "XCF02S";
                        break;

                    case 0x5046093:
                        device.IrLength = 8;
                        device.DeviceName = "XCF04S";
                        break;

                    default:
                        throw new IxviTecException(string.Format("Unknown device found. IDCODE = 0x{0:X8}", id));
                }

                stack.Add(device);
            }

            // The TAP is reset again so the caller's sequence starts from Test-Logic-Reset.
            this.jtag.CurrentState = TapStates.TestLogicReset;
            // Reversing puts the device nearest TDI at index 0. Indices below the target are on
            // its TDI side and indices above it on its TDO side, which the padding calculations
            // rely on.
            stack.Reverse();
            return (JtagDevice[])stack.ToArray(typeof(JtagDevice));
        }

        private int IndexOf(JtagDevice[] devices, string deviceName) {
            for (int i = 0; i < devices.Length; i++) {
                // The first match wins, so "XC3S" matches any XC3S part in the chain.
                if (devices[i].DeviceName.StartsWith(deviceName))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Sums the IR lengths of the TDI-side devices, which are shifted after the target's
        /// opcode. For chain [XCF04S, XC3S1000] with target index 1, the result is 8.
        /// </summary>
        private int CalculatePostIrBits(JtagDevice[] devices, int deviceIndex) {
            int postIrBits = 0;

            for (int i = 0; i < deviceIndex; i++)
                postIrBits = postIrBits + devices[i].IrLength;

            return postIrBits;
        }

        /// <summary>
        /// Sums the IR lengths of the TDO-side devices, which are shifted first. For the XCF at
        /// index 0 of that chain, the result is 6.
        /// </summary>
        private int CalculatePreIrBits(JtagDevice[] devices, int deviceIndex) {
            int preIrBits = 0;

            for (int i = deviceIndex + 1; i < devices.Length; i++)
                preIrBits = preIrBits + devices[i].IrLength;

            return preIrBits;
        }

        /// <summary>
        /// Without align, each TDO-side device in bypass needs one zero bit. With align, the result
        /// is the smallest positive value that is -deviceIndex plus a multiple of align. So while
        /// deviceIndex is below align, pre plus post padding equals align: index 1 with align 32
        /// gives 31 + 1 = 32, and index 0 gives 32 + 0.
        /// </summary>
        private int CalculatePreDrBits(JtagDevice[] devices, int deviceIndex, int align) {
            int preDrBits = devices.Length - deviceIndex - 1;

            if (align > 0) {
                preDrBits = -deviceIndex;

                while (preDrBits <= 0)
                    preDrBits = preDrBits + align;
            }

            return preDrBits;
        }

        /// <summary>
        /// One bypass bit for each device on the TDI side.
        /// </summary>
        private int CalculatePostDrBits(JtagDevice[] devices, int deviceIndex) {
            return deviceIndex;
        }
    }
}
