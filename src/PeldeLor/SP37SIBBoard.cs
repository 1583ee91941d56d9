/*
 * Programs, erases, locks and reads an SP37 device by sending SIB messages through the link device
 * given to the constructor, and it works only when the selection is silicon "A4/5/7" with start
 * address 0x4000. GetOptionsTree builds six option nodes, and the other methods read them by
 * position: 0 program, 1 erase (with two sector children), 2 lock, 3 verify, 4 run and 5 ignore
 * read-back errors. GetOptionsRules supplies the check and uncheck links among these nodes.
 * ProgramHexFile and SetShippingState each copy the options, connect, switch the device to
 * programming mode, erase, check the erase and read back a status. Each I2C write is prefixed with
 * byte 0x6C, and every reply read is checked against a CRC-16 CCITT held in its last two bytes.
 * ReadSensorID reads one block and returns five bytes of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using PeldeLor.Core;

namespace PeldeLor
{
    class SP37SIBBoard : ProgrammerMainboard
    {
        /// <summary>
        /// Starts with no valid selection: the silicon version is empty and the start address is
        /// 0xffff. Until these become "A4/5/7" and 0x4000, GetOptionsTree returns no nodes and
        /// ProgramHexFile throws.
        /// </summary>
        public SP37SIBBoard(UWLinkDevice UWLnk) {
            SiliconVersions = new string[] { "A4/5/7" };
            Startadresses = new uint[] { 0x4000};

            _SelectedMainBoard = UWLnk;		// Dervied from ProgrammerMainboard
            _SelectedSiliconVersion = "";
            _SelectedStartadresses = 0xffff; // 0xffff means: Config not valid

            AddAdvancedFeatures();
        }

        /// <summary>
        /// Creates the feature list if it is null and appends two features to it, so any entries
        /// already present are kept.
        /// </summary>
        private void AddAdvancedFeatures()
        {
            if (SupportedAdvancedFeatures == null)
            {
                SupportedAdvancedFeatures = new List<AdvancedFeature>();
            }
            SupportedAdvancedFeatures.Add(PeldeLor.Core.AdvancedFeature.ReadIDAndProductCode);
            SupportedAdvancedFeatures.Add(PeldeLor.Core.AdvancedFeature.SetShippingState);
        }

        /// <summary>
        /// The position of each node matters, because ProgramHexFile and SetShippingState index the
        /// options array directly; for example, index 5 is read as the ignore-read-back flag.
        /// Reordering these nodes changes what those methods act on.
        /// </summary>
        public override TreeNode[] GetOptionsTree()
        {
            // An invalid selection yields an empty array rather than null.
            TreeNode[] Options = new TreeNode[0];
            if (_SelectedSiliconVersion == "A4/5/7" && _SelectedStartadresses == 0x4000)
            {
                Options = new TreeNode[6];
                Options[0] = new TreeNode("Program Flash"); Options[0].Checked = true;

                TreeNode[] tmptn = new TreeNode[2];
                tmptn[0] = new TreeNode("Code Sector"); tmptn[0].Checked = true;
                tmptn[1] = new TreeNode("User Config Sector"); tmptn[1].Checked = true;
                Options[1] = new TreeNode("Erase Flash", tmptn); Options[1].Checked = true;

                // Set Lock and both of its children start unchecked, so no lock byte is added
                // unless the user opts in.
                TreeNode[] tmptn2 = new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector") };
                Options[2] = new TreeNode("Set Lock", tmptn2);

                Options[3] = new TreeNode("Verify Flash"); Options[3].Checked = true;
                Options[4] = new TreeNode("Run after Download (Normal Mode)"); Options[4].Checked = true;
                Options[5] = new TreeNode("Ignore read-back errors"); Options[5].Checked = false;
            }
            return Options;
        }

        /// <summary>
        /// Each rule holds four ';'-separated fields: an action, a node path, a resulting action
        /// and a target path, with "-&gt;" separating a parent's text from a child's text. The
        /// paths must match the Text values built in GetOptionsTree exactly.
        /// </summary>
        public override string[] GetOptionsRules()
        {
            // With no valid selection the result is a single empty string, not an empty array.
            string[] rules = new string[] { "" };
            if (_SelectedSiliconVersion == "A4/5/7" && _SelectedStartadresses == 0x4000)
            {
                rules = new string[6];
                // Rules 0 and 1 together tie the two lock children: unchecking the code-sector
                // lock also unchecks the user-config lock, and checking the user-config lock also
                // checks the code-sector lock.
                rules[0] = "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector";
                rules[1] = "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector";
                rules[2] = "Uncheck;Erase Flash->_all;Unchecks;Erase Flash";
                rules[3] = "Uncheck;Set Lock->_all;Unchecks;Set Lock";
                rules[4] = "Check;Set Lock;Checks;Set Lock->_allifallunchecked";
                rules[5] = "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked";
            }
            return rules;
        }
        /// <summary>
        /// Erases both sectors and then checks the erase status, after first switching the device
        /// into another port mode and sending a one-byte command. The device is left in programming
        /// mode on return; NormalMode is not called here.
        /// </summary>
        public override void SetShippingState(System.Windows.Forms.TreeNode[] options)
        {
            // Index 5 is read further down, so an empty or null tree is rejected before any device
            // traffic starts.
            if (options == null || options.Length == 0)
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            // Works on copies, so changes made to the caller's nodes while this runs do not affect
            // the sequence.
            TreeNode[] options_local = new TreeNode[options.Length];
            for (int i = 0; i < options_local.Length; i++)
            {
                options_local[i] = DeepTreeNodeCopy(options[i]);
            }



            ConnectToSIBBoard(false);
            SIBMessage retMsg;

            // Every step throws on a missing acknowledge, so the sequence stops at the first
            // failed step.
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0, 0, 0x03, 0x00, 0x02 }, 2000); //Enter Reduced-Test-Mode
            if (retMsg.Acknowledged == false) { throw new Exception("Could not set SP37 to Reduced Test-Mode!"); }

            // Set Shipping State
            List<byte> payload = new List<byte>();
            payload.Add(0xC9);
            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, payload.ToArray(), payload.Count);
            payload.Insert(0, 0x6C); //add address
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not send Set Shipping State command!"); }
            // Waits 300 ms after the command before ProgrammingMode switches the port.
            System.Threading.Thread.Sleep(300);

            ProgrammingMode();

            // Step 1: Erase B0000
            payload.Clear();
            // Erase command 0xA2 with sector mask 0x03, which selects both sectors (bit 0 code,
            // bit 1 user config), the same encoding ProgramHexFile builds from the options.
            payload.Add(0xA2);
            payload.Add(0x03);
            crc = SIBMessage.crc16_ccitt(0xFFFF, payload.ToArray(), payload.Count);
            // The CRC covers only the command bytes and is appended high byte first; for example,
            // CRC 0x1234 appends 0x12 then 0x34. The 0x6C prefix is inserted after the CRC, so it
            // is not covered by it.
            payload.Add((byte)(crc / 256));
            payload.Add((byte)(crc & 0xff));
            payload.Insert(0, 0x6C); //add address
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not send Erase-Sectors command!"); }
            System.Threading.Thread.Sleep(110);

            // Step 2: Check Erased
            payload.Clear();
            payload.Add(0xA3);
            payload.Add(0x03);
            crc = SIBMessage.crc16_ccitt(0xFFFF, payload.ToArray(), payload.Count);
            payload.Add((byte)(crc / 256));
            payload.Add((byte)(crc & 0xff));
            payload.Insert(0, 0x6C); //add address
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not send Check-Erased command!"); }
            System.Threading.Thread.Sleep(200);

            // Step 3: Read Check-Erased-Result
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x03 }, 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not read status of Check-Erased from sensor!"); }
            // Drops the first byte of the reply content; the remaining bytes end with the two CRC
            // bytes, high byte first.
            retMsg.RemoveContentByteAt(0);
            ushort crc_received = (ushort)(retMsg.Content[retMsg.Content.Length - 2] * 256 + retMsg.Content[retMsg.Content.Length - 1]);
            ushort crc_calculated = SIBMessage.crc16_ccitt(0xFFFF, retMsg.Content, retMsg.Content.Length - 2);
            // When "Ignore read-back errors" (index 5) is checked, neither the CRC check nor the
            // status check below can throw.
            if (options_local[5].Checked == false)
            {
                if (crc_received != crc_calculated) { throw new Exception("CRC-mismatch after reading Check-Erased status!"); }
            }

            byte[] recDataNoCRC = new byte[retMsg.Content.Length - 2];
            for (int i = 0; i < recDataNoCRC.Length; i++)
            {
                // On a CRC mismatch every status byte becomes 0xFF, so status byte 0 can never
                // read as 0x00 (success) from a corrupted reply.
                if (crc_received != crc_calculated)
                {
                    recDataNoCRC[i] = 0xff;
                }
                else
                {
                    recDataNoCRC[i] = retMsg.Content[i];
                }
            }
            if (options_local[5].Checked == false)
            {
                if (recDataNoCRC[0] != 0x00) { throw new Exception("Erase sectors failed!"); }
            }
        }

        /// <summary>
        /// Runs in a fixed order: validate options against the hex content, add any lock bytes,
        /// connect, enter programming mode, erase the chosen sectors, check the erase, write every
        /// 32-byte line, verify with retries, and optionally return to normal mode. Progress runs
        /// over 0–10 for setup, 10–50 for writing, 50–90 for verifying and 98 for the mode switch.
        /// Any failure throws and ends the run at that step.
        /// </summary>
        public override void ProgramHexFile(string FilePath, TreeNode[] options, System.ComponentModel.BackgroundWorker worker)
        {
            TreeNode[] options_local = new TreeNode[options.Length];
            for (int i = 0; i < options_local.Length; i++)
            {
                options_local[i] = DeepTreeNodeCopy(options[i]);
            }

            bool EraseMode = true;

            // Checks the node text as well as its check state, so a tree in another order turns
            // off programming rather than acting on the wrong option. With EraseMode false, the
            // erase and check-erase steps below still run; only the lock, write and verify steps
            // are skipped.
            if (options_local[0].Text != "Program Flash" || options_local[0].Checked == false) { EraseMode = false; }
            int[] SectorStartaddresses = null;
            int[] SectorEndaddresses = null;
            if (_SelectedStartadresses == 0x4000 && _SelectedSiliconVersion == "A4/5/7")
            {
                // The end entries equal each sector's length minus one: 0x4000 + 0x177F = 0x577F,
                // which is the last byte before the user-config sector at 0x5780, and 0x5780 + 127
                // = 0x57FF.
                SectorStartaddresses = new int[] { 0x4000, 0x5780 };		// Line 0 = 16384 decimal
                SectorEndaddresses = new int[] { 0x1780 - 1, 127 };
            }
            else { throw new Exception("Invalid Code startaddress or silicon version selected!"); }


            HexFileInterpreter hfi = new HexFileInterpreter(SectorStartaddresses, SectorEndaddresses, 0xD1); // 0xD1 = Blank-Check: HexFileInterpreter will return 0xD1 on hex-lines that are not present in the hex file!
            hfi.ReadInFile(FilePath);

            // Refuses to program a sector that holds hex data unless erasing is enabled for that
            // same sector. SectorsWritten[0] and [1] follow the order of the sector arrays above.
            if (EraseMode)
            {
                if (options_local[1].Text != "Erase Flash" || options_local[1].Checked == false) { throw new Exception("Erase Flash Option is disabled!"); }
                if (_SelectedStartadresses == 0x4000 && _SelectedSiliconVersion == "A4/5/7")
                {
                    if (hfi.SectorsWritten[0] == true)
                    {
                        if (options_local[1].Nodes[0].Text != "Code Sector" || options_local[1].Nodes[0].Checked == false) { throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!"); }
                    }
                    if (hfi.SectorsWritten[1] == true)
                    {
                        if (options_local[1].Nodes[1].Text != "User Config Sector" || options_local[1].Nodes[1].Checked == false) { throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!"); }
                    }
                }
                else { throw new Exception("Invalid Code startaddress or silicon version selected!"); }
            }

            if (EraseMode)
            {
                if (_SelectedStartadresses == 0x4000 && _SelectedSiliconVersion == "A4/5/7")
                {
                    // Locking writes 0xD1 to the last byte of each chosen sector, 0x577F or
                    // 0x57FF, the end addresses derived above. This happens before the lines are
                    // built, so the byte is included in the write and verify passes.
                    if (options_local[2].Text == "Set Lock" && options_local[2].Checked == true)
                    {
                        if (options_local[2].Nodes[0].Text == "Code Sector" && options_local[2].Nodes[0].Checked == true)
                        {
                            hfi.AddDataOutOfRange(0x577F, 0xD1, true); // 0x577F = Code Sector Lock Area, 0xD1 = protected By Empty Byte
                        }
                        if (options_local[2].Nodes[1].Text == "User Config Sector" && options_local[2].Nodes[1].Checked == true)
                        {
                            hfi.AddDataOutOfRange(0x57FF, 0xD1, true); // 0x57FF = User Config Lock Area, 0xD1 = protected By Empty Byte
                        }
                    }
                }
                else { throw new Exception("Invalid Code startaddress or silicon version selected!"); }
            }

            ConnectToSIBBoard(false);
            if (worker != null)
                worker.ReportProgress((int)(0), "Setting device to programming-mode");
            ProgrammingMode();

            if (worker != null)
                worker.ReportProgress((int)(5), "Erasing sectors");
            SIBMessage retMsg;
            // Step 1: Erase B0000
            int selectedCode;
            // Builds a sector mask: bit 0 is the code sector and bit 1 is the user-config sector,
            // and each bit is set only when Erase Flash and that child are both checked. For
            // example, only Code Sector checked gives 0x01; both checked gives 0x03; Erase Flash
            // unchecked gives 0x00.
            bool[] blockChecked = null;
            if (_SelectedStartadresses == 0x4000 && _SelectedSiliconVersion == "A4/5/7")
            {
                blockChecked = new bool[3];
                uint tmp = 0;
                if (options_local[1].Checked == true && options_local[1].Nodes[0].Checked == true)
                {
                    blockChecked[0] = true;
                }
                if (options_local[1].Checked == true && options_local[1].Nodes[1].Checked == true)
                {
                    blockChecked[1] = true;
                }

                if (blockChecked[0] )
                {
                    tmp |= 0x01;

                }
                if (blockChecked[1])
                {
                    tmp |= 0x02;
                }

                selectedCode = (int)(tmp & 0xFF);
            }
            else { throw new Exception("Invalid Code startaddress or silicon version selected!"); }

            List<byte> payload = new List<byte>();

            payload.Add(0xA2);
            payload.Add((byte)selectedCode);
            ushort crc = SIBMessage.crc16_ccitt(0xFFFF, payload.ToArray(), payload.Count);
            payload.Add((byte)(crc / 256));
            payload.Add((byte)(crc & 0xff));
            payload.Insert(0, 0x6C); //add address
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not send Erase-Sectors command!"); }
            // Waits 110 ms after the erase command before checking it, and 200 ms after the check
            // before reading its status; SetShippingState uses the same delays.
            System.Threading.Thread.Sleep(110);

            // Step 2: Check Erased

            if (worker != null)
                worker.ReportProgress((int)(10), "Checking erase status");
            payload.Clear();
            payload.Add(0xA3);
            payload.Add((byte)selectedCode);
            crc = SIBMessage.crc16_ccitt(0xFFFF, payload.ToArray(), payload.Count);
            payload.Add((byte)(crc / 256));
            payload.Add((byte)(crc & 0xff));
            payload.Insert(0, 0x6C); //add address
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not send Check-Erased command!"); }
            System.Threading.Thread.Sleep(200);

            // Step 3: Read Check-Erased-Result
            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x03 }, 2000);
            if (retMsg.Acknowledged == false) { throw new Exception("Could not read status of Check-Erased from sensor!"); }
            retMsg.RemoveContentByteAt(0);
            ushort crc_received = (ushort)(retMsg.Content[retMsg.Content.Length - 2] * 256 + retMsg.Content[retMsg.Content.Length - 1]);
            ushort crc_calculated = SIBMessage.crc16_ccitt(0xFFFF, retMsg.Content, retMsg.Content.Length - 2);
            // Same status handling as in SetShippingState: a CRC or status failure throws only
            // when "Ignore read-back errors" is unchecked, and a CRC mismatch turns every status
            // byte into 0xFF.
            if (options_local[5].Checked == false)
            {
                if (crc_received != crc_calculated) { throw new Exception("CRC-mismatch after reading Check-Erased status!"); }
            }

            byte[] recDataNoCRC = new byte[retMsg.Content.Length - 2];
            for (int i = 0; i < recDataNoCRC.Length; i++)
            {
                if (crc_received != crc_calculated)
                {
                    recDataNoCRC[i] = 0xff;
                }
                else
                {
                    recDataNoCRC[i] = retMsg.Content[i];
                }
            }
            if (options_local[5].Checked == false)
            {
                if (recDataNoCRC[0] != 0x00) { throw new Exception("Erase sectors failed!"); }
            }

            // finalize read out data size
            if (worker != null)
                worker.ReportProgress((int)(10), "Reading data from Hex");
            int[] lineStartAddresses = null;	// The efficient start addresses of each 32byte line
            int[,] lineData = null;				// 32 Byte lines (1D: line, 2D: bytes)
            if (EraseMode)
            {
                // The line data is indexed [line, byte], and the write loop takes exactly 32 bytes
                // from each line.
                lineStartAddresses = hfi.GetLineBasedAddresses();
                lineData = hfi.GetLineBasedData(lineStartAddresses);

                // Write Data
                for (int i = 0; i < lineStartAddresses.Length; i++)
                {
                    if (worker != null)
                        worker.ReportProgress((int)(10 + (i * 1.0 / lineStartAddresses.Length) * 0.4 * 100), "Writing line " + i + " of " + lineStartAddresses.Length);

                    // Each write frame is 0x6C, the 16-bit line address (high byte first), 32 data
                    // bytes, and a CRC over the address and data. For example, address 0x4020 is
                    // sent as 0x40, 0x20.
                    payload = new List<byte>();
                    payload.Add((byte)(lineStartAddresses[i] / 256 & 0xFF));		// Address high Byte
                    payload.Add((byte)(lineStartAddresses[i] & 0xFF));			// Address low Byte
                    for (int j = 0; j < 32; j++)
                        payload.Add((byte)lineData[i, j]);
                    crc = SIBMessage.crc16_ccitt(0xFFFF, payload.ToArray(), payload.Count);
                    payload.Add((byte)(crc / 256)); payload.Add((byte)(crc & 0xff));
                    payload.Insert(0, 0x6C); //add address
                    retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
                    if (retMsg.Acknowledged == false) { throw new Exception("Could not send Flash-write-line-command!"); }
                    // Pauses 6 ms after each acknowledged line before sending the next one.
                    System.Threading.Thread.Sleep(6);
                }
            }

            if (EraseMode)
            {
                int retryCntr = 0;
                bool verifyOK = true;
                string verifyErrorMsg = "";
                // Verification runs only when Verify Flash is checked and "Ignore read-back
                // errors" is unchecked. With read-back errors ignored, no line is read back at
                // all.
                if (options_local[3].Text == "Verify Flash" && options_local[3].Checked == true && options_local[5].Checked == false)
                {
                    for (int i = 0; i < lineStartAddresses.Length; i++)
                    {
                        verifyOK = true;
                        if (worker != null)
                            worker.ReportProgress((int)(50 + (i * 1.0 / lineStartAddresses.Length) * 0.4 * 100), "Reading line " + i + " of " + lineStartAddresses.Length);

                        // A read request writes only the line address after 0x6C, with no CRC. The
                        // I2CRead that follows returns the line's contents.
                        payload.Clear();
                        payload.Add((byte)(lineStartAddresses[i] / 256 & 0xFF));		// Address high Byte
                        payload.Add((byte)(lineStartAddresses[i] & 0xFF));			// Address low Byte
                        payload.Insert(0, 0x6C); //add address
                        retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
                        if (retMsg.Acknowledged == false) { throw new Exception("Could not send read flash-line command!"); }

                        retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x22 }, 2000);
                        if (retMsg.Acknowledged == false) { throw new Exception("Could not read flash line from sensor!"); }
                        retMsg.RemoveContentByteAt(0);
                        crc_received = (ushort)(retMsg.Content[retMsg.Content.Length - 2] * 256 + retMsg.Content[retMsg.Content.Length - 1]);
                        crc_calculated = SIBMessage.crc16_ccitt(0xFFFF, retMsg.Content, retMsg.Content.Length - 2);
                        if (crc_received != crc_calculated) { verifyOK = false; verifyErrorMsg = "CRC-mismatch after reading flash line from sensor!"; }

                        // Compares each returned byte, excluding the two CRC bytes, with the bytes
                        // written for this line. Both a CRC mismatch and a data mismatch mark the
                        // line as failed and keep the latest error message.
                        for (int j = 0; j < retMsg.Content.Length - 2; j++)
                        {
                            if (retMsg.Content[j] != lineData[i, j])
                            {
                                verifyOK = false; verifyErrorMsg = "Verify data failed due to mismatch!";
                            }
                        }
                        // A failed line is retried by stepping i back, so the same line is read
                        // again. retryCntr counts consecutive failures and is reset by any good
                        // line, so the tenth failure in a row throws the last recorded message.
                        if (verifyOK == false)
                        {
                            verifyOK = true; 
                            retryCntr++; 
                            i--;
                            if (retryCntr == 10)
                            {
                                throw new Exception(verifyErrorMsg);
                            }
                        }
                        else { 
                            retryCntr = 0; 
                        }
                    }
                }
                else if (options_local[3].Text != "Verify Flash") { throw new Exception("GUI error: Option 'Verify Flash' not found!"); }
            }

            // When this option is unchecked the device stays in programming mode.
            if (options_local[4].Text == "Run after Download (Normal Mode)" && options_local[4].Checked == true)
            {
                if (worker != null)
                    worker.ReportProgress((int)(98), "Setting to normal mode");
                NormalMode();
            }
        }

        /// <summary>
        /// Connects, enters programming mode, sends the two-byte request 0x58 0x40, and reads one
        /// block whose CRC must match. A CRC mismatch always throws here, whatever the options say.
        /// The device is returned to normal mode only after a successful read.
        /// </summary>
        public override byte[] ReadSensorID(TreeNode[] options)
        {
            ConnectToSIBBoard(false);
            ProgrammingMode();

                List<byte> payload = new List<byte>();
                payload.Clear();
                payload.Add(0x58);
                payload.Add(0x40);
                payload.Insert(0, 0x6C); //add address
                SIBMessage retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, payload.ToArray(), 2000);
                if (retMsg.Acknowledged == false) { throw new Exception("Could not send read flash-line command!"); }

                retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x22 }, 2000);
                if (retMsg.Acknowledged == false) { throw new Exception("Could not read flash line from sensor!"); }
                retMsg.RemoveContentByteAt(0);
                ushort crc_received = (ushort)(retMsg.Content[retMsg.Content.Length - 2] * 256 + retMsg.Content[retMsg.Content.Length - 1]);
                ushort crc_calculated = SIBMessage.crc16_ccitt(0xFFFF, retMsg.Content, retMsg.Content.Length - 2);
                if (crc_received != crc_calculated) { throw new Exception("CRC-mismatch after reading ID!"); }

                // Picks the bytes at content positions 16, 17, 18, 19 and then 15 (counted after
                // the first byte was removed), giving a five-byte result in that order.
                byte[] ret = new byte[] { retMsg.Content[16], retMsg.Content[17], retMsg.Content[18], retMsg.Content[19], retMsg.Content[15] };

            NormalMode();
            return ret;
        }


        /// <summary>
        /// Copies only Name, Text, Checked and the child nodes, recursing into each child; any
        /// other node property is left at its default. Name and Text must not be null, because
        /// Clone is called on them.
        /// </summary>
        private TreeNode DeepTreeNodeCopy(TreeNode input)
        {
            TreeNode tn = new TreeNode();
            tn.Name = (string)input.Name.Clone();
            tn.Text = (string)input.Text.Clone();
            tn.Checked = input.Checked;
            if(input.Nodes != null)
            {
                for (int i = 0; i < input.Nodes.Count; i++)
                {
                    tn.Nodes.Add(DeepTreeNodeCopy(input.Nodes[i]));
                }
            }
                
            return tn;
        }
        public override string GetDeviceName()
        {
            return "SP37";
        }

        /// <summary>
        /// Sends a five-byte SetPort setting and throws if it is not acknowledged. Every device
        /// operation here calls this method after ConnectToSIBBoard and before any I2C command.
        /// </summary>
        private void ProgrammingMode()
        {
            SIBMessage retMsg;

            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x02, 0, 0x03, 0x00, 0x02 }, 2000); //Enter Programming Mode
            if (retMsg.Acknowledged == false) { throw new Exception("Could not set SP37 to Programming-Mode!"); }
        }

        /// <summary>
        /// Differs from ProgrammingMode only in the first and last bytes of the SetPort setting.
        /// ReadSensorID always calls it at the end, and ProgramHexFile calls it only when the run
        /// option is checked.
        /// </summary>
        private void NormalMode()
        {
            SIBMessage retMsg;

            retMsg = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x03, 0, 0x03, 0x00, 0x03 }, 2000); //Enter Normal Mode
            if (retMsg.Acknowledged == false) { throw new Exception("Could not set SP37 to Normal-Mode!"); }
        }
    }

}
