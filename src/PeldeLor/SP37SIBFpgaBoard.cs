/*
 * Drives one SP37 target through a master board and a single attached add-on subboard: it builds
 * the option tree and its rules for the UI, programs and verifies a hex file, erases the device
 * into a shipping state, reads five ID bytes and writes board info to the subboard EEPROM. Each
 * device operation first opens the master board if needed, requires exactly one subboard that
 * implements ISP35Device, and selects the onboard or external I2C bus from the "Use Programming
 * Connector" option. It then resets the device into a mode and checks the device status after each
 * step. The option arrays are read by fixed index and label, so they must keep the order that
 * GetOptionsTree produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PeldeLor.Core;
using System.Threading;
using System.ComponentModel;
using SIBInterfaceSP35;
using IxviTec.Server;

namespace PeldeLor
{
    /// <summary>
    /// Works only for the single silicon version "A4/5/7" with code start 0x4000; every option and
    /// programming path tests that exact pair and throws or returns an empty result otherwise.
    /// </summary>
    class SP37SIBFpgaBoard : ProgrammerMainboard
    {
        /// <summary>
        /// Builds a board that owns its own MasterBoard, created from the link's serial number and
        /// description, unless the base already holds one.
        /// </summary>
        public SP37SIBFpgaBoard(UWLinkDevice UWLnk)
        {
            // These arrays list the only selectable pair; GetOptionsTree, GetOptionsRules and
            // ProgramHexFile all match against these same two values.
            SiliconVersions = new string[] { "A4/5/7" };
            Startadresses = new uint[] { 0x4000 };
            _SelectedMainBoard = UWLnk;


            // Neither placeholder matches the supported pair, so until a selection is made the
            // options tree is empty and programming throws.
            _SelectedSiliconVersion = "";
            _SelectedStartadresses = 0xFFFF;

            // The MasterBoard is created only when none exists and the link is a UWLinkDevice; the
            // device object carries the link's serial number and description.
            if ((SIBBoardInstance == null) && (_SelectedMainBoard is UWLinkDevice))
            {
                Ft2232Device tftd = new Ft2232Device();
                tftd.Set_SerialNumber(((UWLinkDevice)_SelectedMainBoard).SerialNumberMain);
                tftd.Set_Description(((UWLinkDevice)_SelectedMainBoard).Description);

                SIBBoardInstance = (IxviTec.Server.MasterBoard)new MasterBoard(tftd);
            }


            // Runs after the board instance is set so both constructors register the same advanced
            // features.
            AddAdvancedFeatures();
        }
        /// <summary>
        /// Builds a board that reuses the parent's MasterBoard when it has one, so both boards
        /// drive the subboard through one shared instance instead of opening a second one.
        /// </summary>
        public SP37SIBFpgaBoard(UWLinkDevice UWLnk, ProgrammerMainboard ParentSibBoard )

        {
            SiliconVersions = new string[] { "A4/5/7" };
            Startadresses = new uint[] { 0x4000 };
            _SelectedMainBoard = UWLnk;


            _SelectedSiliconVersion = "";
            _SelectedStartadresses = 0xFFFF;

            // ParentSibBoard must not be null, since its SIBBoardInstance is read here before any
            // other check.
            if (ParentSibBoard.SIBBoardInstance != null)
            {
                SIBBoardInstance = ParentSibBoard.SIBBoardInstance;
            }
            else if ((SIBBoardInstance == null) && (_SelectedMainBoard is UWLinkDevice))
            {

                Ft2232Device tftd = new Ft2232Device();
                tftd.Set_SerialNumber(((UWLinkDevice)_SelectedMainBoard).SerialNumberMain);
                tftd.Set_Description(((UWLinkDevice)_SelectedMainBoard).Description);

                SIBBoardInstance = (IxviTec.Server.MasterBoard)new IxviTec.Server.MasterBoard(tftd);
            }

                // Features are added last, as in the other constructor.
                AddAdvancedFeatures();
        }

        //adding common advanced features
        private void AddAdvancedFeatures()
        {
            // Creates the list only when the base has none, then appends, so features already
            // registered by the base are kept alongside these two.
            if (base.SupportedAdvancedFeatures == null)
            {
                SupportedAdvancedFeatures = new List<AdvancedFeature>();
            }

            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadIDAndProductCode);
            SupportedAdvancedFeatures.Add(AdvancedFeature.SetShippingState);

        }

        /// <summary>
        /// Returns the option tree shown for the current selection, or an empty array when the
        /// selection is not the supported pair.
        /// </summary>
        public override TreeNode[] GetOptionsTree()
        {
            TreeNode[] opts = new TreeNode[0];

            if ((_SelectedSiliconVersion == "A4/5/7") && (_SelectedStartadresses == 0x4000))
            {
                // Index layout that the other methods depend on: 0 Program Flash, 1 Use
                // Programming Connector, 2 Erase Flash with Code and User Config children, 3 Set
                // Lock with the same two children, 4 Verify Flash, 5 Run after Download.
                opts = new TreeNode[6];

                opts[0] = new TreeNode("Program Flash");
                opts[0].Checked = true;
                opts[1] = new TreeNode("Use Programming Connector");
                opts[1].Checked = false;
                TreeNode tn0 = new TreeNode("Code Sector");
                tn0.Checked = true;
                TreeNode tn1 = new TreeNode("User Config Sector");
                tn1.Checked = true;
                opts[2] = new TreeNode("Erase Flash",new TreeNode[]{tn0, tn1});
                opts[2].Checked = true;

                // New child nodes are needed because a WinForms TreeNode can sit in only one
                // parent's collection; these lock children start unchecked, so no lock is set by
                // default.
                tn0 = new TreeNode("Code Sector");
                tn1 = new TreeNode("User Config Sector");
                opts[3] = new TreeNode("Set Lock", new TreeNode[] { tn0, tn1 });
                opts[4] = new TreeNode("Verify Flash");
                opts[4].Checked = true;
                opts[5] = new TreeNode("Run after Download (Normal Mode)");
                opts[5].Checked = true;
            }

            return opts;
        }


        /// <summary>
        /// Copies the supplied board info into the EEPROM content of the single subboard and writes
        /// it; with zero or several subboards nothing happens, and the return value is always null.
        /// </summary>
        public override byte[] WriteBoardInfo(string BoardID, byte[] BoardInfoData,BoardInfo Info)
        {

            //write the board info into the EEPROM of the single subboard
            if (SIBBoardInstance.GetConnectedSubboards().Length == 1)
            {
               // The subboard list is fetched again here rather than reused, so it reflects the
               // board's current state at this point.
               DeviceBase device = SIBBoardInstance.GetConnectedSubboards()[0];
               // Starts from a copy of the existing content so fields not overwritten below keep
               // their stored values.
               IxviTec.Client.Eeprom.EepromContent newData = new IxviTec.Client.Eeprom.EepromContent(device.EepromContent);
               newData.BoardId = Info.BoardSerialNumber;
               newData.BoardTypeMajor = Info.BoardTypeMajor;
               newData.BoardTypeMinor = Info.BoardTypeMinor;
               newData.HardwareRevision = Info.HardwareRevision;
               newData.Description = Info.Description;
               newData.Producer = Info.Producer;
               newData.ProductionDate = Info.ProductionDate;
               // The in-memory content is updated first, then the same object is written out as
               // EEPROM tags.
               device.Set_EepromContent(newData);

               //write the modified Content back into the EEPROM
               device.WriteEepromTags(newData);
            }

            return null;
        }


        /// <summary>
        /// Supplies UI rules that tie the Erase Flash and Set Lock parents to their children; for
        /// any other selection a single empty rule is returned.
        /// </summary>
        public override string[] GetOptionsRules()
        {
            string[] result = new string[] { "" };

            if ((_SelectedSiliconVersion == "A4/5/7") && (_SelectedStartadresses == 0x4000))
            {
                result = new string[6];

                // Each rule has four semicolon-separated fields (an action, a node path, a
                // follow-up action and a node path), where "->" joins a parent's text to a child's
                // text exactly as GetOptionsTree labels them.
                result[0] = "Uncheck;Set Lock->Code Sector;" +
                    "Unchecks;Set Lock->User Config Sector";
                result[1] = "Check;Set Lock->User Config Sector;" +
                    "Checks;Set Lock->Code Sector";
                result[2] = "Uncheck;Erase Flash->_all;" +
                    "Unchecks;Erase Flash";
                result[3] = "Uncheck;Set Lock->_all;" +
                    "Unchecks;Set Lock";
                result[4] = "Check;Set Lock;" +
                    "Checks;Set Lock->_allifallunchecked";
                result[5] = "Check;Erase Flash;" +
                    "Checks;Erase Flash->_allifallunchecked";
            }
            return result;
        }


        /// <summary>
        /// Erases both sectors, first in test mode and then in programming mode, and fails unless
        /// the status is clean and the erase check passes; the device is left in programming mode.
        /// </summary>
        public override void SetShippingState(TreeNode[] options)
        {
            // Works on copies of the nodes; only Name, Text, Checked and children are carried
            // over.
            TreeNode[] opts = new TreeNode[options.Length];
            for (int i = 0; i < opts.Length; i++)
            {
                opts[i] = DeepTreeNodeCopy(options[i]);
            }

            //------------------------------------
            // PRE-PROCESSING OF FORM DATA
            //------------------------------------
            bool doubleClockMode;

            if (options == null || options.Length == 0)
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            

            // Opens the master board connection on demand so callers need not connect first.
            if (!SIBBoardInstance.IsOpen)
            {
                ConnectToSIBBoard(true);
            }

            // Exactly one subboard is required; the later casts and the mode resets all take
            // element 0.
            if (SIBBoardInstance.GetConnectedSubboards().Length != 1)
            {
                throw new Exception("Not one single Subboard is attached!");
            }

            if (!(SIBBoardInstance.GetConnectedSubboards()[0] is ISP35Device))
            {
                throw new Exception("Unsupported Subboard is attached!");
            }
            ISP35Device sp35Device = (ISP35Device)SIBBoardInstance.GetConnectedSubboards()[0];

            doubleClockMode = false;

            // Index 1 must be the programming connector node; when it is checked the external I2C
            // bus is used, otherwise the onboard bus.
            if (opts[1].Text == "Use Programming Connector" && opts[1].Checked)
            {
                doubleClockMode = true;
            }

            if (doubleClockMode)
            {
                sp35Device.I2CBusStatus = I2CBusStatus.ExternalI2CBusEnabled;
            }
            else
            {
                sp35Device.I2CBusStatus = I2CBusStatus.OnboardI2CBusEnabled;
            }

            // The subboard is looked up again for the reset into test mode, with its own error
            // messages for a missing or unsupported board.
            if (SIBBoardInstance.GetConnectedSubboards().Length == 1)
            {
                DeviceBase SubDevice = SIBBoardInstance.GetConnectedSubboards()[0];

                if (SubDevice is  SIBInterfaceSP35.ISP35Device  )
                {
                    ((SIBInterfaceSP35.ISP35Device)SubDevice).Reset(SIBInterfaceSP35.OperationMode.Test);
                }
                else
                {
                    throw new Exception("Could not set SP37 to Test-Mode because an unsupported Addon-Board was detected!");
                }
            }
            else
            {
                throw new Exception("Could not set SP37 to Test-Mode because no single Addon-Board was detected!");
            }

            // The four waits add up to 3 × 65535 + 3395 = 200000 Sleep units, giving the device
            // time after the mode change before the erase command.
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(3395);

            //---------------------------------
            // ERASE CODE AND CONFIG SECTOR
            //---------------------------------
            sp35Device.EraseSectors(3, true);
            // Mask 3 sets both sector bits (0x01 code, 0x02 user config); the same 200000-unit
            // wait follows this erase.
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(3395);

            //switch back to programming mode and erase again
            ProgrammingMode();
            // The second erase runs after the reset into programming mode, again on both sectors
            // and again followed by a 200000-unit wait.
            sp35Device.EraseSectors(3);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(3395);

            //checking erase status
            Status status = null;
            // A NAK or a timeout in the I2C layer is turned into a clearer message; any other
            // failure is rethrown as a new exception that carries only the original message text.
            try
            {
                status = sp35Device.ReadStatus();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("NAK received"))
                {
                    throw new Exception("Error during I2C communication with device: No ACK from device");
                }
                else if (ex.Message.Contains("Timeout"))
                {
                    throw new Exception("Error during I2C communication with device: No reply from device");
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }

            // Any pending command count, CRC failure, error count or length/execution error counts
            // as a failed erase.
            if (status.CommandCount > 0 || status.CrcFail ||
                status.ErrorCount > 0 || status.LengthExecError)
            {
                throw new Exception("Error after sending Erase Flash command!");
            }
            // CheckErased returns 0 on success; any other value means the sectors in mask 3 are
            // not fully erased.
            if (sp35Device.CheckErased(3) != 0)
            {
                throw new Exception("Check Erased was not successful!");
            }
        }


        /// <summary>
        /// Checks the options against the hex content, adds lock bytes, enters programming mode,
        /// erases the chosen sectors, writes and optionally verifies 32-byte lines, and finally
        /// runs the device if asked; progress goes to worker when one is given.
        /// </summary>
        public override void ProgramHexFile(
            string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            // All option reads below use these copies, indexed by the layout from GetOptionsTree.
            TreeNode[] opts = new TreeNode[options.Length];
            for (int i = 0; i < opts.Length; i++)
            {
                opts[i] = DeepTreeNodeCopy(options[i]);
            }

            //------------------------------------
            // PRE-PROCESSING OF FORM DATA
            //------------------------------------
            bool writeFlash = true;
            int[] startAddresses;
            int[] endAddresses;
            HexFileInterpreter hex;
            ISP35Device sp35Device;
            bool doubleClockMode;
            byte SectorsToErase;
            Status status;
            bool[] sectors;

            // Flash writing is skipped unless index 0 is labelled "Program Flash" and checked;
            // erasing and the final run step still take place.
            if (opts[0].Text != "Program Flash" || !opts[0].Checked)
            {
                writeFlash = false;
            }

            startAddresses = null;
            endAddresses = null;

            // Address ranges are set only for the supported pair; any other selection stops here
            // before the hex file is read.
            if ((this._SelectedStartadresses == 0x4000) &&
                (this._SelectedSiliconVersion == "A4/5/7"))
            {
                // Two ranges in the order code sector, then user config sector; start plus the
                // paired value gives 0x4000 + 0x177F = 0x577F and 0x5780 + 0x7F = 0x57FF, the same
                // addresses the lock step writes.
                startAddresses = new int[] { 0x4000, 0x5780 };
                endAddresses = new int[] { 0x177F, 0x7F };
            }
            else
            {
                throw new Exception(
                    "Invalid Code startaddress or silicon " +
                    "version selected!");
            }

            //construct the HexFileInterpreter object with
            //all relevant addresses
            hex = new HexFileInterpreter(startAddresses, endAddresses, 0xD1); //0xD1=209

            //interpret the *.hex file
            hex.ReadInFile(FilePath);

            //check that the sectors written by the hexfile
            //are selected for erasing
            if (writeFlash)
            {
                // Writing without erasing is refused: the Erase Flash parent must be present and
                // checked whenever flash is to be written.
                if (opts[2].Text != "Erase Flash" || !opts[2].Checked)
                {
                    throw new Exception(
                        "Erase Flash Option is disabled!");
                }
                if ((this._SelectedStartadresses == 0x4000) &&
                    (this._SelectedSiliconVersion == "A4/5/7"))
                {
                    // SectorsWritten follows the range order, so element 0 is the code sector and
                    // element 1 the user config sector; each sector the hex file touches must also
                    // have its erase child checked.
                    if (hex.SectorsWritten[0])
                    {
                        if (opts[2].Nodes[0].Text !=
                            "Code Sector" ||
                            !opts[2].Nodes[0].Checked)
                        {
                            throw new Exception("Code sector shall " +
                                "be written, but erase Flash Option is " +
                                "disabled for this sector!");
                        }
                    }
                    if (hex.SectorsWritten[1])
                    {
                        if (opts[2].Nodes[1].Text !=
                            "User Config Sector" ||
                            !opts[2].Nodes[1].Checked)
                        {
                            throw new Exception("User Config. sector shall " +
                                "be written, but erase Flash Option is " +
                                "disabled for this sector!");
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or " +
                        "silicon version selected!");
                }
            }

            //add address-dependent logic
            if (writeFlash)
            {
                if ((this._SelectedStartadresses == 0x4000) &&
                    (this._SelectedSiliconVersion == "A4/5/7"))
                {
                    //set lock bits
                    if (opts[3].Text == "Set Lock" && opts[3].Checked)
                    {
                        // Each checked lock child adds a byte at the last address of its sector
                        // (0x577F code, 0x57FF user config) through AddDataOutOfRange, with the
                        // same 0xD1 value passed to the interpreter.
                        if (opts[3].Nodes[0].Text == "Code Sector" &&
                            opts[3].Nodes[0].Checked)
                        {
                            hex.AddDataOutOfRange(
                                0x577F, 0xD1, true);
                        }

                        if (opts[3].Nodes[1].Text == "User Config Sector" &&
                            opts[3].Nodes[1].Checked)
                        {
                            hex.AddDataOutOfRange(
                                0x57FF, 0xD1, true);
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or " +
                        "silicon version selected!");
                }
            }

            // Hardware is touched only after the file and options are validated, so bad input
            // fails without changing the device.
            if (!SIBBoardInstance.IsOpen)
            {
                ConnectToSIBBoard(true);
            }

            if (SIBBoardInstance.GetConnectedSubboards().Length != 1)
            {
                throw new Exception(
                    "Not one single Subboard is attached!");
            }

            if (!(SIBBoardInstance.GetConnectedSubboards()[0] 
                is ISP35Device))
            {
                throw new Exception(
                    "Unsupported Subboard is attached!");
            }
            sp35Device = (ISP35Device)SIBBoardInstance.
                GetConnectedSubboards()[0];

            doubleClockMode = false;

            // Same bus choice as in SetShippingState; index 1 must be the programming connector
            // node.
            if (opts[1].Text == "Use Programming Connector" && opts[1].Checked)
            {
                doubleClockMode = true;
            }

            if (doubleClockMode)
            {
                sp35Device.I2CBusStatus = I2CBusStatus.ExternalI2CBusEnabled;
            }
            else
            {
                sp35Device.I2CBusStatus = I2CBusStatus.OnboardI2CBusEnabled;
            }


            // ReportProgress throws unless the worker has WorkerReportsProgress enabled, so a
            // worker passed here must allow progress reports.
            if (worker != null)
            {
                worker.ReportProgress(0,
                    "Setting device to programming-mode");
            }

            // The reset into programming mode must come before the status read and every flash
            // command below.
            ProgrammingMode();

            status = null;
            try
            {
                status = sp35Device.ReadStatus();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("NAK received"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No ACK from device");
                }
                else if (ex.Message.Contains("Timeout"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No reply from device");
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }

            // A non-clean status right after the reset aborts before anything is erased.
            if (status.CommandCount > 0 || status.CrcFail ||
                status.ErrorCount > 0 || status.LengthExecError)
            {
                throw new Exception(
                    "Error setting device to programming mode");
            }

            //------------------------------------
            // ERASE CODE AND CONFIG SECTOR(S)
            //------------------------------------

            if (worker != null)
            {
                worker.ReportProgress(5, 
                    "Erasing sectors");
            }

            sectors = null;
            SectorsToErase = 0x00;

            if ((this._SelectedStartadresses == 0x4000) &&
                (this._SelectedSiliconVersion == "A4/5/7"))
            {
                // Bit 0x01 is set for the code sector and 0x02 for the user config sector, each
                // only when both the Erase Flash parent and that child are checked; for example
                // both checked gives 0x03, code only gives 0x01.
                sectors = new bool[3];
                if (opts[2].Checked && opts[2].Nodes[0].Checked)
                {
                    sectors[0] = true;
                }
                if (opts[2].Checked && opts[2].Nodes[1].Checked)
                {
                    sectors[1] = true;
                }
                if (sectors[0])
                {
                    SectorsToErase |= 0x01;
                }
                if (sectors[1])
                {
                    SectorsToErase |= 0x02;
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress " +
                    "or silicon version selected!");
            }

            // A mask of 0 is still sent when no erase child is checked.
            sp35Device.EraseSectors((int)SectorsToErase);

            // Same 200000-unit wait as after the other erases, before the status is read.
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(3395);
            if (worker != null)
            {
                worker.ReportProgress(10, 
                    "Checking erase status");
            }

            try
            {
                status = sp35Device.ReadStatus();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("NAK received"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No ACK from device");
                }
                else if (ex.Message.Contains("Timeout"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No reply from device");
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }

            // Status is checked before CheckErased so a rejected erase command is reported as
            // such.
            if (status.CommandCount > 0 || status.CrcFail ||
                status.ErrorCount > 0 || status.LengthExecError)
            {
                throw new Exception(
                    "Error after sending Erase Flash command!");
            }
            // Only the sectors in the mask are checked, so a sector left unerased on purpose does
            // not fail this step.
            if (sp35Device.CheckErased(SectorsToErase) != 0)
            {
                throw new Exception(
                    "Check Erased was not successful!");            
            }
            // A further wait of 65535 + 34465 = 100000 Sleep units follows before the Read(3) call
            // and before any line is written.
            SIBBoardInstance.Sleep(0xFFFF);
            SIBBoardInstance.Sleep(34465);

            ((IxviTec.Client.IDevice)sp35Device).Read(3);

            //****************************************************************
            // GENERATE LINE BASED ADDRESSES AND DATA FOR PROGRAM FLASH
            //****************************************************************

            int[] addresses = null;
            int[,] data = null;

            //generate line based addresses and data
            if (writeFlash)
            {
                // Addresses and per-line data come from the interpreter only when writing, so both
                // arrays stay null otherwise and the write and verify blocks are guarded by the
                // same flag.
                addresses = hex.GetLineBasedAddresses();
                data = hex.GetLineBasedData(addresses);
            }

            //------------------------------------
            // PROGRAM THE FLASH
            //------------------------------------
            if (writeFlash)
            {
                List<byte> tempData = new List<byte>();

                for (int i = 0; i < addresses.Length; ++i)
                {
                    if (worker != null)
                    {
                        worker.ReportProgress(
                            (int)(10.0
                            + (i * 1.0 / addresses.Length)
                            * (0.4) * 100),
                            "Writing line " + i + " of " + addresses.Length);
                    }
                    tempData.Clear();
                    // Each line is taken as exactly 32 bytes from the data row; the interpreter's
                    // rows must hold at least 32 entries.
                    for (int j = 0; j < 32; ++j)
                    {
                        tempData.Add((byte)data[i, j]);
                    }

                    // Lines are written one after another with no status check between them; the
                    // status is read once after the last line.
                    sp35Device.FlashLineWrite(addresses[i],
                        tempData.ToArray());
                }

                // Same error mapping as after the erase; a bad status after the last line fails
                // the whole write.
                try
                {
                    status = sp35Device.ReadStatus();
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("NAK received"))
                    {
                        throw new Exception("Error during I2C communication " +
                            "with device: No ACK from device");
                    }
                    else if (ex.Message.Contains("Timeout"))
                    {
                        throw new Exception("Error during I2C communication " +
                            "with device: No reply from device");
                    }
                    else
                    {
                        throw new Exception(ex.Message);
                    }
                }

                if (status.CommandCount > 0 || status.CrcFail ||
                    status.ErrorCount > 0 || status.LengthExecError)
                {
                    throw new Exception(
                        "Error after Programming Flash!");
                }
            }

            //------------------------------------
            // VERIFY THE FLASH
            //------------------------------------
            if (writeFlash)
            {
                // Verification reports 50–90 percent and reads each written line back, in the same
                // order and from the same addresses as the write.
                if (opts[4].Text == "Verify Flash" && opts[4].Checked)
                {
                    for (int i = 0; i < addresses.Length; ++i)
                    {

                        if (worker != null)
                        {
                            worker.ReportProgress(
                                (int)(50.0
                                + (i * 1.0 / addresses.Length)
                                * (0.4) * 100),
                                "Reading line " + i + " of " + addresses.Length);
                        }

                        byte[] tempData = sp35Device.FlashLineRead(addresses[i]);

                        // The comparison covers as many bytes as FlashLineRead returns, and the
                        // first differing byte aborts.
                        for (int j = 0; j < tempData.Length; ++j)
                        {
                            if (tempData[j] != data[i, j])
                            {

                                throw new Exception (
                                    "Verify data failed due to mismatch!");
                            }
                        }
                    }
                }
                else if (opts[4].Text != "Verify Flash")
                {
                        // An unchecked Verify node only skips verification; this error is raised
                        // just when index 4 does not carry the expected label.
                        throw new Exception ("GUI error: Option " +
                            "'Verify Flash' not found!");
                }
            }

            //------------------------------------
            // SET DEVICE TO NORMAL MODE (RUN)
            //------------------------------------
            if (opts[5].Text == "Run after Download (Normal Mode)" 
                && opts[5].Checked)
            {
                
                if (worker != null)
                {
                    worker.ReportProgress(98,
                        "Setting to normal mode");
                }

                // When the run option is unchecked the device stays in programming mode after this
                // method returns.
                NormalMode();
            }
        }

        /// <summary>
        /// Enters programming mode, reads the flash line at 0x5840 and returns five bytes taken
        /// from it, then resets the device into normal mode.
        /// </summary>
        public override byte[] ReadSensorID(TreeNode[] options)
        {
            TreeNode[] opts = new TreeNode[options.Length];
            for (int i = 0; i < opts.Length; i++)
            {
                opts[i] = DeepTreeNodeCopy(options[i]);
            }

            if (!SIBBoardInstance.IsOpen)
            {
                ConnectToSIBBoard(true);
            }

            if (SIBBoardInstance.GetConnectedSubboards().Length != 1)
            {
                throw new Exception(
                    "Not one single Subboard is attached!");
            }

            if (!(SIBBoardInstance.GetConnectedSubboards()[0] is ISP35Device))
            {
                throw new Exception(
                    "Unsupported Subboard is attached!");
            }
            ISP35Device sp35Device = (ISP35Device)SIBBoardInstance.
                GetConnectedSubboards()[0];

            bool doubleClockMode = false;
            // Index 1 must be the programming connector node, so options needs at least two
            // entries.
            if (opts[1].Text == "Use Programming Connector" && opts[1].Checked)
            {
                doubleClockMode = true;
            }

            if (doubleClockMode)
            {
                sp35Device.I2CBusStatus = I2CBusStatus.ExternalI2CBusEnabled;
            }
            else
            {
                sp35Device.I2CBusStatus = I2CBusStatus.OnboardI2CBusEnabled;
            }

            // The reset into programming mode precedes the status check and the flash read.
            ProgrammingMode();

            Status status = null;
            try
            {
                status = sp35Device.ReadStatus();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("NAK received"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No ACK from device");
                }
                else if (ex.Message.Contains("Timeout"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No reply from device");
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }

            if (status.CommandCount > 0 || status.CrcFail ||
                status.ErrorCount > 0 || status.LengthExecError)
            {
                throw new Exception("Error setting device to programming mode");
            }

            // The line must be at least 20 bytes long, since bytes 15 through 19 are read from it.
            byte[] LineOutput = sp35Device.FlashLineRead(0x5840);
            
            // Bytes 16–19 are taken in order, and byte 15 is kept apart to be placed after them.
            byte[] DateOut = new byte[] { LineOutput[16], LineOutput[17], LineOutput[18], LineOutput[19] };
            byte[] YearOut = new byte[] { LineOutput[15] };

            try
            {
                status = sp35Device.ReadStatus();
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("NAK received"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No ACK from device");
                }
                else if (ex.Message.Contains("Timeout"))
                {
                    throw new Exception("Error during I2C " +
                        "communication with device: No reply from device");
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }

            if (status.CommandCount > 0 || status.CrcFail ||
                status.ErrorCount > 0 || status.LengthExecError)
            {
                throw new Exception("Error after reading ID");
            }

            // The result is bytes 16, 17, 18, 19, then 15 of the line; for a line whose bytes
            // 15–19 are 5, 1, 2, 3, 4 the output is 1, 2, 3, 4, 5.
            byte[] Output = new byte[DateOut.Length+YearOut.Length];
            for (int i = 0; i < Output.Length; i++)
            {
                if (i < DateOut.Length)
                {
                    Output[i] = DateOut[i];
                }
                else  
                {
                    Output[i] = YearOut[i - DateOut.Length];
                }
            }

            // The device is reset into normal mode only on success; any exception above leaves it
            // in programming mode.
            NormalMode();
            return Output;
        }

        #region protected_methods
        /// <summary>
        /// Builds a recursive copy of Name, Text, Checked and all child nodes; other node
        /// properties are not copied.
        /// </summary>
        private TreeNode DeepTreeNodeCopy(TreeNode input)
        {
            TreeNode tn = new TreeNode();
            tn.Name = (string)input.Name.Clone();
            tn.Text = (string)input.Text.Clone();
            tn.Checked = input.Checked;
            // Children are copied depth first, so the copy keeps the same child order and
            // therefore the same indices the callers rely on.
            if (input.Nodes != null)
            {
                for (int i = 0; i < input.Nodes.Count; i++)
                {
                    tn.Nodes.Add(this.DeepTreeNodeCopy(input.Nodes[i]));
                }
            }
            return tn;
        }

        /// <summary>
        /// Fixed device name for this board type.
        /// </summary>
        public override string GetDeviceName()
        {
            return "SP37";
        }

        #endregion
        #region private_methods
        /// <summary>
        /// Resets the single ISP35Device subboard into programming mode and throws if there is not
        /// exactly one subboard or it has another type.
        /// </summary>
        private void ProgrammingMode()
        {
            if (SIBBoardInstance.GetConnectedSubboards().Length == 1)
            {
                DeviceBase SubDevice =
                    SIBBoardInstance.GetConnectedSubboards()[0];

                if (SubDevice is ISP35Device)
                {
                    ((ISP35Device)SubDevice).Reset(
                        SIBInterfaceSP35.OperationMode.Program);
                }
                else
                {
                    throw new Exception("Could not set SP37 to " +
                        "Programming-Mode because an unsupported Addon-Board " +
                        "was detected!");
                }
            }
            else
            {
                throw new Exception("Could not set SP37 to Programming-Mode " +
                    "because no single Addon-Board was detected!");
            }
        }

        /// <summary>
        /// Resets the single ISP35Device subboard into normal mode, with the same one-subboard and
        /// type checks as ProgrammingMode.
        /// </summary>
        private void NormalMode()
        {
            if (SIBBoardInstance.GetConnectedSubboards().Length == 1)
            {
                DeviceBase SubDevice =
                    SIBBoardInstance.GetConnectedSubboards()[0];

                if (SubDevice is ISP35Device)
                {
                    ((ISP35Device)SubDevice).Reset(
                        SIBInterfaceSP35.OperationMode.Normal);
                }
                else
                {
                    throw new Exception("Could not set SP37 to Normal-Mode " +
                        "because an unsupported Addon-Board was " +
                        "detected!");
                }
            }
            else
            {
                throw new Exception("Could not set SP37 to Normal-Mode because " +
                    "no single Addon-Board was detected!");
            }
        }

        #endregion
    }
}
