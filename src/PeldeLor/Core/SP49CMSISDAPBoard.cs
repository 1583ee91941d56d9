/*
 * Drives an SP49 sensor through an SP49 interface board over I2C: it flashes hex images, reads
 * flash regions back into HexFileInterpreter objects, runs single measurement and diagnostic
 * commands, and switches the sensor between programming and normal mode. Each exchange is a list
 * of I2C frames sent in one SP49IFBoard.I2C_TransferI2CFrames call with the same trailing
 * arguments, 0x36 and 10000. Requests end in a CRC16 from SIBMessage.crc16_ccitt, high byte first.
 * Replies are read back from the frame buffers after the transfer and checked against the CRC in
 * their last two bytes. Every public hardware operation first calls ConnectToSP49Board and then
 * resets the sensor into programming mode before its transfers; the readouts end by resetting it
 * into normal mode. The selected silicon version and start address in _SelectedSiliconVersion and
 * _SelectedStartadresses pick the address ranges, and only 0x1000_3C00 with one of the four listed
 * versions is accepted by the option and flash methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using SP49_InterfaceBoard_Library;


namespace PeldeLor.Core
{
    /// <summary>
    /// Board implementation of the ProgrammerMainboard overrides for the SP49. Each method builds
    /// its own request bytes and frame lists, so the same command layout (command byte, optional
    /// address or argument bytes, CRC high byte then low byte) recurs in every method.
    /// </summary>
    class SP49CMSISDAPBoard : ProgrammerMainboard
    {
        /// <summary>
        /// The silicon version is left empty and the start address is set to 0xFFFF, so no
        /// option set or flash action applies until both are selected.
        /// </summary>
        public SP49CMSISDAPBoard(SP49BoardDevice Board)
        {
            // These two arrays are what a selector can offer, but the methods below compare the
            // strings and the address literally. Adding a version or a start address here needs
            // matching branches in every method that tests them, or the new choice throws in
            // ProgramHexFile and the readouts.
            SiliconVersions = new string[] { "A11", "A12", "B11", "B12" };
            Startadresses = new uint[] { 0x1000_3C00 };

            _SelectedMainBoard = Board;
            // An empty version string matches none of the four literals, so on its own it is
            // enough to make GetOptionsTree return its empty array.
            _SelectedSiliconVersion = "";
            // 0xFFFF can never equal 0x1000_3C00. Until a real address is set, ProgramHexFile and
            // the readouts throw in their configuration guard, before the board is contacted or
            // any file is read.
            _SelectedStartadresses = 0xFFFF;

            // Runs once per instance; the feature list is only appended to, so a second call would
            // add each entry twice.
            AddAdvancedFeatures();
        }

        private void AddAdvancedFeatures()
        {
            // The list is created only if it does not exist yet. Entries already present are kept
            // and these thirteen are added after them.
            if (SupportedAdvancedFeatures == null)
            {
                SupportedAdvancedFeatures = new List<AdvancedFeature>();
            }

            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadIDAndProductCode);
            SupportedAdvancedFeatures.Add(AdvancedFeature.SetToNMButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadCodeFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadUserConfigFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadBRIRARAConfigFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadBootFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadAccButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadPButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadTButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadVButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.SetShippingState);
            SupportedAdvancedFeatures.Add(AdvancedFeature.TestExtCaps);
            SupportedAdvancedFeatures.Add(AdvancedFeature.DiagRCOsc);
        }

        /// <summary>
        /// Builds the default option tree for the selected configuration. ProgramHexFile later
        /// reads these nodes by position and checks their Text: node 0 must be "Program Flash",
        /// node 2 "Verify Flash" with the CRC child first, and node 3 the run option with "Run
        /// isolated" first. Reordering or renaming nodes here changes what programming does or
        /// makes it throw. Node 1 is never read there, so the erase step runs whatever its check
        /// state.
        /// </summary>
        public override TreeNode[] GetOptionsTree()
        {
            // This empty array is what callers get for any version and address pair other than the
            // supported one.
            TreeNode[] result = new TreeNode[0];

            //depending on Code Startaddress, there are different options
            if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
            {
                //do assignments if applicable
                if (_SelectedStartadresses == 0x1000_3C00)
                {
                    // All four top-level nodes start checked, but the child nodes are created
                    // unchecked. The default run therefore programs, verifies by read-back rather
                    // than CRC, and starts the sensor in normal mode with the isolate pin cleared.
                    result = new TreeNode[4];

                    result[0] = new TreeNode("Program Flash");
                    result[0].Checked = true;

                    result[1] = new TreeNode("Erase Flash");
                    result[1].Checked = true;

                    // The CRC child must stay at index 0 under this node, because ProgramHexFile
                    // tests Nodes[0] both when appending CRCs to the image and when choosing the
                    // verification method.
                    result[2] = new TreeNode("Verify Flash", new TreeNode[] {
                        new TreeNode("Use CRC-method instead of read-back")
                    });
                    result[2].Checked = true;

                    // "Run isolated" is read as Nodes[0] of node 3; ProgramHexFile sets the
                    // isolate pin only when both this node and that child are checked.
                    result[3] = new TreeNode("Run after Download (Normal Mode)", new TreeNode[]
                {
                        new TreeNode("Run isolated")
                });
                    result[3].Checked = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the option rules that go with GetOptionsTree: a single empty string while the
        /// configuration is unsupported, and an empty array for 0x1000_3C00 with one of the listed
        /// versions.
        /// </summary>
        public override string[] GetOptionsRules()
        {
            string[] result = new string[] { "" };

            //depending on Code Startaddress, there are different options
            if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
            {
                //do assignments if applicable
                if (_SelectedStartadresses == 0x1000_3C00)
                {
                    result = new string[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Programs a hex image into the code range 0x1000_3C00 to 0x1000_87FF in a fixed order. It
        /// parses the file and optionally appends CRCs, enters programming mode, and erases. It
        /// then resets into programming mode again and writes 32-byte lines in batches, checks the
        /// final write status, and verifies by CRC or read-back. Next come the optional user config
        /// lock and the flash shutdown, and finally the run mode and the isolate pin are set. Every
        /// failure throws an Exception, and no step after the throw runs.
        /// </summary>
        public override void ProgramHexFile(string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            //create duplicated copy of options
            TreeNode[] options_ = new TreeNode[options.Length];
            // Copies each top-level node together with its children. Later steps read nodes 0, 2
            // and 3 by index, so options must hold at least four entries.
            for (int i = 0; i < options_.Length; i++)
                options_[i] = DeepTreeNodeCopy(options[i]);

            //some basic checks for correct treenode
            bool go_on = true;
            // go_on controls only reading the file, adding CRC and lock data, writing lines,
            // verifying and the user config lock. The erase command, the flash shutdown and the
            // mode and isolate steps further down run whether or not "Program Flash" is checked.
            if (options_[0].Text != "Program Flash" || options_[0].Checked == false)
                go_on = false;

            //generate which addresses for Code flash were selected
            int[] manualaddresses = null;
            int[] manuallengths = null;
            // Only 0x1000_3C00 with a listed version passes. Any other pair throws here, before
            // the file is read or the board is contacted, so a failed selection never touches the
            // sensor.
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    // One region of 0x4C00 bytes from 0x1000_3C00, i.e. up to 0x1000_87FF, is
                    // handed to the interpreter as its address range; the readout of the same code
                    // range uses identical values.
                    manualaddresses = new int[] { 0x1000_3C00 };
                    manuallengths = new int[] { 0x4C00 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            //read-in & interpret hex file
            HexFileInterpreter Target = new HexFileInterpreter(manualaddresses, manuallengths, 0x6969);
            // When go_on is false, ReadInFile is not called, and the write and verify steps that
            // would use Target are skipped as well.
            if (go_on)
                Target.ReadInFile(FilePath);

            //calculate CRC per sector & add crc field to returned class
            if (go_on)
            {
                // The configuration is checked again here and before the lock data; each check
                // repeats the guard above with the same message.
                if (_SelectedStartadresses == 0x1000_3C00)
                {
                    if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                    {
                        // CRC words are appended only when "Verify Flash" and its first child are
                        // both checked. The CRC verification further down tests the same
                        // condition, so the two must be changed together.
                        if (options_[2].Text == "Verify Flash" && options_[2].Checked == true && options_[2].Nodes != null && options_[2].Nodes[0].Text == "Use CRC-method instead of read-back" && options_[2].Nodes[0].Checked == true)
                            Target.AppendCRC16();
                    }
                    else
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //add lock data if code sector lock was selected
            if (go_on)
            {
                if (_SelectedStartadresses == 0x1000_3C00)
                {
                    if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                    {
                        if (options_[2].Text == "Set Lock" && options_[2].Checked == true && options_[2].Nodes[0].Text == "Code Sector" && options_[2].Nodes[0].Checked == true)
                            Target.AddDataIncCRC(0x1000_53FE, (ushort)0x6969, true);
                    }
                    else
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            // From here on the sensor is touched; every step above only validated options and
            // prepared the image in memory.
            ConnectToSP49Board(false);

            //switch into PM mode
            if (worker != null)
                worker.ReportProgress(0, "Setting device to programming-mode");
            // The first programming-mode entry; ReadMemory below performs another one by default,
            // so the sensor is reset twice before the erase.
            ProgrammingMode();

            //erase flash
            if (worker != null)
                worker.ReportProgress(5, "Erasing sectors");
            // Reads the first 32 bytes at 0x1000_3C00 as a header: bytes 0 to 3 are covered by the
            // CRC in bytes 4 and 5, and byte 1 supplies the sector count for the erase pattern.
            byte[] errbuf = ReadMemory(0x1000_3C00, 32);
            ushort crc = HexFileInterpreter.crc16_ccitt(0xFFFF, errbuf, 4);
            ushort exp_crc = (ushort)(errbuf[4] + errbuf[5] * 0x100);

            int count = 1;
            // Without a matching header CRC, count stays 1. With a match it is the high nibble of
            // byte 1 minus the low nibble plus one: byte 1 = 0x63 gives 6 - 3 + 1 = 4.
            if (crc == exp_crc)
                count = ((errbuf[1] >> 4) & 0x0F) - (errbuf[1] & 0x0F) + 1;

            //not necessary to erase sector again, since we did not change the error-counters here

            byte bitpattern = 0x00;
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    bitpattern = 0x81;
                    // The pattern starts at 0x81 and sets bits 1 up to count. For count 4 that is
                    // 0x81 | 0x02 | 0x04 | 0x08 | 0x10 = 0x9F. A count of zero or less leaves
                    // 0x81, and bits shifted above bit 7 are dropped by the byte cast.
                    for (int i = 0; i < count; i++)
                        bitpattern |= (byte)(1 << (1 + i));
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            // The erase request is command byte 0xA4 and the pattern byte, followed by a CRC16
            // over those two bytes, high byte first.
            List<byte> txbuf = new List<byte>();
            txbuf.Add(0xA4);
            txbuf.Add(bitpattern);
            ushort crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
            txbuf.Add((byte)(crc_tmp / 0x100));
            txbuf.Add((byte)(crc_tmp % 0x100));

            // A write frame carrying the request, then a reply frame of 4 bytes. After the
            // transfer, the code reads the sensor's answer from the reply frame's TransmitBuffer.
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> framelist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txbuf.ToArray(),
                        1500),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        4)

        };
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames = framelist.ToArray();

            // A non-OK status aborts at once; unlike the line writes further down, the erase gets
            // no retry.
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send Erase-Sectors command: " + statvalue.ToString());

            //check sector erased part
            if (worker != null)
                worker.ReportProgress(10, "Checking erase status");
            // The last two reply bytes are a CRC, high byte first, over all bytes before them; for
            // the 4-byte erase reply that covers bytes 0 and 1.
            ushort crc_rx = (ushort)(frames[1].TransmitBuffer[frames[1].TransmitBuffer.Length - 2] * 0x100 + frames[1].TransmitBuffer[frames[1].TransmitBuffer.Length - 1]);
            ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[1].TransmitBuffer, frames[1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after reading Check-Erased status!");
            // cmd_resp keeps the reply without its CRC, which leaves two bytes for the erase
            // answer.
            byte[] cmd_resp = new byte[frames[1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[1].TransmitBuffer[i];
            }

            // Byte 1 of the erase reply must be zero. Otherwise programming stops here with the
            // sensor still in programming mode. On success the sensor is reset into programming
            // mode once more before writing.
            if (cmd_resp[1] != 0x00)
                throw new Exception("Erase sectors failed!");

            //switch source to PM mode
            ProgrammingMode();

            //write lines
            int[] write_addresses = null;
            int[,] write_lines = null;
            framelist.Clear();
            // Write requests are sent ten frames per transfer. The status-read frame queued after
            // the last line counts toward that limit.
            int frames_to_send = 10;
            // All of the writing, including the choice of addresses and data, comes from Target,
            // so with go_on false this block and the status check after it are skipped entirely.
            if (go_on)
            {
                //first, detect how many lines to write
                write_addresses = Target.GetLineBasedAddresses();

                //get also data arranged into x lines
                write_lines = Target.GetLineBasedData(write_addresses);

                //write these lines one after another
                for (int i = 0; i < write_addresses.Length; i++)
                {
                    if (worker != null)
                        worker.ReportProgress((int)(10 + ((i * 1.0) / write_addresses.Length) * 0.4 * 100), "Writing line " + i + " of " + write_addresses.Length);

                    // Each write request is 0xA1, two address bytes, 32 data bytes and a two-byte
                    // CRC, 37 bytes in all.
                    txbuf.Clear();
                    txbuf.Add(0xA1);

                    //add transfer address
                    txbuf.Add((byte)((write_addresses[i] / 0x100) & 0xFF));
                    // Only the low 16 bits of the line address are sent: a line at 0x1000_3C20
                    // goes out as 0x3C, 0x20.
                    txbuf.Add((byte)(write_addresses[i] & 0xFF));

                    //add data (32 bytes)
                    for (int j = 0; j < 32; j++)
                        txbuf.Add((byte)write_lines[i, j]);

                    crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
                    txbuf.Add((byte)(crc_tmp / 0x100));
                    txbuf.Add((byte)(crc_tmp & 0xFF));

                    framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txbuf.ToArray(), 60));
                    // After the last line a 3-byte reply frame is queued, so the final transfer
                    // also returns the write status checked below.
                    if (i == write_addresses.Length - 1)
                        framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                            true,
                            3));

                    // A batch goes out when exactly ten frames are queued. If nine are queued when
                    // the last line arrives, its write and the status read make eleven; that batch
                    // is not sent here but by the block after the loop.
                    if (framelist.Count == frames_to_send)
                    {
                        //then, send them over
                        frames = framelist.ToArray();
                        statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
                        if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                        {
                            //wait for reset
                            Thread.Sleep(5);
                            // A failed batch is resent once, unchanged, after 5 ms. A second
                            // failure throws, and the batches sent before it stay written.
                            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
                            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                                throw new Exception("Error sending write-line commands: " + statvalue.ToString());
                        }
                        // Clearing after each send keeps the count check at exactly ten for the
                        // next batch.
                        framelist.Clear();
                    }
                }


                //check that none are left in buffer
                if (framelist.Count != 0)
                {
                    // Sends what is left, at most eleven frames, without a retry. Either this send
                    // or the one in the loop carries the status-read frame.
                    frames = framelist.ToArray();
                    statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
                    if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                        throw new Exception("Error sending write-line commands: " + statvalue.ToString());
                    framelist.Clear();
                }
            }

            //check sector write part
            if (go_on)
            {
                // frames still holds the last transfer, whose final element is the status-read
                // frame queued after the last line, whichever block sent it.
                crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
                crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
                if (crc_rx != crc_rx_expr)
                    throw new Exception("CRC-mismatch after reading Check-Erased status!");
                cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
                for (var i = 0; i < cmd_resp.Length; i++)
                {
                    if (crc_rx != crc_rx_expr)
                        cmd_resp[i] = 0xFF;
                    else
                        cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
                }

                // Bit 7 of the first status byte is masked off; any other set bit counts as a
                // failed write and throws.
                if ((cmd_resp[0] & 0x7F) != 0x00)
                    throw new Exception("Read status after write-lines returned 0x" + cmd_resp[0].ToString("X2") + "!");
            }

            if (go_on)
            {
                // Verification runs only when node 2 is "Verify Flash" and checked; its first
                // child then selects the CRC check or the read-back comparison.
                if (options_[2].Text == "Verify Flash" && options_[2].Checked == true)
                {
                    if (options_[2].Text == "Verify Flash" && options_[2].Checked == true && options_[2].Nodes != null && options_[2].Nodes[0].Text == "Use CRC-method instead of read-back" && options_[2].Nodes[0].Checked == true)
                    {
                        //CRC method

                        int err_count = 0;
                        bool go_on_lr = true;
                        string err_msg = "";

                        // One CRC request goes out per sector that the interpreter marks as
                        // written, and unwritten sectors are skipped without a request. Progress
                        // is 50 + (i + 1) / 3 * 40, so sector 0 reports 63 and sector 2 reports
                        // 90.
                        for (int i = 0; i < Target.SectorsWritten.Length; i++)
                        {
                            //reset go_on_lr
                            go_on_lr = true;

                            //do progress reporting
                            if (worker != null)
                                worker.ReportProgress((int)(50 + (((i + 1) * 1.0) / 3) * 0.4 * 100), "Verification of content via CRC-check");

                            if (Target.SectorsWritten[i] == true)
                            {
                                //CheckErasedCRC
                                txbuf.Clear();
                                // The check request is 0xA7, the low 16 bits of the sector's first
                                // address, a 16-bit byte count from that address up to and
                                // including the last CRC byte, and a CRC. A span from 0x1000_3C00
                                // to 0x1000_3FFF gives a count of 0x0400, sent as 0x04, 0x00.
                                txbuf.Add(0xA7);

                                //add transfer address
                                txbuf.Add((byte)((Target._SectorMinAdressForCRC[i] / 0x100) & 0xFF));
                                txbuf.Add((byte)(Target._SectorMinAdressForCRC[i] & 0xFF));

                                //add count
                                txbuf.Add((byte)(((Target._SectorMaxAdressInclCRC[i] - Target._SectorMinAdressForCRC[i] + 1) / 0x100) & 0xFF));
                                txbuf.Add((byte)(((Target._SectorMaxAdressInclCRC[i] - Target._SectorMinAdressForCRC[i] + 1) % 0x100) & 0xFF));

                                crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
                                txbuf.Add((byte)(crc_tmp / 0x100));
                                txbuf.Add((byte)(crc_tmp & 0xFF));

                                framelist.Clear();
                                framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                                    false,
                                    0x00,
                                    txbuf.ToArray(),
                                    1500));
                                // The 5-byte reply leaves three bytes once the CRC is stripped,
                                // and only byte 0 decides the result.
                                framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                                    true,
                                    5));

                                frames = framelist.ToArray();
                                statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
                                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                                    throw new Exception("Could not send Check-Erased command: " + statvalue.ToString());

                                //check write part
                                crc_rx = (ushort)(frames[1].TransmitBuffer[frames[1].TransmitBuffer.Length - 2] * 0x100 + frames[1].TransmitBuffer[frames[1].TransmitBuffer.Length - 1]);
                                crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[1].TransmitBuffer, frames[1].TransmitBuffer.Length - 2);
                                if (crc_rx != crc_rx_expr)
                                    throw new Exception("CRC-mismatch after reading Check-Erased status!");
                                cmd_resp = new byte[frames[1].TransmitBuffer.Length - 2];
                                for (var j = 0; j < cmd_resp.Length; j++)
                                {
                                    if (crc_rx != crc_rx_expr)
                                        cmd_resp[j] = 0xFF;
                                    else
                                        cmd_resp[j] = frames[1].TransmitBuffer[j];
                                }

                                // A non-zero byte 0 marks this sector's check as failed; the
                                // reply's CRC has already been verified by this point.
                                if (cmd_resp[0] != 0)
                                {
                                    go_on_lr = false;
                                    err_msg = "Failed checking CRC of flash!";
                                }

                                // A failed check is repeated for the same sector by stepping i
                                // back. Ten failures in a row throw, and any success resets the
                                // counter, so the limit applies to one sector at a time.
                                if (go_on_lr == false)
                                {
                                    //reset go on_lr
                                    go_on_lr = true;

                                    //increment error-counter & retry flash
                                    err_count++;
                                    i--;
                                    if (err_count == 10)
                                        throw new Exception(err_msg);
                                }
                                else
                                    err_count = 0;
                            }
                        }
                    }
                    else
                    {
                        //read-back method
                        int err_count = 0;
                        bool go_on_lr = true;
                        string err_msg = "";

                        //read the same amount of sensors (rounded up) in one request
                        int sn_perreq = 20;
                        // Read-back asks for 20 lines per transfer, and the bound rounds up: 45
                        // written lines need three transfers of 20, 20 and 5 lines.
                        for (int i = 0; i < (write_addresses.Length + sn_perreq - 1) / sn_perreq; i++)
                        {
                            if (worker != null)
                                worker.ReportProgress((int)(50 + ((i * 1.0 * sn_perreq) / write_addresses.Length) * 0.4 * 100), "Reading line " + i * sn_perreq + " of " + write_addresses.Length);

                            framelist.Clear();
                            // The inner loop stops at the end of write_addresses, so the last
                            // batch may be shorter than 20 lines.
                            for (int j = 0; j < sn_perreq; j++)
                            {
                                //break if last has been reached
                                if (i * sn_perreq + j >= write_addresses.Length)
                                    break;

                                //construct request
                                txbuf.Clear();
                                // A read-line request is 0xA2, the low 16 bits of the line address
                                // and a CRC, five bytes in all.
                                txbuf.Add(0xA2);
                                txbuf.Add((byte)((write_addresses[i * sn_perreq + j] / 0x100) & 0xFF));
                                txbuf.Add((byte)(write_addresses[i * sn_perreq + j] & 0xFF));

                                crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
                                txbuf.Add((byte)(crc_tmp / 0x100));
                                txbuf.Add((byte)(crc_tmp & 0xFF));

                                //request flash line
                                framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                                    false,
                                    0x00,
                                    txbuf.ToArray(),
                                    20));
                                // The 35-byte reply holds one leading byte, 32 data bytes and the
                                // two-byte CRC; the comparison below indexes it that way.
                                framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                                    true,
                                    35,
                                    null,
                                    1));
                            }

                            frames = framelist.ToArray();
                            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
                            // A failed transfer marks the batch for a retry instead of throwing at
                            // once.
                            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                            {
                                go_on_lr = false;
                                err_msg = "Could not send read flash-line commands: " + statvalue.ToString();
                            }

                            //check received data
                            for (int j = 0; j < sn_perreq; j++)
                            {
                                //break if last has been reached
                                if (i * sn_perreq + j >= write_addresses.Length)
                                    break;

                                //crc check
                                crc_rx = (ushort)(frames[j * 2 + 1].TransmitBuffer[frames[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + frames[j * 2 + 1].TransmitBuffer[frames[j * 2 + 1].TransmitBuffer.Length - 1]);
                                crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[j * 2 + 1].TransmitBuffer, frames[j * 2 + 1].TransmitBuffer.Length - 2);
                                // A CRC mismatch on any line marks the whole batch as failed.
                                if (crc_rx != crc_rx_expr)
                                {
                                    go_on_lr = false;
                                    err_msg = "CRC-mismatch after reading flash line from sensor!";
                                }

                                //check data
                                for (int k = 1; k < frames[j * 2 + 1].TransmitBuffer.Length - 3 + 1; k++)
                                {
                                    // Compares reply bytes 1 to 32 with the 32 bytes written for
                                    // that line; the leading reply byte takes no part in the
                                    // comparison.
                                    if (frames[j * 2 + 1].TransmitBuffer[k] != write_lines[i * sn_perreq + j, k - 1])
                                    {
                                        go_on_lr = false;
                                        err_msg = "Verify data failed due to mismatch!";
                                    }
                                }
                            }

                            //retry flash if NOK
                            if (go_on_lr == false)
                            {
                                //reset go on_lr
                                go_on_lr = true;

                                //increment error-counter & retry flash
                                err_count++;
                                // The whole batch of up to 20 lines is read again. Ten failed
                                // batches in a row throw with the last recorded message, and a
                                // good batch resets the counter.
                                i--;
                                if (err_count == 10)
                                    throw new Exception(err_msg);
                            }
                            else
                                err_count = 0;
                        }
                    }
                }
                else if (options_[2].Text != "Verify Flash")
                {
                    // This is reached only when node 2 is unchecked and not titled "Verify Flash";
                    // an unchecked "Verify Flash" just skips verification.
                    throw new Exception("GUI error: Option 'Verify Flash' not found!");
                }
            }

            if (go_on)
            {
                if (_SelectedStartadresses == 0x1000_3C00)
                {
                    if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                    {
                        //this is hardcoded stuff for optional locking of UCS
                        if (options_[2].Text == "Set Lock" && options_[2].Checked == true && options_[2].Nodes[1].Text == "User Config Sector" && options_[2].Nodes[1].Checked == true)
                        {
                            if (worker != null)
                                worker.ReportProgress(95, "Locking User Config. Sector");

                            // The user config lock request is just 0xA3 and its CRC, and no reply
                            // frame follows, so only the transfer status is checked.
                            txbuf.Clear();
                            txbuf.Add(0xA3);

                            crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
                            txbuf.Add((byte)(crc_tmp / 0x100));
                            txbuf.Add((byte)(crc_tmp & 0xFF));

                            framelist.Clear();
                            framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                                false,
                                0x00,
                                txbuf.ToArray(),
                                900));

                            frames = framelist.ToArray();
                            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
                            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                                throw new Exception("Could not send Lock-UCS command!");
                        }
                    }
                    else
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //send shutdown flash command
            if (worker != null)
                worker.ReportProgress(95, "Shutting down flash");
            txbuf.Clear();
            // The shutdown request 0xAD and its CRC are sent even when nothing was written; no
            // reply frame follows it.
            txbuf.Add(0xAD);

            crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
            txbuf.Add((byte)(crc_tmp / 0x100));
            txbuf.Add((byte)(crc_tmp & 0xFF));

            framelist.Clear();
            framelist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                false,
                0x00,
                txbuf.ToArray(),
                0));
            frames = framelist.ToArray();

            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send Shutdown-Flash command!");



            //this is hardcoded stuff for normal mode
            if (options_[3].Text == "Run after Download (Normal Mode)" && options_[3].Checked == true)
            {
                if (worker != null)
                    worker.ReportProgress(98, "Setting to normal mode");
                // NormalMode resets the sensor and clears the isolate pin, so the isolate step
                // below has to come after it for its setting to last.
                NormalMode();
            }

            //this is hardcoded stuff for isolated mode
            if (options_[3].Text == "Run after Download (Normal Mode)" && options_[3].Checked == true && options_[3].Nodes != null && options_[3].Nodes[0].Text == "Run isolated" && options_[3].Nodes[0].Checked == true)
            {
                // The isolate pin is set only when the run option and its "Run isolated" child are
                // both checked; in every other case it is cleared explicitly.
                statvalue = SP49IFBoard.IO_ActivateIsolatePin(true);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                    throw new Exception("Activating isolate failed!");
            }
            else
            {
                statvalue = SP49IFBoard.IO_ActivateIsolatePin(false);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                    throw new Exception("De-Activating isolate failed!");
            }

        }

        /// <summary>
        /// Copies Name, Text and Checked, and recurses into the child nodes. Other TreeNode
        /// properties, such as Tag, are not carried over to the copy.
        /// </summary>
        private TreeNode DeepTreeNodeCopy(TreeNode input)
        {
            TreeNode result = new TreeNode();

            result.Name = (string)input.Name.Clone();
            result.Text = (string)input.Text.Clone();
            result.Checked = input.Checked;
            if (input.Nodes != null)
            {
                for (int i = 0; i < input.Nodes.Count; i++)
                {
                    result.Nodes.Add(DeepTreeNodeCopy(input.Nodes[i]));
                }
            }

            return result;
        }



        /// <summary>
        /// Fixed name reported for this board.
        /// </summary>
        public override string GetDeviceName()
        {
            return "SP49";
        }

        /// <summary>
        /// Reads 36 bytes at 0x1000_03C0 and returns a 6-byte ID: bytes 32 to 35 in reverse order,
        /// then byte 1 and byte 0. ReadFlashData connects and enters programming mode itself.
        /// Nothing here switches the sensor back to normal mode afterwards.
        /// </summary>
        public override byte[] ReadSensorID(TreeNode[] options)
        {
            byte[] ret = null;
            ConnectToSP49Board(false);
            // 0x3C0 is a multiple of 32, so this fetches two whole lines, 64 bytes, and returns
            // the first 36 of them.
            byte[] rawdata = ReadFlashData(0x1000_03C0, 36);

            byte[] SN = new byte[] { rawdata[32], rawdata[33], rawdata[34], rawdata[35] };
            byte[] MID = new byte[] { rawdata[0], rawdata[1] };

            // Example: bytes 32 to 35 = 01 02 03 04 and bytes 0 to 1 = AA BB give ret = 04 03 02
            // 01 BB AA.
            ret = new byte[6];
            ret[0] = SN[3];
            ret[1] = SN[2];
            ret[2] = SN[1];
            ret[3] = SN[0];
            ret[4] = MID[1];
            ret[5] = MID[0];

            return ret;
        }

        /// <summary>
        /// Runs one measurement command in programming mode and returns three ints: 0, the 16-bit
        /// value from reply bytes 1 and 2 with byte 1 high, and reply byte 0 as it arrived. The
        /// reply CRC is checked, and byte 0 is passed back without being tested. ReadP, ReadT and
        /// ReadV follow the same steps with other requests.
        /// </summary>
        public override int[] ReadA(BackgroundWorker worker)
        {
            ConnectToSP49Board(false);
            // ProgrammingMode resets the sensor before every measurement, so each call starts from
            // a fresh reset.
            ProgrammingMode();

            List<byte> txlist = new List<byte>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames;
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue ret;
            ushort crc_rx, crc_rx_expr;
            byte[] cmd_resp;

            txlist.Add(0xA9);
            ushort cmd_dat = 0x19C;  //reading from address 0x19C [decimal 412]

            txlist.Add((byte)((cmd_dat >> 8) & 0xFF));
            txlist.Add((byte)(cmd_dat & 0xFF));
            // The request is 0xA9, the address word high byte first (0x01, 0x9C), two zero bytes
            // and the CRC, seven bytes in all.
            txlist.Add(0x00);
            txlist.Add(0x00);

            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
            txlist.Add((byte)(crc / 0x100));
            txlist.Add((byte)(crc % 0x100));

            // A write frame carrying the request, then a 5-byte reply frame: one leading byte, two
            // value bytes and the CRC.
            frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        88),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        5)

        }.ToArray();

            ret = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (ret != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send PM measure acceleration command: " + ret.ToString());
            // The CRC is taken from the last frame's last two bytes and compared with a CRC over
            // the rest; a mismatch throws before the board is disconnected.
            crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
            crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after PM measure acceleration!");
            cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
            }

            // The board is disconnected only on this success path; every throw above leaves it
            // connected.
            DisconnectFromSIBBoard();

            // Example: a reply of 00 12 34 plus CRC returns { 0, 0x1234 = 4660, 0 }.
            return new int[] { 0, 256 * cmd_resp[1] + cmd_resp[2], cmd_resp[0] };
        }
        /// <summary>
        /// Same exchange and result layout as ReadA, with command 0xA8 and the word 0x208C. There
        /// are no trailing zero bytes, so the request is five bytes long.
        /// </summary>
        public override int[] ReadP(BackgroundWorker worker)
        {
            ConnectToSP49Board(false);
            ProgrammingMode();

            List<byte> txlist = new List<byte>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames;
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue ret;
            ushort crc_rx, crc_rx_expr;
            byte[] cmd_resp;

            txlist.Add(0xA8);
            ushort cmd_dat = 0x208C;

            // The word is sent high byte first, as 0x20 then 0x8C.
            txlist.Add((byte)((cmd_dat >> 8) & 0xFF));
            txlist.Add((byte)(cmd_dat & 0xFF));

            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
            txlist.Add((byte)(crc / 0x100));
            txlist.Add((byte)(crc % 0x100));

            frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        88),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        5)

        }.ToArray();

            ret = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (ret != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send PM measure pressure command: " + ret.ToString());
            crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
            crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after PM measure pressure!");
            cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
            }

            DisconnectFromSIBBoard();

            return new int[] { 0, 256 * cmd_resp[1] + cmd_resp[2], cmd_resp[0] };
        }
        /// <summary>
        /// Same exchange as ReadA, but the request is only the command 0xAA and its CRC. The
        /// three-int result is built the same way from the 5-byte reply.
        /// </summary>
        public override int[] ReadT(BackgroundWorker worker)
        {
            ConnectToSP49Board(false);
            ProgrammingMode();

            List<byte> txlist = new List<byte>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames;
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue ret;
            ushort crc_rx, crc_rx_expr;
            byte[] cmd_resp;

            txlist.Add(0xAA);

            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
            txlist.Add((byte)(crc / 0x100));
            txlist.Add((byte)(crc % 0x100));

            frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        88),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        5)

        }.ToArray();

            ret = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (ret != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send PM measure temperature command: " + ret.ToString());
            crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
            crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after PM measure temperature!");
            cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
            }

            DisconnectFromSIBBoard();

            return new int[] { 0, 256 * cmd_resp[1] + cmd_resp[2], cmd_resp[0] };
        }
        /// <summary>
        /// Same exchange as ReadT with command 0xAB; it returns { 0, bytes 1 and 2 as a big-endian
        /// word, byte 0 }.
        /// </summary>
        public override int[] ReadV(BackgroundWorker worker)
        {
            ConnectToSP49Board(false);
            ProgrammingMode();

            List<byte> txlist = new List<byte>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames;
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue ret;
            ushort crc_rx, crc_rx_expr;
            byte[] cmd_resp;

            txlist.Add(0xAB);

            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
            txlist.Add((byte)(crc / 0x100));
            txlist.Add((byte)(crc % 0x100));

            frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        88),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        5)

        }.ToArray();

            ret = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (ret != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send PM measure supply-voltage command: " + ret.ToString());
            crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
            crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after PM measure supply-voltage!");
            cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
            }

            DisconnectFromSIBBoard();

            return new int[] { 0, 256 * cmd_resp[1] + cmd_resp[2], cmd_resp[0] };
        }
        /// <summary>
        /// Sends 0xAF with the argument byte 0x07 and reads a 3-byte reply. Once the CRC is
        /// stripped, a single byte remains, and it is returned alone.
        /// </summary>
        public override int[] DiagRCOsc(BackgroundWorker worker)
        {
            ConnectToSP49Board(false);
            ProgrammingMode();

            List<byte> txlist = new List<byte>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames;
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue ret;
            ushort crc_rx, crc_rx_expr;
            byte[] cmd_resp;

            txlist.Add(0xAF);
            byte armstate = 0x07;
            txlist.Add(armstate);

            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
            txlist.Add((byte)(crc / 0x100));
            txlist.Add((byte)(crc % 0x100));


            // The write frame gets 200 here, where the measurement commands use 88; the reply
            // frame is 3 bytes long.
            frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        200),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        3)

        }.ToArray();

            ret = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (ret != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send DiagRCOsc-check command: " + ret.ToString());
            crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
            crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after DiagRCOsc-check!");
            cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
            }

            DisconnectFromSIBBoard();

            return new int[] { cmd_resp[0] };
        }
        /// <summary>
        /// Same exchange as DiagRCOsc but with the bare command 0xB1 and no argument byte; it
        /// returns the one reply byte that precedes the CRC.
        /// </summary>
        public override int[] CheckExtCaps(BackgroundWorker worker)
        {
            ConnectToSP49Board(false);
            ProgrammingMode();

            List<byte> txlist = new List<byte>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames;
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue ret;
            ushort crc_rx, crc_rx_expr;
            byte[] cmd_resp;

            txlist.Add(0xB1);

            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
            txlist.Add((byte)(crc / 0x100));
            txlist.Add((byte)(crc % 0x100));

            frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        200),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        3)

        }.ToArray();

            ret = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (ret != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send CheckExtCaps command: " + ret.ToString());
            crc_rx = (ushort)(frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 2] * 0x100 + frames[frames.Length - 1].TransmitBuffer[frames[frames.Length - 1].TransmitBuffer.Length - 1]);
            crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[frames.Length - 1].TransmitBuffer, frames[frames.Length - 1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after CheckExtCaps!");
            cmd_resp = new byte[frames[frames.Length - 1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[frames.Length - 1].TransmitBuffer[i];
            }

            DisconnectFromSIBBoard();

            return new int[] { cmd_resp[0] };
        }


        //Helper methods
        private void ProgrammingMode()
        {
            // Pulses the reset pin, turns the I2C bus on, clears the isolate pin, waits 20 ms and
            // sends a two-byte entry sequence. Each caller therefore restarts the sensor, and the
            // statuses of the bus and isolate calls are not examined.
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //reset the sensor
            statvalue = SP49IFBoard.IO_ActivateResetPin(true);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not reset SP49!");

            // Reset is released right after it is asserted, with no delay between the two calls;
            // the 20 ms wait comes after the bus and isolate steps.
            statvalue = SP49IFBoard.IO_ActivateResetPin(false);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not release reset of SP49!");

            //activate I2C bus
            SP49IFBoard.I2C_SetI2CBusOnOff(true);

            //clear isolate
            SP49IFBoard.IO_ActivateIsolatePin(false);

            //wait until device is ready
            Thread.Sleep(20);


            //enter programming mode
            byte[] txbuf = new byte[2];
            // The entry sequence is two raw bytes in a single write frame, without the CRC that
            // the command requests carry.
            txbuf[0] = 0x1F;
            txbuf[1] = 0x5A;

            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames = new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[1] { new SP49_InterfaceBoard_I2CFrame(false, 0x00, txbuf) };
            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            // Only this message mentions the I2C jumpers; TestMode and NormalMode throw with a
            // plainer text.
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send enter PM command: " + statvalue.ToString() + "\rAre the jumpers correctly set for I2C?");
        }

        /// <summary>
        /// Same reset, bus, isolate and wait steps as ProgrammingMode, then the two-byte sequence
        /// 0x75, 0x71 in one write frame without a CRC.
        /// </summary>
        private void TestMode()
        {
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //reset the sensor
            statvalue = SP49IFBoard.IO_ActivateResetPin(true);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not reset SP49!");

            statvalue = SP49IFBoard.IO_ActivateResetPin(false);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not release reset of SP49!");

            //activate I2C bus
            SP49IFBoard.I2C_SetI2CBusOnOff(true);

            //clear isolate
            SP49IFBoard.IO_ActivateIsolatePin(false);

            //wait until device is ready
            Thread.Sleep(20);


            //enter test mode
            byte[] txbuf = new byte[2];
            txbuf[0] = 0x75;
            txbuf[1] = 0x71;

            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames = new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[1] { new SP49_InterfaceBoard_I2CFrame(false, 0x00, txbuf) };
            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send enter PM command: " + statvalue.ToString());
        }

        /// <summary>
        /// Same preamble as ProgrammingMode, then the two-byte sequence 0x98, 0x76. ProgramHexFile
        /// relies on this method leaving the isolate pin cleared, which is why it sets the pin only
        /// afterwards.
        /// </summary>
        private void NormalMode()
        {
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //reset the sensor
            statvalue = SP49IFBoard.IO_ActivateResetPin(true);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not reset SP49!");

            statvalue = SP49IFBoard.IO_ActivateResetPin(false);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not release reset of SP49!");

            //activate I2C bus
            SP49IFBoard.I2C_SetI2CBusOnOff(true);

            //clear isolate
            SP49IFBoard.IO_ActivateIsolatePin(false);

            //wait until device is ready
            Thread.Sleep(20);


            //trigger reset via PM command
            byte[] txbuf = new byte[2];
            txbuf[0] = 0x98;
            txbuf[1] = 0x76;

            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames = new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[1] { new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(false, 0x00, txbuf) };

            statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send enter PM command: " + statvalue.ToString());
        }

        /// <summary>
        /// The region read here is from sector endb up to sector endc, taken from the header. The
        /// result holds the default range, 0x1000_0800..0x1000_13FF.
        /// </summary>
        public override HexFileInterpreter ReadoutBootFlash(BackgroundWorker worker)
        {
            // Reads six header bytes, derives the region to read, reads it in batches of ten lines
            // with retries, and stores every byte in a new interpreter. It then records whether
            // only 0xFF was found, trims the result and resets the sensor into normal mode.
            // ReadMemory's default argument is what puts the sensor into programming mode here.
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //generate which addresses for Code flash were selected
            int[] manualaddresses = null;
            int[] manuallengths = null;
            // Same configuration guard as ProgramHexFile. The interpreter range is 0x1000_0800
            // plus 0xC00 bytes.
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    manualaddresses = new int[] { 0x1000_0800 };
                    manuallengths = new int[] { 0xC00 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            HexFileInterpreter result = new HexFileInterpreter(manualaddresses, manuallengths, 0x6969);

            ConnectToSP49Board(false);

            //switch into PM mode
            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");


            // Of the six header bytes, 0 and 1 hold sector numbers in their nibbles, and 4 and 5
            // hold a CRC over bytes 0 to 3 with byte 4 high.
            byte[] rawdata = ReadMemory(0x1000_3C00, 6);

            //WORKAROUND: ensure start and end values are correct

            int starta = ((rawdata[1] & 0xF0) >> 4) + 1;
            int startb = ((rawdata[1] & 0x0F));
            int enda = ((rawdata[1] & 0xF0) >> 4) + 1;
            // Sector numbers come from nibbles. Header bytes 0x52, 0x65 give starta 7, startb 5,
            // enda 7, endb 2 and endc 6, which pass the checks below if the CRC matches.
            int endb = ((rawdata[0] & 0x0F));
            int endc = ((rawdata[0] & 0xF0) >> 4) + 1;


            ushort crc = HexFileInterpreter.crc16_ccitt(0xFFFF, rawdata, 4);
            ushort exp_crc = (ushort)(rawdata[4] * 0x100 + rawdata[5]);

            // The code falls back to fixed sectors when the CRC fails, when starta is below 3,
            // when endb is below 2, or when startb is below 3 or not above endb. The fallback
            // makes endb 2 and endc 5.
            if (starta < 0x03 || crc != exp_crc || endb <  0x02 || startb <= endb || startb < 0x03)
            {
                starta = 0x06;
                startb = 0x05;
                enda = 0x06;
                endb = 0x02;
                endc = 0x05;
            }

            // Sector numbers become addresses in 0x400 steps: sector 2 maps to 0x1000_0800 and
            // sector 5 to 0x1000_1400.
            starta = 0x1000_0000 + starta * 0x400;
            startb = 0x1000_0000 + startb * 0x400;
            enda = 0x1000_0000 + enda * 0x400;
            endb = 0x1000_0000 + endb * 0x400;
            endc = 0x1000_0000 + endc * 0x400;

            





            //prepare reading


            //calc line count
            int line_count = (int)Math.Ceiling((endc - endb) * 1.0 / 32);


            // With the fallback, line_count above is (0x1000_1400 - 0x1000_0800) / 32 = 96, which
            // exactly fills the 0xC00-byte interpreter range.
            int cout_lines_done = 0;
            int cout_sn_done = 0;
            // Line addresses are computed as this base plus 32 per line index; the base itself is
            // never advanced.
            int line_addr_cur = endb;
            List<byte> txlist = new List<byte>();
            // Ten lines per transfer. The outer loop runs line_count / 10 + 1 times, so 96 lines
            // give nine passes of ten and a last pass of six.
            int sn_perreq = 10;
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> checkreadlist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] checkreadchannel;
            int exitcnt = 0;
            bool readok = true;
            string readerr = "";

            //read flash in one request , one after another
            for (int i = 0; i <= line_count / sn_perreq; i++)
            {
                //do progress reporting
                if (worker != null)
                    worker.ReportProgress(5 + (int)((cout_lines_done * 100.0) / line_count), "Reading line " + cout_lines_done + " of " + line_count);

                // When line_count is a multiple of ten, the last pass adds no frames, and the
                // empty-list check below ends the loop there.
                checkreadlist.Clear();

                for (int j = 0; j < sn_perreq; j++)
                {
                    //break if last has been reached
                    if (i * sn_perreq + j >= line_count)
                        break;

                    //create frames
                    txlist.Clear();
                    txlist.Add(0xA2);
                    // Line j of pass i is at base + (i * 10 + j) * 32, and only the low 16 bits of
                    // that address are sent.
                    txlist.Add((byte)(((line_addr_cur + ((i * sn_perreq) * 32) + (j * 32)) / 0x100) & 0xFF));
                    txlist.Add((byte)((line_addr_cur + ((i * sn_perreq) * 32) + (j * 32)) & 0xFF));

                    ushort crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
                    txlist.Add((byte)(crc_tmp / 0x100));
                    txlist.Add((byte)(crc_tmp & 0xFF));

                    //request flash line
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        20));
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        35,
                        null,
                        1));
                }

                //dirty fix for strange behavior when reading last part
                if (checkreadlist == null || checkreadlist.Count == 0)
                    break;

                // Each pass starts as good; any transfer, CRC or status failure below marks it for
                // a full retry.
                readok = true;
                checkreadchannel = checkreadlist.ToArray();
                statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref checkreadchannel, 0x36, 10000);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                {
                    readok = false;
                    readerr = "Could not send read flash-line commands: " + statvalue.ToString();
                }
                else
                {
                    //read after transfer

                    for (int j = 0; j < checkreadchannel.Length / 2; j++)
                    {
                        //crc check
                        ushort crc_rx = (ushort)(checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 1]);
                        ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, checkreadchannel[j * 2 + 1].TransmitBuffer, checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2);
                        if (crc_rx != crc_rx_expr)
                        {
                            readok = false;
                            readerr = "CRC-mismatch after reading flash line from sensor!";
                        }

                        //status byte
                        byte sb = checkreadchannel[j * 2 + 1].TransmitBuffer[0];
                        // Byte 0 of each reply must be zero. A line's data is stored only if no
                        // check in this pass has failed up to that line.
                        if (sb != 0x00)
                        {
                            readok = false;
                            readerr = "Read status after flash-read-line returned 0x" + sb.ToString("X2") + "!";
                        }

                        else
                        {
                            if (readok)
                            {
                                cout_lines_done++;

                                for (int k = 0; k < 32; k++)
                                {
                                    // Data bytes are reply indices 1 to 32, stored at the line's
                                    // address plus k.
                                    result.AddDataIncCRC(((int)line_addr_cur) + (int)(((i * sn_perreq) * 32) + (j * 32) + k), (byte)checkreadchannel[j * 2 + 1].TransmitBuffer[k + 1], false);
                                    cout_sn_done++;
                                }
                            }
                        }
                    }

                }

                //retry flash if NOK
                if (readok == false)
                {
                    readok = true;

                    //increment error-counter & retry flash
                    exitcnt++;
                    // Stepping i back repeats the same ten lines. Ten failed passes in a row throw
                    // with the last recorded error, and a good pass resets the count.
                    i--;
                    if (exitcnt == 10)
                        throw new Exception(readerr);
                }
                else
                    exitcnt = 0;
            }




            //debug: check locked status
            bool[] constartok = new bool[manuallengths.Length];
            for (int i = 0; i < constartok.Length; i++)
                constartok[i] = true;

            bool islocked = false;
            // Lock scan: each pair's element 1 is compared with 0xFF and its element 0 with the
            // region addresses. 0xFF bytes are passed over. The first other byte marks its region,
            // and once every region is marked the scan stops with islocked set. With the single
            // region used here, any non-0xFF byte sets islocked.
            for (int i = 0; i < result.DataPairs.Count; i++)
            {
                //stop lock-check if an 0xFF indicates that end was reached
                if (result.DataPairs[i][1] != 0xFF)
                {
                    int index = -1;
                    for (int j = 0; j < manualaddresses.Length; j++) //find containing index
                    {
                        // The test accepts addresses from the region start up to start plus length
                        // inclusive.
                        if (result.DataPairs[i][0] >= manualaddresses[j] && result.DataPairs[i][0] < manualaddresses[j] + manuallengths[j] + 1)
                            index = j;
                    }


                    constartok[index] = false;
                    islocked = true;
                    for (int k = 0; k < constartok.Length; k++)
                    {
                        if (constartok[k] == true)
                        {
                            islocked = false;
                            break;
                        }
                    }

                    if (islocked)
                        break;
                }
            }

            // _LockedStatus ends up true only when every stored byte is 0xFF, or when nothing was
            // stored.
            result._LockedStatus = !islocked;



            result._LockedStatusByte = 0xFF;

            // Trimming comes after the lock scan, so the scan has seen every byte that was stored.
            result.RemoveSectorEndZeros();

            //switch source to normal mode
            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");
            // The readout ends by resetting the sensor into normal mode.
            NormalMode();

            return result;
        }

        /// <summary>
        /// Runs the erase part of ProgramHexFile and nothing more: enter programming mode, read the
        /// header, send 0xA4 with the same bit pattern and check the reply. It then resets into
        /// programming mode again and returns, writing no data and leaving the sensor in
        /// programming mode.
        /// </summary>
        public override void SetShippingState(TreeNode[] options)
        {
            // worker is always null here, so none of the progress calls below report anything.
            BackgroundWorker worker = null;

            ConnectToSP49Board(false);

            //switch into PM mode
            if (worker != null)
                worker.ReportProgress(0, "Setting device to programming-mode");
            ProgrammingMode();

            //erase flash
            if (worker != null)
                worker.ReportProgress(5, "Erasing sectors");
            // ProgrammingMode was just called, so ReadMemory is told not to reset the sensor a
            // second time.
            byte[] errbuf = ReadMemory(0x1000_3C00, 32, false);
            ushort crc = HexFileInterpreter.crc16_ccitt(0xFFFF, errbuf, 4);
            ushort exp_crc = (ushort)(errbuf[4] + errbuf[5] * 0x100);

            int count = 1;
            if (crc == exp_crc)
                count = ((errbuf[1] >> 4) & 0x0F) - (errbuf[1] & 0x0F) + 1;

            //not necessary to erase sector again, since we did not change the error-counters here

            byte bitpattern = 0x00;
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    // Same pattern as in ProgramHexFile: 0x81 plus one bit per counted sector from
                    // bit 1 upward, e.g. count 2 gives 0x87.
                    bitpattern = 0x81;
                    for (int i = 0; i < count; i++)
                        bitpattern |= (byte)(1 << (1 + i));
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            List<byte> txbuf = new List<byte>();
            txbuf.Add(0xA4);
            txbuf.Add(bitpattern);
            ushort crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txbuf.ToArray(), txbuf.Count);
            txbuf.Add((byte)(crc_tmp / 0x100));
            txbuf.Add((byte)(crc_tmp % 0x100));

            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] frames = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> {
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txbuf.ToArray(),
                        1500),
                new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        4)

        }.ToArray();

            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref frames, 0x36, 10000);
            if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                throw new Exception("Could not send Erase-Sectors command: " + statvalue.ToString());

            //check sector erased part
            if (worker != null)
                worker.ReportProgress(10, "Checking erase status");
            ushort crc_rx = (ushort)(frames[1].TransmitBuffer[frames[1].TransmitBuffer.Length - 2] * 0x100 + frames[1].TransmitBuffer[frames[1].TransmitBuffer.Length - 1]);
            ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, frames[1].TransmitBuffer, frames[1].TransmitBuffer.Length - 2);
            if (crc_rx != crc_rx_expr)
                throw new Exception("CRC-mismatch after reading Check-Erased status!");
            byte[] cmd_resp = new byte[frames[1].TransmitBuffer.Length - 2];
            for (var i = 0; i < cmd_resp.Length; i++)
            {
                if (crc_rx != crc_rx_expr)
                    cmd_resp[i] = 0xFF;
                else
                    cmd_resp[i] = frames[1].TransmitBuffer[i];
            }

            // A non-zero byte 1 in the erase reply throws; on success the sensor is reset into
            // programming mode once more before the method returns.
            if (cmd_resp[1] != 0x00)
                throw new Exception("Erase sectors failed!");

            //switch source to PM mode
            ProgrammingMode();
        }


        /// <summary>
        /// Reads from the header sector starta up to the fixed address 0x1000_5400 into an
        /// interpreter whose range is 0x1000_3C00 plus 0x4C00 bytes. The batching, retries, lock
        /// scan, trimming and normal-mode reset match ReadoutBootFlash step for step.
        /// </summary>
        public override HexFileInterpreter ReadoutCustomerCodeFlash(BackgroundWorker worker)
        {
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //generate which addresses for Code flash were selected
            int[] manualaddresses = null;
            int[] manuallengths = null;
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    manualaddresses = new int[] { 0x1000_3C00 };
                    manuallengths = new int[] { 0x4C00 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            HexFileInterpreter result = new HexFileInterpreter(manualaddresses, manuallengths, 0x6969);

            ConnectToSP49Board(false);

            //switch into PM mode
            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");


            byte[] rawdata = ReadMemory(0x1000_3C00, 6);

            //WORKAROUND: ensure start and end values are correct

            int starta = ((rawdata[1] & 0xF0) >> 4) + 1;
            // The end address is fixed; of the decoded header values, only starta affects which
            // lines are read.
            int stopaddr = 0x1000_5400; //dirty hardcoded stoptaddress ignoring endadress from Customer sector from rawdata
            int startb = ((rawdata[1] & 0x0F));
            int enda = ((rawdata[1] & 0xF0) >> 4) + 1;
            int endb = ((rawdata[0] & 0x0F));
            int endc = ((rawdata[0] & 0xF0) >> 4) + 1;


            ushort crc = HexFileInterpreter.crc16_ccitt(0xFFFF, rawdata, 4);
            ushort exp_crc = (ushort)(rawdata[4] * 0x100 + rawdata[5]);

            // Same header checks and fallback as ReadoutBootFlash, so a bad CRC makes starta 6.
            if (starta < 0x03 || crc != exp_crc || endb <  0x02 || startb <= endb || startb < 0x03)
            {
                starta = 0x06;
                startb = 0x05;
                enda = 0x06;
                endb = 0x02;
                endc = 0x05;
            }

            starta = 0x1000_0000 + starta * 0x400;
            startb = 0x1000_0000 + startb * 0x400;
            enda = 0x1000_0000 + enda * 0x400;
            endb = 0x1000_0000 + endb * 0x400;
            endc = 0x1000_0000 + endc * 0x400;

           



            //prepare reading


            //calc line count
            int line_count = (int)Math.Ceiling((stopaddr - starta) * 1.0 / 32);


            int cout_lines_done = 0;
            int cout_sn_done = 0;
            // With the fallback starta 6, the read starts at 0x1000_1800. That gives (0x1000_5400
            // - 0x1000_1800) / 32 = 480 lines: 48 passes of ten, then a 49th pass with no lines
            // that ends the loop.
            int line_addr_cur = starta;
            List<byte> txlist = new List<byte>();
            int sn_perreq = 10;
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> checkreadlist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] checkreadchannel;
            int exitcnt = 0;
            bool readok = true;
            string readerr = "";

            //read flash in one request , one after another
            for (int i = 0; i <= line_count / sn_perreq; i++)
            {
                //do progress reporting
                if (worker != null)
                    worker.ReportProgress(5 + (int)((cout_lines_done * 100.0) / line_count), "Reading line " + cout_lines_done + " of " + line_count);

                checkreadlist.Clear();

                for (int j = 0; j < sn_perreq; j++)
                {
                    //break if last has been reached
                    if (i * sn_perreq + j >= line_count)
                        break;

                    //create frames
                    txlist.Clear();
                    txlist.Add(0xA2);
                    txlist.Add((byte)(((line_addr_cur + ((i * sn_perreq) * 32) + (j * 32)) / 0x100) & 0xFF));
                    txlist.Add((byte)((line_addr_cur + ((i * sn_perreq) * 32) + (j * 32)) & 0xFF));

                    ushort crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
                    txlist.Add((byte)(crc_tmp / 0x100));
                    txlist.Add((byte)(crc_tmp & 0xFF));

                    //request flash line
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        20));
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        35,
                        null,
                        1));
                }

                //dirty fix for strange behavior when reading last part
                if (checkreadlist == null || checkreadlist.Count == 0)
                    break;

                readok = true;
                checkreadchannel = checkreadlist.ToArray();
                statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref checkreadchannel, 0x36, 10000);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                {
                    readok = false;
                    readerr = "Could not send read flash-line commands: " + statvalue.ToString();
                }
                else
                {
                    //read after transfer

                    for (int j = 0; j < checkreadchannel.Length / 2; j++)
                    {
                        //crc check
                        ushort crc_rx = (ushort)(checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 1]);
                        ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, checkreadchannel[j * 2 + 1].TransmitBuffer, checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2);
                        if (crc_rx != crc_rx_expr)
                        {
                            readok = false;
                            readerr = "CRC-mismatch after reading flash line from sensor!";
                        }

                        //status byte
                        byte sb = checkreadchannel[j * 2 + 1].TransmitBuffer[0];
                        if (sb != 0x00)
                        {
                            readok = false;
                            readerr = "Read status after flash-read-line returned 0x" + sb.ToString("X2") + "!";
                        }

                        else
                        {
                            if (readok)
                            {
                                cout_lines_done++;

                                for (int k = 0; k < 32; k++)
                                {
                                    // Each byte is stored at base + line offset + k, with its data
                                    // taken from reply byte k + 1.
                                    result.AddDataIncCRC(((int)line_addr_cur) + (int)(((i * sn_perreq) * 32) + (j * 32) + k), (byte)checkreadchannel[j * 2 + 1].TransmitBuffer[k + 1], false);
                                    cout_sn_done++;
                                }
                            }
                        }
                    }

                }

                //retry flash if NOK
                if (readok == false)
                {
                    readok = true;

                    //increment error-counter & retry flash
                    exitcnt++;
                    i--;
                    if (exitcnt == 10)
                        throw new Exception(readerr);
                }
                else
                    exitcnt = 0;
            }




            //debug: check locked status
            bool[] constartok = new bool[manuallengths.Length];
            for (int i = 0; i < constartok.Length; i++)
                constartok[i] = true;

            bool islocked = false;
            for (int i = 0; i < result.DataPairs.Count; i++)
            {
                //stop lock-check if an 0xFF indicates that end was reached
                if (result.DataPairs[i][1] != 0xFF)
                {
                    int index = -1;
                    for (int j = 0; j < manualaddresses.Length; j++) //find containing index
                    {
                        if (result.DataPairs[i][0] >= manualaddresses[j] && result.DataPairs[i][0] < manualaddresses[j] + manuallengths[j] + 1)
                            index = j;
                    }


                    constartok[index] = false;
                    islocked = true;
                    for (int k = 0; k < constartok.Length; k++)
                    {
                        if (constartok[k] == true)
                        {
                            islocked = false;
                            break;
                        }
                    }

                    if (islocked)
                        break;
                }
            }

            // Same lock evaluation as the boot readout: true only if every stored byte is 0xFF.
            result._LockedStatus = !islocked;



            result._LockedStatusByte = 0xFF;

            result.RemoveSectorEndZeros();

            //switch source to normal mode
            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");
            // The sensor ends in normal mode.
            NormalMode();

            return result;
        }


        /// <summary>
        /// Reads from header sector stopb up to header sector enda into an interpreter ranged
        /// 0x1000_1400 plus 0x400 bytes. The lock scan, trimming and normal-mode reset then follow
        /// as in the other readouts.
        /// </summary>
        public override HexFileInterpreter ReadoutUserConfigSectorFlash(BackgroundWorker worker)
        {
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //generate which addresses for Code flash were selected
            int[] manualaddresses = null;
            int[] manuallengths = null;
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    manualaddresses = new int[] { 0x1000_1400 };
                    manuallengths = new int[] { 0x400 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            HexFileInterpreter result = new HexFileInterpreter(manualaddresses, manuallengths, 0x6969);

            ConnectToSP49Board(false);

            //switch into PM mode
            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");


            byte[] rawdata = ReadMemory(0x1000_3C00, 6);

            //WORKAROUND: ensure start and end values are correct

            int starta = ((rawdata[1] & 0xF0) >> 4) + 1;
            // stopb takes the place startb has elsewhere: the low nibble of header byte 1.
            int stopb = ((rawdata[1] & 0x0F));
            int enda = ((rawdata[1] & 0xF0) >> 4) + 1;
            int endb = ((rawdata[0] & 0x0F));
            int endc = ((rawdata[0] & 0xF0) >> 4) + 1;


            ushort crc = HexFileInterpreter.crc16_ccitt(0xFFFF, rawdata, 4);
            ushort exp_crc = (ushort)(rawdata[4] * 0x100 + rawdata[5]);

            // Same checks as the boot readout, with the two startb conditions applied to stopb.
            if (starta < 0x03 || crc != exp_crc || endb <  0x02 || stopb < 0x03 || stopb <= endb)
            {
                starta = 0x06;
                stopb = 0x05;
                enda = 0x06;
                endb = 0x02;
                endc = 0x05;
            }

            // With the fallback, stopb 5 and enda 6 give 0x1000_1400 to 0x1000_1800: 0x400 / 32 =
            // 32 lines, matching the interpreter range and read in passes of ten, ten, ten and
            // two.
            starta = 0x1000_0000 + starta * 0x400;
            stopb = 0x1000_0000 + stopb * 0x400;
            enda = 0x1000_0000 + enda * 0x400;
            endb = 0x1000_0000 + endb * 0x400;
            endc = 0x1000_0000 + endc * 0x400;

           



            //prepare reading


            //calc line count
            int line_count = (int)Math.Ceiling((enda - stopb) * 1.0 / 32);


            int cout_lines_done = 0;
            int cout_sn_done = 0;
            // Reading starts at stopb, the lower of the two sector addresses, and line addresses
            // grow from it in 32-byte steps.
            int line_addr_cur = stopb;
            List<byte> txlist = new List<byte>();
            int sn_perreq = 10;
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> checkreadlist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame>();
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] checkreadchannel;
            int exitcnt = 0;
            bool readok = true;
            string readerr = "";

            //read flash in one request , one after another
            for (int i = 0; i <= line_count / sn_perreq; i++)
            {
                //do progress reporting
                if (worker != null)
                    worker.ReportProgress(5 + (int)((cout_lines_done * 100.0) / line_count), "Reading line " + cout_lines_done + " of " + line_count);

                checkreadlist.Clear();

                for (int j = 0; j < sn_perreq; j++)
                {
                    //break if last has been reached
                    if (i * sn_perreq + j >= line_count)
                        break;

                    //create frames
                    txlist.Clear();
                    txlist.Add(0xA2);
                    txlist.Add((byte)(((line_addr_cur + ((i * sn_perreq) * 32) + (j * 32)) / 0x100) & 0xFF));
                    txlist.Add((byte)((line_addr_cur + ((i * sn_perreq) * 32) + (j * 32)) & 0xFF));

                    ushort crc_tmp = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
                    txlist.Add((byte)(crc_tmp / 0x100));
                    txlist.Add((byte)(crc_tmp & 0xFF));

                    //request flash line
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        20));
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        35,
                        null,
                        1));
                }

                //dirty fix for strange behavior when reading last part
                if (checkreadlist == null || checkreadlist.Count == 0)
                    break;

                readok = true;
                checkreadchannel = checkreadlist.ToArray();
                statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref checkreadchannel, 0x36, 10000);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                {
                    readok = false;
                    readerr = "Could not send read flash-line commands: " + statvalue.ToString();
                }
                else
                {
                    //read after transfer

                    for (int j = 0; j < checkreadchannel.Length / 2; j++)
                    {
                        //crc check
                        ushort crc_rx = (ushort)(checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 1]);
                        ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, checkreadchannel[j * 2 + 1].TransmitBuffer, checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2);
                        if (crc_rx != crc_rx_expr)
                        {
                            readok = false;
                            readerr = "CRC-mismatch after reading flash line from sensor!";
                        }

                        //status byte
                        byte sb = checkreadchannel[j * 2 + 1].TransmitBuffer[0];
                        if (sb != 0x00)
                        {
                            readok = false;
                            readerr = "Read status after flash-read-line returned 0x" + sb.ToString("X2") + "!";
                        }

                        else
                        {
                            if (readok)
                            {
                                cout_lines_done++;

                                for (int k = 0; k < 32; k++)
                                {
                                    // Same storing rule as the other readouts: base plus line
                                    // offset plus k, taken from reply byte k + 1.
                                    result.AddDataIncCRC(((int)line_addr_cur) + (int)(((i * sn_perreq) * 32) + (j * 32) + k), (byte)checkreadchannel[j * 2 + 1].TransmitBuffer[k + 1], false);
                                    cout_sn_done++;
                                }
                            }
                        }
                    }

                }

                //retry flash if NOK
                if (readok == false)
                {
                    readok = true;

                    //increment error-counter & retry flash
                    exitcnt++;
                    i--;
                    if (exitcnt == 10)
                        throw new Exception(readerr);
                }
                else
                    exitcnt = 0;
            }




            //debug: check locked status
            bool[] constartok = new bool[manuallengths.Length];
            for (int i = 0; i < constartok.Length; i++)
                constartok[i] = true;

            bool islocked = false;
            for (int i = 0; i < result.DataPairs.Count; i++)
            {
                //stop lock-check if an 0xFF indicates that end was reached
                if (result.DataPairs[i][1] != 0xFF)
                {
                    int index = -1;
                    for (int j = 0; j < manualaddresses.Length; j++) //find containing index
                    {
                        if (result.DataPairs[i][0] >= manualaddresses[j] && result.DataPairs[i][0] < manualaddresses[j] + manuallengths[j] + 1)
                            index = j;
                    }


                    constartok[index] = false;
                    islocked = true;
                    for (int k = 0; k < constartok.Length; k++)
                    {
                        if (constartok[k] == true)
                        {
                            islocked = false;
                            break;
                        }
                    }

                    if (islocked)
                        break;
                }
            }

            // True only if every stored byte of the user config region is 0xFF.
            result._LockedStatus = !islocked;



            result._LockedStatusByte = 0xFF;

            result.RemoveSectorEndZeros();

            //switch source to normal mode
            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");
            NormalMode();

            return result;
        }

        /// <summary>
        /// Connects, resets the sensor into normal mode and disconnects, with no transfers beyond
        /// the mode sequence.
        /// </summary>
        public override void SetNormalMode()
        {
            ConnectToSP49Board(false);
            NormalMode();
            DisconnectFromSIBBoard();
        }

        /// <summary>
        /// Reads the fixed first sector, 0x1000_0000 to 0x1000_03FF, without consulting the header.
        /// Otherwise it follows the other readouts: batched line reads with retries, lock scan,
        /// trimming and normal mode.
        /// </summary>
        public override HexFileInterpreter ReadoutBRIRARAConfigFlash(BackgroundWorker worker)
        {
            SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue;

            //generate which addresses for BRIRARA config flash were selected
            int[] manualaddresses = null;
            int[] manuallengths = null;
            if (_SelectedStartadresses == 0x1000_3C00)
            {
                if (_SelectedSiliconVersion == "A11" || _SelectedSiliconVersion == "A12" || _SelectedSiliconVersion == "B11" || _SelectedSiliconVersion == "B12")
                {
                    manualaddresses = new int[] { 0x1000_0000 };
                    manuallengths = new int[] { 0x400 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            else
                throw new Exception("Invalid Code startaddress or silicon version selected!");

            HexFileInterpreter result = new HexFileInterpreter(manualaddresses, manuallengths, 0x6969);

            ConnectToSP49Board(false);

            //switch into PM mode
            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");
            // This readout never calls ReadMemory, so it enters programming mode itself.
            ProgrammingMode();

            //static
            int addr1 = 0x10000000;
            // 0x400 bytes / 32 = 32 lines, read as 10, 10, 10 and 2 over passes i = 0 to 3.
            int addr2 = 0x10000400;


            //prepare reading

            //calc sn line count
            int sn_lines = (int)Math.Ceiling((addr2 - addr1) * 1.0 / 32);

            int cout_lines_done = 0;
            int cout_sn_done = 0;
            int sn_lines_addr_cur = addr1;

            //make new list and store current sn plus marker that indicates already read 
            List<byte> txlist = new List<byte>();

            //temporary, allow up to 10 failed transfers at same address before throw
            int exitcnt = 0;

            bool readok = true;
            string readerr = "";

            //read flash in one request
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> checkreadlist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame>();
            for (int i = 0; i <= sn_lines / 10; i++)
            {
                //do progress reporting
                if (worker != null)
                    worker.ReportProgress(5 + (int)((cout_lines_done * 100.0) / sn_lines), "Reading line " + cout_lines_done + " of " + sn_lines);

                checkreadlist.Clear();

                // The batch size of ten is written inline here, in the inner loop and in the
                // address and storage arithmetic, so all of these must change together.
                for (int j = 0; j < 10; j++)
                {
                    //break if last has been reached
                    if (i * 10 + j >= sn_lines)
                        break;

                    //create frames
                    txlist.Clear();
                    txlist.Add(0xA2);
                    txlist.Add((byte)(((sn_lines_addr_cur + ((i * 10) * 32) + (j * 32)) / 0x100) & 0xFF));
                    txlist.Add((byte)((sn_lines_addr_cur + ((i * 10) * 32) + (j * 32)) & 0xFF));

                    ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
                    txlist.Add((byte)(crc / 0x100));
                    txlist.Add((byte)(crc & 0xFF));

                    //request flash line
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        20));
                    checkreadlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        35,
                        null,
                        1));
                }

                //dirty fix for strange behavior when reading last part
                if (checkreadlist == null || checkreadlist.Count == 0)
                    break;

                readok = true;
                SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] checkreadchannel = checkreadlist.ToArray();
                statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref checkreadchannel, 0x36, 10000);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                {
                    readok = false;
                    readerr = "Could not send read flash-line commands: " + statvalue.ToString();
                }
                else
                {
                    //read after transfer

                    for (int j = 0; j < checkreadchannel.Length / 2; j++)
                    {
                        //crc check
                        ushort crc_rx = (ushort)(checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 1]);
                        ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, checkreadchannel[j * 2 + 1].TransmitBuffer, checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2);
                        if (crc_rx != crc_rx_expr)
                        {
                            readok = false;
                            readerr = "CRC-mismatch after reading flash line from sensor!";
                        }

                        //status byte
                        byte sb = checkreadchannel[j * 2 + 1].TransmitBuffer[0];
                        if (sb != 0x00)
                        {
                            readok = false;
                            readerr = "Read status after flash-read-line returned 0x" + sb.ToString("X2") + "!";
                        }

                        else
                        {
                            if (readok)
                            {
                                cout_lines_done++;

                                for (int k = 0; k < 32; k++)
                                {
                                    // Bytes are stored at 0x1000_0000 + (i * 10 + j) * 32 + k,
                                    // from reply byte k + 1.
                                    result.AddDataIncCRC(((int)sn_lines_addr_cur) + (int)(((i * 10) * 32) + (j * 32) + k), (byte)checkreadchannel[j * 2 + 1].TransmitBuffer[k + 1], false);
                                    cout_sn_done++;
                                }
                            }
                        }
                    }

                }

                //retry flash if NOK
                if (readok == false)
                {
                    readok = true;

                    //increment error-counter & retry flash
                    exitcnt++;
                    // Ten failed passes in a row throw, and exitcnt is reset after any good pass.
                    i--;
                    if (exitcnt == 10)
                        throw new Exception(readerr);
                }
                else
                    exitcnt = 0;
            }


            //debug: check locked status
            bool[] constartok = new bool[manuallengths.Length];
            for (int i = 0; i < constartok.Length; i++)
                constartok[i] = true;

            bool islocked = false;
            for (int i = 0; i < result.DataPairs.Count; i++)
            {
                //stop lock-check if an 0xFF indicates that end was reached
                if (result.DataPairs[i][1] != 0xFF)
                {
                    int index = -1;
                    for (int j = 0; j < manualaddresses.Length; j++) //find containing index
                    {
                        if (result.DataPairs[i][0] >= manualaddresses[j] && result.DataPairs[i][0] < manualaddresses[j] + manuallengths[j] + 1)
                            index = j;
                    }


                    constartok[index] = false;
                    islocked = true;
                    for (int k = 0; k < constartok.Length; k++)
                    {
                        if (constartok[k] == true)
                        {
                            islocked = false;
                            break;
                        }
                    }

                    if (islocked)
                        break;
                }
            }

            // True only if every byte read from the sector is 0xFF.
            result._LockedStatus = !islocked;



            result._LockedStatusByte = 0xFF;

            result.RemoveSectorEndZeros();

            //switch source to normal mode
            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");
            // Reset into normal mode; nothing after this step can throw from a read failure.
            NormalMode();

            return result;
        }



        /// <summary>
        /// Reads count bytes from any address by fetching whole aligned 32-byte lines, up to ten
        /// per transfer, and then slicing the wanted bytes out. Each call connects and enters
        /// programming mode, and any transfer or CRC failure throws at once, with no retry.
        /// </summary>
        public override byte[] ReadFlashData(int adress, int count)
        {
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> currenttransferlist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame>();


            // Aligns down to the start of the line: 0x1000_03C5 becomes 0x1000_03C0.
            int calcadress = (adress / 32) * 32;
            // Every call reconnects and resets the sensor into programming mode, so reading an ID
            // restarts whatever the sensor was doing.
            ConnectToSP49Board(false);
            ProgrammingMode();

            // Lines needed to cover the offset plus count, rounded up: offset 5 with count 60
            // needs ceil(65 / 32) = 3 lines.
            int line_cout = (int)Math.Ceiling(((adress % 32) + count) * 1.0 / 32);



            // Holds the fetched lines back to back; the result is sliced from it at the original
            // offset.
            byte[] tmp_res = new byte[line_cout * 32];

            // i advances by the number of lines actually sent in each transfer, not by a fixed
            // ten.
            for (int i = 0; i < line_cout;)
            {
                int x_lines_in_one_transfer = 10;
                currenttransferlist.Clear();

                for (int j = 0; j < x_lines_in_one_transfer; j++)
                {
                    if ((i + j) >= line_cout)
                        break;

                    List<byte> txlist = new List<byte>();
                    txlist.Add(0xA2);
                    // The cast keeps bits 8 to 15 here and bits 0 to 7 in the next byte, so only
                    // the low 16 bits of the line address reach the sensor.
                    txlist.Add((byte)(((calcadress + ((i + j) * 32)) / 0x100)));
                    txlist.Add((byte)(((calcadress + ((i + j) * 32)) % 0x100)));

                    ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
                    txlist.Add((byte)(crc / 0x100));
                    txlist.Add((byte)(crc % 0x100));

                    //request flash line
                    currenttransferlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        20));
                    currenttransferlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        35,
                        null,
                        1));
                }


                SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] checkreadchannel = currenttransferlist.ToArray();
                SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref checkreadchannel, 0x36, 10000);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                    throw new Exception("Could not send read flash-line commands: " + statvalue.ToString());
                // Each reply's leading byte is not copied; bytes 1 to 32 of a 35-byte reply fill
                // that line's 32 slots in tmp_res.
                for (int j = 0; j < checkreadchannel.Length / 2; j++)
                {
                    //crc check
                    ushort crc_rx = (ushort)(checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 1]);
                    ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, checkreadchannel[j * 2 + 1].TransmitBuffer, checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2);
                    if (crc_rx != crc_rx_expr)
                        throw new Exception("CRC-mismatch after reading flash line from sensor!");

                    //add data

                    for (int k = 1; k < (checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2); k++)
                    {
                        tmp_res[((i + j) * 32) + (k - 1)] = checkreadchannel[j * 2 + 1].TransmitBuffer[k];
                    }
                }

                i += checkreadchannel.Length / 2;

            }

            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // Example: offset 5 with count 60 copies tmp_res[5] to tmp_res[64].
                result[i] = tmp_res[(adress % 32) + i];
            }

            return result;
        }

        /// <summary>
        /// Same line-based read as ReadFlashData but without connecting. It resets into programming
        /// mode unless EnterProgMode is false, so a caller that has just entered programming mode
        /// passes false to avoid a second reset.
        /// </summary>
        private byte[] ReadMemory(int adress, int count, bool EnterProgMode = true)
        {
            List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame> currenttransferlist = new List<SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame>();

            int calcadress = (adress / 32) * 32;
            if (EnterProgMode == true)
                ProgrammingMode();

            // For the header reads at 0x1000_3C00 the offset is 0, so one line is fetched for both
            // the 32-byte and the 6-byte requests.
            int line_cout = (int)Math.Ceiling(((adress % 32) + count) * 1.0 / 32);



            byte[] tmp_res = new byte[line_cout * 32];

            for (int i = 0; i < line_cout;)
            {
                int x_lines_in_one_transfer = 10;
                currenttransferlist.Clear();

                for (int j = 0; j < x_lines_in_one_transfer; j++)
                {
                    if ((i + j) >= line_cout)
                        break;

                    List<byte> txlist = new List<byte>();
                    txlist.Add(0xA2);
                    txlist.Add((byte)(((calcadress + ((i + j) * 32)) / 0x100)));
                    txlist.Add((byte)(((calcadress + ((i + j) * 32)) % 0x100)));

                    ushort crc = SIBMessage.crc16_ccitt(0xFFFF, txlist.ToArray(), txlist.Count);
                    txlist.Add((byte)(crc / 0x100));
                    // The CRC low byte is written with a mask here and with a remainder in
                    // ReadFlashData; for a 16-bit value both give the same byte.
                    txlist.Add((byte)(crc & 0xFF));

                    //request flash line
                    currenttransferlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        false,
                        0x00,
                        txlist.ToArray(),
                        20));
                    currenttransferlist.Add(new SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame(
                        true,
                        35,
                        null,
                        1));
                }

                SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame[] checkreadchannel = currenttransferlist.ToArray();
                SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue statvalue = SP49IFBoard.I2C_TransferI2CFrames(ref checkreadchannel, 0x36, 10000);
                if (statvalue != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.StatusOK)
                    throw new Exception("Could not send read flash-line commands: " + statvalue.ToString());
                for (int j = 0; j < checkreadchannel.Length / 2; j++)
                {
                    //crc check
                    ushort crc_rx = (ushort)(checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2] * 0x100 + checkreadchannel[j * 2 + 1].TransmitBuffer[checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 1]);
                    ushort crc_rx_expr = SIBMessage.crc16_ccitt(0xFFFF, checkreadchannel[j * 2 + 1].TransmitBuffer, checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2);
                    if (crc_rx != crc_rx_expr)
                        throw new Exception("CRC-mismatch after reading flash line from sensor!");

                    //add data
                    for (int k = 1; k < (checkreadchannel[j * 2 + 1].TransmitBuffer.Length - 2); k++)
                    {
                        tmp_res[((i + j) * 32) + (k - 1)] = checkreadchannel[j * 2 + 1].TransmitBuffer[k];
                    }
                }

                // Advances by the number of lines just read, so a final short batch ends the loop
                // exactly at line_cout.
                i += checkreadchannel.Length / 2;

            }

            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // For count 6 at an aligned address, only the first six bytes of the fetched line
                // are returned.
                result[i] = tmp_res[(adress % 32) + i];
            }

            return result;
        }
    }
}
