/*
 * Drives a sensor through a board link. It builds the option trees and interlock rules that the UI
 * shows. It programs hex images into the code, user config and extended code sectors in
 * programming mode, and writes a separate config block at 0xB000 in test mode. It also reads flash
 * back into HexFileInterpreter objects and takes single measurements. Most operations follow one
 * sequence: ConnectToSIBBoard, a reset through SetPort, a three-byte mode-entry write, then
 * command/reply pairs sent with SendMessageWaitForReply. Programming-mode frames end in a
 * big-endian crc16_ccitt value seeded with 0xFFFF, and the 0x6C byte is put in front only after
 * that CRC is computed. The shared fields _SelectedSiliconVersion and _SelectedStartadresses pick
 * the layout and must hold C11, C13 or C14 and 0xB800 or 0xC000 before the option or flash methods
 * are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PeldeLor.Core;
using System.ComponentModel;

namespace PeldeLor
{
    /// <summary>
    /// Board-specific ProgrammerMainboard. The selection fields, SupportedAdvancedFeatures,
    /// ConnectToSIBBoard, DisconnectFromSIBBoard and SendMessageWaitForReply are not declared in
    /// this class, so they are reached as inherited members. Every flash method decides its layout
    /// by testing the two selection fields again on its own.
    /// </summary>
    class SP40SIBBoard : ProgrammerMainboard
    {

        #region Constructor
        /// <summary>
        /// The two entries in Startadresses, 47104 and 49152, are 0xB800 and 0xC000, the only start
        /// addresses that the layout checks in this class accept. The device link passed in is
        /// stored in _SelectedMainBoard.
        /// </summary>
        public SP40SIBBoard(UWLinkDevice UWLnk)
        {
            SiliconVersions = new string[] { "C11", "C13", "C14" };
            // Decimal form of the hex values tested elsewhere: 47104 = 0xB800 and 49152 = 0xC000.
            Startadresses = new uint[] { 47104, 49152 };
            _SelectedMainBoard = UWLnk;
            _SelectedSiliconVersion = "";
            // 0xFFFF matches neither start address. Until a caller sets a real selection,
            // GetOptionsTree returns an empty array and the programming and readout methods throw
            // "Invalid Code startaddress or silicon version selected!".
            _SelectedStartadresses = 0xffff;
            AddAdvancedFeatures();
        }

        /// <summary>
        /// Creates the feature list only when it is absent, so an existing list is extended rather
        /// than replaced. Running this a second time would append each feature again, because no
        /// duplicate check is made.
        /// </summary>
        private void AddAdvancedFeatures()
        {
            // Basic setting
            if (SupportedAdvancedFeatures == null) SupportedAdvancedFeatures = new List<AdvancedFeature>();

            // Nine features are appended, in a fixed order.
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadIDAndProductCode);
            SupportedAdvancedFeatures.Add(AdvancedFeature.SetToNMButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadCodeFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadUserConfigFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadBRIRARAConfigFlash);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadAccButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadPButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadTButton);
            SupportedAdvancedFeatures.Add(AdvancedFeature.ReadVButton);
        }
        #endregion Constructor

        #region Public methods
        /// <summary>
        /// Builds the root nodes of the programming options tree. ProgramHexFile finds these nodes
        /// by position: 0 Program Flash, 1 Erase Flash, 2 Set Lock, 3 Verify Flash, 4 Run after
        /// Download, 5 Enable RS232. It also compares each Text, so reordering or renaming a node
        /// makes programming throw or silently skip that step.
        /// </summary>
        public override TreeNode[] GetOptionsTree()
        {
            // Default result for any unsupported selection: an array with no nodes.
            TreeNode[] TreeNode = new TreeNode[0];

            // The 0xB800 layout adds Extended Code Sector children. The child order differs
            // between parents: Erase Flash lists Code, User Config, Extended, while Set Lock lists
            // Extended, Code, User Config. ProgramHexFile reads Nodes[0..2] with exactly these
            // orders.
            if ((this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14") && this._SelectedStartadresses == 0xB800)
            {
                TreeNode = new TreeNode[6];
                TreeNode[0] = new TreeNode("Program Flash");
                TreeNode[0].Checked = true;
                TreeNode[1] = new TreeNode("Erase Flash", new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector"), new TreeNode("Extended Code Sector") });
                // Only the Code Sector erase child starts checked, together with its parent.
                // ProgramHexFile refuses to write a sector whose erase child is unchecked, so with
                // these defaults only data in the code sector is accepted.
                TreeNode[1].Nodes[0].Checked = true;
                TreeNode[1].Checked = true;
                TreeNode[2] = new TreeNode("Set Lock", new TreeNode[] { new TreeNode("Extended Code Sector"), new TreeNode("Code Sector"), new TreeNode("User Config Sector") });
                TreeNode[3] = new TreeNode("Verify Flash", new TreeNode[] { new TreeNode("Use CRC-method instead of read-back") });
                TreeNode[3].Checked = true;
                TreeNode[4] = new TreeNode("Run after Download (Normal Mode)");
                TreeNode[4].Checked = true;
                TreeNode[5] = new TreeNode("Enable RS232");
                TreeNode[5].Checked = true;
            }
            else
            {
                // The 0xC000 layout has the same six roots. Erase Flash and Set Lock each have
                // only two children here, Code Sector first and User Config Sector second.
                if ((this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14") && this._SelectedStartadresses == 0xC000)
                {
                    TreeNode = new TreeNode[6];
                    TreeNode[0] = new TreeNode("Program Flash");
                    TreeNode[0].Checked = true;
                    // Without an extended sector, the code sector is Nodes[0] and the user config
                    // sector is Nodes[1] under both Erase Flash and Set Lock.
                    TreeNode[1] = new TreeNode("Erase Flash", new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector") });
                    TreeNode[1].Nodes[0].Checked = true;
                    TreeNode[1].Checked = true;
                    TreeNode[2] = new TreeNode("Set Lock", new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector") });
                    TreeNode[3] = new TreeNode("Verify Flash", new TreeNode[] { new TreeNode("Use CRC-method instead of read-back") });
                    TreeNode[3].Checked = true;
                    TreeNode[4] = new TreeNode("Run after Download (Normal Mode)");
                    TreeNode[4].Checked = true;
                    TreeNode[5] = new TreeNode("Enable RS232");
                    TreeNode[5].Checked = true;
                }
            }

            return TreeNode;
        }

        /// <summary>
        /// Returns the interlocks between tree options. Each rule has four semicolon-separated
        /// fields: a trigger action, the node path it watches, the resulting action and the target
        /// path. Paths use "-&gt;" between parent and child, and special child names begin with an
        /// underscore. The rule sets for the two layouts differ in size, 11 against 6.
        /// </summary>
        public override string[] GetOptionsRules()
        {
            // Placeholder returned when the selection matches neither layout: a one-element array.
            string[] OptionsRules = new string[] { "" };

            if ((this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14") && this._SelectedStartadresses == 0xB800)
            {
                OptionsRules = new string[11];
                // Rules 0 to 3 couple each parent with its children in both directions: checking a
                // parent checks its children when none is checked, and unchecking all children
                // unchecks the parent.
                OptionsRules[0] = "Check;Set Lock;Checks;Set Lock->_allifallunchecked";
                OptionsRules[1] = "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked";
                OptionsRules[2] = "Uncheck;Erase Flash->_all;Unchecks;Erase Flash";
                OptionsRules[3] = "Uncheck;Set Lock->_all;Unchecks;Set Lock";
                OptionsRules[4] = "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector";
                OptionsRules[5] = "Uncheck;Set Lock->Extended Code Sector;Unchecks;Set Lock->Code Sector";
                // Rules 4 to 7 chain the lock children. Checking User Config checks Code, and
                // checking Code checks Extended, so locking the user config sector pulls in both
                // code sectors. Unchecking runs the chain the other way, from Extended to Code to
                // User Config.
                OptionsRules[6] = "Check;Set Lock->Code Sector;Checks;Set Lock->Extended Code Sector";
                OptionsRules[7] = "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector";
                // Rules 8 to 10 tie the extended erase to the others: checking it checks every
                // erase child, and unchecking Code or User Config unchecks it. This fits
                // ProgramHexFile, where any extended selection makes the first erase command 2 and
                // the check mask 0x1C.
                OptionsRules[8] = "Check;Erase Flash->Extended Code Sector;Checks;Erase Flash->_all";
                OptionsRules[9] = "Uncheck;Erase Flash->Code Sector;Unchecks;Erase Flash->Extended Code Sector";
                OptionsRules[10] = "Uncheck;Erase Flash->User Config Sector;Unchecks;Erase Flash->Extended Code Sector";
            }
            else
            {
                // With no extended sector, only the parent/child rules and the single User Config
                // to Code lock chain remain.
                if ((this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14") && this._SelectedStartadresses == 0xC000)
                {
                    OptionsRules = new string[6];
                    OptionsRules[0] = "Check;Set Lock;Checks;Set Lock->_allifallunchecked";
                    OptionsRules[1] = "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked";
                    OptionsRules[2] = "Uncheck;Erase Flash->_all;Unchecks;Erase Flash";
                    OptionsRules[3] = "Uncheck;Set Lock->_all;Unchecks;Set Lock";
                    OptionsRules[4] = "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector";
                    OptionsRules[5] = "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector";
                }
            }

            return OptionsRules;
        }

        /// <summary>
        /// Programs a hex file in programming mode, in a fixed order. It checks the options against
        /// the file, adds an optional CRC and lock markers to the image, then resets into
        /// programming mode. It erases the selected sectors and checks the result, resets again and
        /// writes 32-byte lines. It verifies by sector CRC or by read-back, locks the user config
        /// sector, shuts down the flash, then sets the run mode and RS232. The first failed
        /// acknowledgement or check throws at once and leaves the sensor in whatever state the last
        /// step reached.
        /// </summary>
        public override void ProgramHexFile(string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            //Deep copy of options to prevent them from being overwritten by GUI
            TreeNode[] myoptions = new TreeNode[options.Length];
            // From here on, every check in this method reads myoptions and never the caller's
            // options array.
            for (int i = 0; i < myoptions.Length; i++)
                myoptions[i] = this.DeepTreeNodeCopy(options[i]);

            //Define addresses and sizes of sections
            bool FWupdate = true;
            // When Program Flash is unchecked, FWupdate is false. The file is never read, and all
            // writing, CRC, lock and verify steps are skipped. The sensor is still reset, erased
            // according to the Erase Flash children, checked, shut down and put into the selected
            // mode and RS232 state.
            if (myoptions[0].Text != "Program Flash" || myoptions[0].Checked != true)
                FWupdate = false;

            // Sector table for the interpreter. Its index order gives the sector numbers used by
            // SectorsWritten, the erase checks and the CRC verify. For 0xB800: 0 is code at 0xC000
            // (49152), 1 is user config at 0xF300 (62208), 2 is extended code at 0xB800 (47104),
            // and 3 is 0xB000 (45056).
            int[] Adresses = null;
            int[] Sizes = null;
            if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
            {
                // The first three sizes are highest offsets rather than byte counts. 4096 * 3 - 1
                // = 12287 puts the code sector at 0xC000 to 0xEFFF, 2048 - 1 puts the extended
                // sector at 0xB800 to 0xBFFF, and 255 puts the user config sector at 0xF300 to
                // 0xF3FF.
                Adresses = new int[] { 49152, 62208, 47104, 45056 };
                Sizes = new int[] { 4096 * 3 - 1, 255, 2048 - 1, 1024 };
            }
            else
            {
                if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    // In the 0xC000 layout the extended sector is dropped, so index 2 becomes the
                    // 0xB000 entry. Only indices 0 and 1 are checked against erase options below.
                    Adresses = new int[] { 49152, 62208, 45056 };
                    Sizes = new int[] { 4096 * 3 - 1, 255, 1024 };
                }
                else
                {
                    // Thrown before any device traffic, so an invalid selection leaves the sensor
                    // untouched.
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            //Read in datafile
            HexFileInterpreter Intpr = new HexFileInterpreter(Adresses, Sizes, 0x69);
            // Reading the file fills SectorsWritten, which the consistency checks below use per
            // sector.
            if (FWupdate == true) Intpr.ReadInFile(FilePath);

            // Consistency checks run before the device is contacted. The Erase Flash root must be
            // checked, and every sector the file writes to needs its erase child checked.
            // Otherwise the method throws, naming the sector.
            if (FWupdate == true)
            {
                //Check if option is a realistic option
                if (myoptions[1].Text != "Erase Flash" || myoptions[1].Checked != true)
                    throw new Exception("Erase Flash Option is disabled!");

                if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    // SectorsWritten indices follow the Adresses order (0 code, 1 user config, 2
                    // extended). The erase children are looked up by the same index because
                    // GetOptionsTree uses the same order for the Erase Flash children.
                    if (Intpr.SectorsWritten[0] == true)
                        if (myoptions[1].Nodes[0].Text != "Code Sector" || myoptions[1].Nodes[0].Checked != true)
                            throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!");
                    if (Intpr.SectorsWritten[1] == true)
                        if (myoptions[1].Nodes[1].Text != "User Config Sector" || myoptions[1].Nodes[1].Checked != true)
                            throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!");
                    if (Intpr.SectorsWritten[2] == true)
                        if (myoptions[1].Nodes[2].Text != "Extended Code Sector" || myoptions[1].Nodes[2].Checked != true)
                            throw new Exception("Extended Code sector shall be written, but erase Flash Option is disabled for this sector!");
                }
                else
                {
                    if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                    {
                        // The 0xC000 tree has no extended erase child, so only sectors 0 and 1 are
                        // checked.
                        if (Intpr.SectorsWritten[0] == true)
                            if (myoptions[1].Nodes[0].Text != "Code Sector" || myoptions[1].Nodes[0].Checked != true)
                                throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!");
                        if (Intpr.SectorsWritten[1] == true)
                            if (myoptions[1].Nodes[1].Text != "User Config Sector" || myoptions[1].Nodes[1].Checked != true)
                                throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!");
                    }
                    else
                    {
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                    }
                }
            }

            if (FWupdate == true)
            {
                // The CRC method is used only when Verify Flash and its first child are both
                // checked. AppendCRC16 then changes the image before it is cut into lines, so the
                // CRC bytes are written like ordinary data. Later the sensor checks each sector
                // with command 0xA7 up to _SectorMaxAdressInclCRC.
                if ((this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14")) || (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14")))
                {
                    if (myoptions[3].Text == "Verify Flash" && myoptions[3].Checked == true && myoptions[3].Nodes != null && myoptions[3].Nodes[0].Text == "Use CRC-method instead of read-back" && myoptions[3].Nodes[0].Checked == true)
                    {
                        // This must happen before GetLineBasedAddresses is called, or the lines
                        // written would not contain the CRC that the 0xA7 check covers.
                        Intpr.AppendCRC16();
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            // The code and extended sector locks are placed into the image itself.
            // AddDataOutOfRange puts 0x69 at the sector's last address, so the normal line writes
            // store it. The user config lock is instead sent as a separate command after
            // verification.
            if (FWupdate == true)
            {
                //set Lock-sectors:
                if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    if (myoptions[2].Text == "Set Lock" && myoptions[2].Checked == true)
                    {
                        //Mark Extended Code Sector as to be written
                        if (myoptions[2].Nodes[0].Text == "Extended Code Sector" && myoptions[2].Nodes[0].Checked == true)
                        {
                            // 0xBFFF is the last extended-sector address: 0xB800 + 2047. The child
                            // index follows the Set Lock order Extended, Code, User Config.
                            Intpr.AddDataOutOfRange(0xBFFF, 0x69, true);
                        }

                        //Mark Code Sector as to be written
                        if (myoptions[2].Nodes[1].Text == "Code Sector" && myoptions[2].Nodes[1].Checked == true)
                        {
                            // 0xEFFF is the last code-sector address: 0xC000 + 12287. It is used
                            // in both layouts.
                            Intpr.AddDataOutOfRange(0xEFFF, 0x69, true);
                        }
                    }
                }
                else
                {
                    if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                    {
                        // In the 0xC000 tree, Set Lock has only Code and User Config children, so
                        // the code-sector marker depends on Nodes[0].
                        if (myoptions[2].Text == "Set Lock" && myoptions[2].Checked == true && myoptions[2].Nodes[0].Text == "Code Sector" && myoptions[2].Nodes[0].Checked == true)
                        {
                            //Mark Code Sector as to be written
                            Intpr.AddDataOutOfRange(0xEFFF, 0x69, true);
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                    }
                }
            }

            //Connect and set to programming mode
            ConnectToSIBBoard();
            // ConnectToSIBBoard runs first. ProgrammingMode then resets the sensor and enters
            // programming mode before the erase commands go out.
            if (worker != null) worker.ReportProgress(0, "Setting device to programming-mode");
            ProgrammingMode();

            //Erase selected sectors
            if (worker != null) worker.ReportProgress(5, "Erasing sectors");
            // Choice of erase command for 0xB800. Any selection that includes the extended sector
            // sends 2; otherwise a code selection sends 3; otherwise the value stays 0. User
            // config is erased by a second command, 4. Example: Code and User Config checked with
            // Extended unchecked gives EraseCmd 3 and EraseCmd2 4; Extended alone gives 2 and no
            // second command.
            bool[] erasesel = null;
            byte EraseCmd = 0;
            byte EraseCmd2 = 0;
            if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
            {
                erasesel = new bool[3];
                // Each child counts only while the Erase Flash root is also checked, so an
                // unchecked root leaves all three flags false.
                if (myoptions[1].Checked == true && myoptions[1].Nodes[0].Checked == true) erasesel[0] = true; //Code
                if (myoptions[1].Checked == true && myoptions[1].Nodes[1].Checked == true) erasesel[1] = true; // User Config
                if (myoptions[1].Checked == true && myoptions[1].Nodes[2].Checked == true) erasesel[2] = true; //Extended Code
                if ((erasesel[0] == true && erasesel[1] == true && erasesel[2] == true) || erasesel[2] == true)
                    EraseCmd = 2;
                else if (erasesel[0] == true)
                    EraseCmd = 3;
                // EraseCmd2 stays 0 when User Config is not selected, and 0 is what skips the
                // second command below.
                if (erasesel[1] == true)
                    EraseCmd2 = 4;
            }
            else
            {
                // For 0xC000: Code plus User Config sends 2, Code alone sends 3, and any User
                // Config selection also sends 4. Code plus User Config therefore results in both
                // command 2 and command 4.
                if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    erasesel = new bool[2];
                    if (myoptions[1].Checked == true && myoptions[1].Nodes[0].Checked == true) erasesel[0] = true; //Code
                    if (myoptions[1].Checked == true && myoptions[1].Nodes[1].Checked == true) erasesel[1] = true; // User Config
                    if (erasesel[0] == true && erasesel[1] == true)
                    {
                        EraseCmd = 2;
                    }
                    else if (erasesel[0] == true)
                    {
                        EraseCmd = 3;
                    }
                    // User Config is erased through the second command whether or not the first
                    // command already carried 2.
                    if (erasesel[1] == true)
                    {
                        EraseCmd2 = 4;
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            // Command frame: opcode 0xA4 and its argument, then the CRC of those bytes split
            // big-endian, then 0x6C inserted at index 0. When no erase child is selected, the
            // frame still goes out with argument 0.
            List<byte> buffer = new List<byte>();
            buffer.Add(0xA4);
            buffer.Add(EraseCmd);
            // The CRC is split high byte first with CRC / 256 and CRC % 256. For example, 0x1D0F
            // is sent as 0x1D, 0x0F. The same split is used for every CRC in this class.
            ushort CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
            buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
            //Transmit command
            buffer.Insert(0, 0x6C);
            // The reply's Acknowledged flag is the only success signal for a write. Each such
            // write waits up to 2000 ms for it.
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Erase-Sectors command!");

            // A fixed 150 ms pause follows each erase command before the next transfer.
            System.Threading.Thread.Sleep(150);

            // The second erase command, for the user config sector, goes out only when selected.
            // It uses the same frame, acknowledgement check and 150 ms pause.
            if (EraseCmd2 != 0)
            {

                buffer.Clear();
                buffer.Add(0xA4);
                buffer.Add(EraseCmd2);
                CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                //Transmit command
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Erase-Sectors command!");

                System.Threading.Thread.Sleep(150);
            }

            // After the erase commands, the same option flags are evaluated again to build the bit
            // mask for the check-erased command.
            if (worker != null) worker.ReportProgress(10, "Checking erase status");
            //Check Erase status
            if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
            {
                // Check mask for 0xB800: any extended selection gives 0x1C. Otherwise Code sets
                // 0x08 and User Config ORs in 0x10. The OR builds on EraseCmd's value from the
                // erase step, which is 0 whenever Code was not selected. So Code plus User Config
                // gives 0x18, and User Config alone gives 0x10.
                erasesel = new bool[3];
                if (myoptions[1].Checked == true && myoptions[1].Nodes[0].Checked == true) erasesel[0] = true; //Code
                if (myoptions[1].Checked == true && myoptions[1].Nodes[1].Checked == true) erasesel[1] = true; // User Config
                if (myoptions[1].Checked == true && myoptions[1].Nodes[2].Checked == true) erasesel[2] = true; //Extended Code
                if ((erasesel[0] == true && erasesel[1] == true && erasesel[2] == true) || erasesel[2] == true)
                    EraseCmd = 0x1C;
                else
                {
                    if (erasesel[0] == true)
                        EraseCmd = 0x08;
                    if (erasesel[1] == true)
                        EraseCmd |= 0x10;
                }
            }
            else
            {
                // Same mask for 0xC000: 0x08 for Code, OR 0x10 for User Config. When Code is
                // unselected, EraseCmd still holds 0 from the erase step, so User Config alone
                // yields 0x10.
                if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    erasesel = new bool[2];
                    if (myoptions[1].Checked == true && myoptions[1].Nodes[0].Checked == true) erasesel[0] = true; //Code
                    if (myoptions[1].Checked == true && myoptions[1].Nodes[1].Checked == true) erasesel[1] = true; // User Config
                    // With no erase child selected, EraseCmd keeps 0 and an empty mask is sent.
                    if (erasesel[0] == true)
                        EraseCmd = 0x08;
                    if (erasesel[1] == true)
                        EraseCmd |= 0x10;
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            // Check-erased frame: 0xA5, the mask, then the CRC.
            buffer.Clear();
            buffer.Add(0xA5);
            buffer.Add(EraseCmd);
            CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
            buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
            //Transmit command
            buffer.Insert(0, 0x6C);
            // The check command is acknowledged before its result can be read.
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Check-Erased command!");

            // 200 ms pass before the status is read back.
            System.Threading.Thread.Sleep(200);

            // Status replies are requested with 0x6D and a length of 3. The first content byte is
            // removed before any CRC work.
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 3 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not read status of Check-Erased from sensor!");
            recv.RemoveContentByteAt(0);
            // The last two remaining bytes are the big-endian CRC. It is compared with crc16_ccitt
            // over all bytes before them, and a mismatch throws before the data is used.
            ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
            if (inCRC != calcCRC)
                throw new Exception("CRC-mismatch after reading Check-Erased status!");
            byte[] ReadData = new byte[recv.Content.Length - 2];
            for (int i = 0; i < ReadData.Length; i++)
                if (inCRC != calcCRC) ReadData[i] = 0xFF;
                else ReadData[i] = recv.Content[i];
            // A status byte other than 0 is treated as failed erasure, and nothing is written.
            if (ReadData[0] != 0x00)
                throw new Exception("Erase sectors failed!");




            //Program lines
            ProgrammingMode();
            // The sensor is reset into programming mode again just above, after the erase check.
            // GetLineBasedAddresses gives the start address of each line, and GetLineBasedData
            // gives one row per address, of which the first 32 values are sent.
            int[] WriteLines = null;
            int[,] WriteData = null;
            if (FWupdate == true)
            {
                // With CRC or lock markers added earlier, these lines already include those bytes.
                WriteLines = Intpr.GetLineBasedAddresses();
                WriteData = Intpr.GetLineBasedData(WriteLines);

                for (int i = 0; i < WriteLines.Length; i++)
                {
                    if (worker != null) worker.ReportProgress((int)(10.0 + ((1.0 * i) / (1.0 * WriteLines.Length) * 0.4) * 100), "Writing line " + i + " of " + WriteLines.Length);

                    //Send command
                    buffer.Clear();
                    // Write-line frame: 0xA1, the line address high and low byte, 32 data bytes,
                    // and a CRC over those 35 bytes. With 0x6C in front it is 38 bytes. Example:
                    // address 0xC020 is sent as 0xC0, 0x20.
                    buffer.Add(0xA1);
                    buffer.Add((byte)((WriteLines[i] / 256) & 0xFF));
                    buffer.Add((byte)((WriteLines[i] % 256) & 0xFF));
                    for (int j = 0; j < 32; j++)
                        buffer.Add((byte)WriteData[i, j]);
                    // Each data value is cast to a byte, so only the low 8 bits of a WriteData
                    // entry go out.
                    CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                    buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                    //Transmit command
                    buffer.Insert(0, 0x6C);
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Flash-write-line-command!");

                    // Each line write is followed by a fixed 6 ms pause.
                    System.Threading.Thread.Sleep(6);
                    int restatinterval = 8;
                    if (i > 0 && i % restatinterval == 0)
                    {
                        //Check operation status
                        buffer.Clear();
                        // Read-status frame: 0xA6 with no argument, then the CRC. The reply is
                        // read with length 3 and checked like the erase status.
                        buffer.Add(0xA6);
                        CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                        buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                        //Transmit read-command, that moves the read pointer
                        buffer.Insert(0, 0x6C);
                        recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                        if (recv.Acknowledged == false)
                            throw new Exception("Could not send Read-Status-command!");
                        //Read out data
                        recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 3 }, 2000);
                        if (recv.Acknowledged == false)
                            throw new Exception("Could not read status!");
                        // Same reply handling as the erase check: drop the first byte, check the
                        // trailing CRC, and require the first data byte to be 0.
                        recv.RemoveContentByteAt(0);
                        inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                        calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                        if (inCRC != calcCRC)
                            throw new Exception("CRC-mismatch after reading status!");
                        ReadData = new byte[recv.Content.Length - 2];
                        for (int j = 0; j < ReadData.Length; j++)
                            if (inCRC != calcCRC) ReadData[j] = 0xFF;
                            else ReadData[j] = recv.Content[j];
                        // The error text shows the status byte and the address of the line just
                        // written, both in hex.
                        if (ReadData[0] != 0x00)
                            throw new Exception("Read status returned 0x" + ReadData[0].ToString("X2") + " at address 0x" + WriteLines[i].ToString("X4") + "!");
                    }
                }
            }

            //Check verify flash
            if (FWupdate == true)
            {
                // Verification runs only when Verify Flash is checked. Its first child selects the
                // method: the sensor's CRC over each written sector, or a line-by-line read-back
                // compared with WriteData.
                if (myoptions[3].Text == "Verify Flash" && myoptions[3].Checked == true)
                {
                    // Both Nodes and Nodes[0] must be present and checked for the CRC path. Any
                    // other state falls through to the read-back path.
                    if (myoptions[3].Text == "Verify Flash" && myoptions[3].Checked == true && myoptions[3].Nodes != null && myoptions[3].Nodes[0].Text == "Use CRC-method instead of read-back" && myoptions[3].Nodes[0].Checked == true)
                    {
                        int FaultCounter = 0;
                        bool Success = true;
                        string errormsg = "";

                        // One CRC check per sector that received data. A failure is retried with
                        // i-- so the same sector is checked again. FaultCounter resets after a
                        // pass, so only ten consecutive failures on one sector throw; failures
                        // spread across sectors do not accumulate.
                        for (int i = 0; i < Intpr.SectorsWritten.Length; i++)
                        {
                            Success = true;

                            // Progress uses a fixed denominator of 3. With i = 0, 1, 2 it reports
                            // 63, 76 and 90 percent: 50 + (i + 1) / 3 * 40, truncated.
                            if (worker != null) worker.ReportProgress((int)(50.0 + ((1.0 * (i + 1)) / (1.0 * 3.0) * 0.4) * 100), "Verification of content via CRC-check");

                            if (Intpr.SectorsWritten[i] == true)
                            {
                                //Send command
                                buffer.Clear();
                                buffer.Add(0xA7);
                                // CRC-check frame: 0xA7, the sector start (2 bytes), then the byte
                                // count from the start through _SectorMaxAdressInclCRC inclusive
                                // (2 bytes), then the CRC.
                                buffer.Add((byte)((Adresses[i] / 256) & 0xFF));
                                buffer.Add((byte)((Adresses[i] % 256) & 0xFF));
                                // Example count: start 0xC000 and highest address 0xC1FF give
                                // 0x200, sent as 0x02, 0x00. The & 0xFF keeps only the low byte of
                                // the 16-bit count.
                                buffer.Add((byte)(((Intpr._SectorMaxAdressInclCRC[i] - Adresses[i] + 1) / 256) & 0xFF));
                                buffer.Add((byte)((Intpr._SectorMaxAdressInclCRC[i] - Adresses[i] + 1) & 0xFF));
                                CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                                buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                                //Transmit read-command, that moves the read pointer
                                buffer.Insert(0, 0x6C);
                                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                                if (recv.Acknowledged == false)
                                    throw new Exception("Could not send check-crc command!");
                                // The sensor gets 150 ms to compute the CRC before a 5-byte reply
                                // is requested.
                                System.Threading.Thread.Sleep(150);
                                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 5 }, 2000);
                                if (recv.Acknowledged == false)
                                    throw new Exception("Could not read status of check-crc!");
                                // A CRC error in this reply throws at once instead of counting as
                                // a retry. Only a nonzero status byte counts a fault.
                                recv.RemoveContentByteAt(0);
                                inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                                calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                                if (inCRC != calcCRC)
                                    throw new Exception("CRC-mismatch after reading crc-status!");
                                ReadData = new byte[recv.Content.Length - 2];
                                for (int j = 0; j < ReadData.Length; j++)
                                    if (inCRC != calcCRC) ReadData[j] = 0xFF;
                                    else ReadData[j] = recv.Content[j];
                                // A status byte other than 0 marks the sector as failed. The error
                                // text is kept for when the retry limit is reached.
                                if (ReadData[0] != 0x00)
                                {
                                    errormsg = "Failed checking CRC of flash!";
                                    Success = false;
                                }

                                // Success is reset and i is stepped back, so the loop's i++ lands
                                // on the same sector again.
                                if (Success == false)
                                {
                                    Success = true;
                                    FaultCounter++;
                                    // The tenth consecutive failure throws with the last recorded
                                    // error text.
                                    i--;
                                    if (FaultCounter == 10)
                                    {
                                        throw new Exception(errormsg);
                                    }
                                }
                                else
                                    FaultCounter = 0;
                            }
                        }
                    }
                    else
                    {
                        // Read-back verify: each written line is read with 0xA2 and its returned
                        // bytes are compared with WriteData. A reply CRC mismatch or any differing
                        // byte marks the line as failed and retries it.
                        int FaultCounter = 0;
                        bool Success = true;
                        string errormsg = "";

                        for (int i = 0; i < WriteLines.Length; i++)
                        {
                            Success = true;

                            // Progress for reading runs from 50 to 90 percent with the same
                            // formula as writing.
                            if (worker != null) worker.ReportProgress((int)(50.0 + ((1.0 * i) / (1.0 * WriteLines.Length) * 0.4) * 100), "Reading line " + i + " of " + WriteLines.Length);

                            //Send command
                            buffer.Clear();
                            // Read-line frame: 0xA2 and the line address with a CRC. The line
                            // itself is fetched by a separate I2CRead.
                            buffer.Add(0xA2);
                            buffer.Add((byte)((WriteLines[i] / 256) & 0xFF));
                            buffer.Add((byte)((WriteLines[i] % 256) & 0xFF));
                            CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                            buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                            //Transmit read-command, that moves the read pointer
                            buffer.Insert(0, 0x6C);
                            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                            if (recv.Acknowledged == false)
                                throw new Exception("Could not send read flash-line command!");
                            // The pause grows with consecutive failures: 2 ms on the first try,
                            // then 4, 6 and so on, reaching 20 ms on the tenth try.
                            System.Threading.Thread.Sleep(2 + 2 * FaultCounter);
                            //Read out data
                            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 34 }, 2000);
                            if (recv.Acknowledged == false)
                                throw new Exception("Could not read flash line from sensor!");
                            // The 34-byte request leaves 32 data bytes and a 2-byte CRC once the
                            // first byte is dropped. The comparison below covers only the data
                            // part.
                            recv.RemoveContentByteAt(0);
                            inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                            calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                            if (inCRC != calcCRC)
                            {
                                Success = false;
                                errormsg = "CRC-mismatch after reading flash line from sensor!";
                            }
                            // Every byte is compared even after a mismatch is found. The recorded
                            // message is whichever failure came last.
                            for (int j = 0; j < recv.Content.Length - 2; j++)
                            {
                                if (recv.Content[j] != WriteData[i, j])
                                {
                                    Success = false;
                                    errormsg = "Verify data failed due to mismatch!";
                                }
                            }
                            // Same retry rule as the CRC path: step back one line, count the
                            // fault, and throw on the tenth consecutive failure.
                            if (Success == false)
                            {
                                Success = true;
                                FaultCounter++;
                                //Decrement counter to retry
                                i--;
                                if (FaultCounter == 10)
                                {
                                    throw new Exception(errormsg);
                                }
                            }
                            else
                                FaultCounter = 0;
                        }
                    }
                }
                else if (myoptions[3].Text != "Verify Flash")
                    throw new Exception("GUI error: Option 'Verify Flash' not found!");
            }

            //Set lock for User Config. if selected
            if (FWupdate == true)
            {
                // The user config sector is locked last, with a separate 0xA3 command after
                // programming and verification. Its child is Nodes[2] in the 0xB800 tree and
                // Nodes[1] in the 0xC000 tree.
                if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    if (myoptions[2].Text == "Set Lock" && myoptions[2].Checked == true && myoptions[2].Nodes[2].Text == "User Config Sector" && myoptions[2].Nodes[2].Checked == true)
                    {
                        if (worker != null) worker.ReportProgress(95, "Locking User Config. Sector");

                        buffer.Clear();
                        buffer.Add(0xA3);
                        CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                        buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                        //Transmit command
                        buffer.Insert(0, 0x6C);
                        // After the lock command is acknowledged, a fixed 90 ms pause follows.
                        recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                        if (recv.Acknowledged == false)
                            throw new Exception("Could not send Lock-UCS command!");
                        System.Threading.Thread.Sleep(90);
                    }
                }
                else
                {
                    if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                    {
                        // In the 0xC000 layout the User Config lock child is Nodes[1], matching
                        // the two-child Set Lock node.
                        if (myoptions[2].Text == "Set Lock" && myoptions[2].Checked == true && myoptions[2].Nodes[1].Text == "User Config Sector" && myoptions[2].Nodes[1].Checked == true)
                        {
                            if (worker != null) worker.ReportProgress(95, "Locking User Config. Sector");

                            buffer.Clear();
                            buffer.Add(0xA3);
                            CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                            buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                            //Transmit command
                            buffer.Insert(0, 0x6C);
                            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                            if (recv.Acknowledged == false)
                                throw new Exception("Could not send Lock-UCS command!");
                            System.Threading.Thread.Sleep(90);
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                    }
                }
            }

            //Shutdown flash
            if (worker != null) worker.ReportProgress(95, "Shutting down flash");
            // Shutdown frame 0xAD with CRC. It is sent on every path that reaches this point,
            // including runs with Program Flash unchecked.
            buffer.Clear();
            buffer.Add(0xAD);
            CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
            buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
            //Transmit command
            buffer.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Shutdown-Flash command!");

            //Enter normal mode if selected
            if (myoptions[4].Text == "Run after Download (Normal Mode)" && myoptions[4].Checked == true)
            {
                // NormalMode resets the sensor again before switching mode. When this option is
                // unchecked, the sensor stays as it was after the shutdown command.
                if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
                NormalMode();
            }

            //Enable or disable RS232
            if (myoptions[5].Text == "Enable RS232" && myoptions[5].Checked == true)
            {
                if (worker != null) worker.ReportProgress(98, "Enabling RS232");
                // RS232 is switched on the board with its own message type, not an I2C frame. A
                // checked node sends EnableSerial, and an unchecked or renamed node sends
                // DisableSerial, each with two zero bytes.
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.EnableSerial, new byte[] { 0, 0 }, 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Enable RS232 command!");
            }
            else
            {
                if (worker != null) worker.ReportProgress(98, "Disabling RS232");
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.DisableSerial, new byte[] { 0, 0 }, 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Disable RS232 command!");
            }
        }

        /// <summary>
        /// Writes the config block at 0xB000 in test mode, using commands without a CRC. Options
        /// are found by position and matched by Text: 0 Erase, 1 Write, 2 Lock, 3 CRCWhole. A
        /// missing Write or Lock text throws. There are two lock paths: with Write checked, the
        /// lock value is put into the image at 0xB3FF; with Write unchecked, the last line of the
        /// block is rewritten in place.
        /// </summary>
        public override void ProgramHexFile_BRIRARAConfig(string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            //Deep copy of options to prevent them from being overwritten by GUI
            TreeNode[] myoptions = new TreeNode[options.Length];
            for (int i = 0; i < myoptions.Length; i++)
                myoptions[i] = this.DeepTreeNodeCopy(options[i]);

            //Define addresses and sizes of sections
            //Write only possible on one sector
            bool FWUpdate = true;
            // Only the Write node decides whether a file is read and written. If the node at index
            // 1 has another text, the method throws before touching the device.
            if (myoptions[1].Text == "Write")
            {
                if (myoptions[1].Checked != true)
                    FWUpdate = false;
            }
            else
                throw new Exception("No option for write found!");

            // The image covers one sector, starting at 0xB000 with size 0x400.
            int[] Adresses = null;
            int[] Sizes = null;
            Adresses = new int[] { 0xB000 };
            Sizes = new int[] { 0x400 };

            //Read in datafile
            HexFileInterpreter Intpr = new HexFileInterpreter(Adresses, Sizes, 0x69);
            if (FWUpdate == true) Intpr.ReadInFile(FilePath);

            // The whole-block CRC is accepted only for C13 and C14; any other version throws
            // before the device is contacted. It is applied whenever CRCWhole is checked, even
            // when no file was read.
            if (myoptions[3].Text == "CRCWhole" && myoptions[3].Checked == true)
            {
                if ((this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {

                    // The bytes at 0xB3FD and 0xB3FE are removed first. AppendCRC16 is then called
                    // with 0xB000, 0xB3FC and 0xB3FD.
                    Intpr.RemoveData(0xB3FD, true);
                    Intpr.RemoveData(0xB3FE, true);
                    Intpr.AppendCRC16(0xB000, 0xB3FC, 0xB3FD);
                }
                else
                    throw new Exception("Not supported for this silicon version!");
            }

            // SetLockIfcc and FWUpdate together select the lock path. Lock with Write uses the
            // image marker below; Lock without Write uses the in-place line rewrite at the end.
            bool SetLockIfcc = true;
            if (myoptions[2].Text == "Lock")
            {
                if (myoptions[2].Checked != true)
                    SetLockIfcc = false;
            }
            else
                throw new Exception("No option for lock found!");

            //Cut to valid memory - 1 Byte
            if (SetLockIfcc == true && FWUpdate == true)
            {
                // 0xB3FF is the last address of the block: 0xB000 + 0x400 - 1. Any value the file
                // had there is removed and replaced with 0x69, so the ordinary line writes store
                // the lock byte.
                Intpr.RemoveData(0xB3FF, true);
                Intpr.AddDataOutOfRange(0xB3FF, 0x69, true);
            }


            //Connect and set to programming mode
            ConnectToSIBBoard();
            if (worker != null) worker.ReportProgress(0, "Setting device to test-mode");
            // TestMode resets the sensor and enters test mode. All later commands in this method
            // use the test-mode frames.
            TestMode();

            //Erase selected sectors
            List<byte> buffer = new List<byte>();
            // Block erase. 0x36 loads page parameters with 0x80 and a checksum byte. The one-byte
            // status reply must come back as two content bytes with the second equal to 0.
            if (myoptions[0].Text == "Erase" && myoptions[0].Checked == true)
            {
                //Attempt to erase a block
                byte FlashPageSize_MSB = 0x80;
                byte FlashPageSize_LSB = 0x05;
                // The checksum is the byte sum 0x80 + 0x05 = 0x85. FlashPageSize_LSB is used only
                // in this sum and is never sent on its own.
                byte CheckSum = (byte)(FlashPageSize_MSB + FlashPageSize_LSB);

                buffer = new List<byte>();
                buffer.Add(0x36);
                buffer.Add(FlashPageSize_MSB);
                buffer.Add(CheckSum);
                //Transmit command
                buffer.Insert(0, 0x6C);
                SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send load-flash-params command!");
                //Receive status
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
                // Test-mode status checks look at Content[1] without dropping the first byte,
                // unlike the programming-mode replies.
                if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                    throw new Exception("Could not read status of load-flash-params command!");


                // Erase frame: 0x24, 0x00, then the page byte 0x80. It is followed by a 300 ms
                // pause.
                buffer = new List<byte>();
                buffer.Add(0x24);
                buffer.Add(0x00);
                buffer.Add(FlashPageSize_MSB);
                //Transmit command
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Erase-Sectors command!");
                // The 300 ms wait lets the erase finish before the check command is sent.
                System.Threading.Thread.Sleep(300);

                if (worker != null) worker.ReportProgress(10, "Checking erase status");
                //Check erase status
                buffer = new List<byte>();
                // Check-erased frame: 0x2A with 0x1F. After another 300 ms the one-byte status
                // must be 0.
                buffer.Add(0x2A);
                buffer.Add(0x1F);
                //Transmit command
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Check-Erased command!");
                System.Threading.Thread.Sleep(300);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
                // A nonzero status, a missing acknowledgement or an unexpected reply length all
                // count as a failed erase.
                if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                    throw new Exception("Erase sectors failed!");
            }


            //Program lines
            int[] WriteLines = null;
            int[,] WriteData = null;
            if (FWUpdate == true)
            {
                // The page parameters are loaded again before writing, so they are in place even
                // when Erase is unchecked and the block above did not run.
                WriteLines = Intpr.GetLineBasedAddresses();
                WriteData = Intpr.GetLineBasedData(WriteLines);

                //Load BRIRARA config
                byte FlashPageSize_MSB = 0x80;
                byte FlashPageSize_LSB = 0x05;
                byte CheckSum = (byte)(FlashPageSize_MSB + FlashPageSize_LSB);

                buffer = new List<byte>();
                buffer.Add(0x36);
                buffer.Add(FlashPageSize_MSB);
                buffer.Add(CheckSum);
                //Transmit command
                buffer.Insert(0, 0x6C);
                SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send load-flash-params command!");
                //Receive status
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
                if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                    throw new Exception("Could not read status of load-flash-params command!");


                // Progress for writing uses the same 10 to 50 percent span as ProgramHexFile.
                for (int i = 0; i < WriteLines.Length; i++)
                {
                    if (worker != null) worker.ReportProgress((int)(10.0 + ((1.0 * i) / (1.0 * WriteLines.Length) * 0.4) * 100), "Writing line " + i + " of " + WriteLines.Length);

                    //Send command
                    buffer.Clear();
                    // Test-mode write frame: 0x1E, 0xFF, the page byte 0x80, the address high and
                    // low byte, then 32 data bytes, with 0x6C still prefixed.
                    buffer.Add(0x1E);
                    buffer.Add((byte)(0xFF));
                    buffer.Add(FlashPageSize_MSB);
                    buffer.Add((byte)((WriteLines[i] / 256) & 0xFF));
                    buffer.Add((byte)((WriteLines[i] % 256) & 0xFF));
                    for (int j = 0; j < 32; j++)
                        buffer.Add((byte)WriteData[i, j]);
                    //No checksum to calc with this command
                    //Transmit command
                    buffer.Insert(0, 0x6C);
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Flash-write-line-command!");
                    // After each line write, 50 ms pass before its status is read.
                    System.Threading.Thread.Sleep(50);
                    // The two-byte status must arrive as three content bytes, with the byte after
                    // the first equal to 0.
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x02 }, 2000);
                    if (recv.Acknowledged == false || recv.Content.Length != 3 || recv.Content[1] != 0x00 || recv.Content[1] != 0)
                        throw new Exception("Write line in TM failed!");
                }
            }

            //Check verify flash
            if (FWUpdate == true)
            {
                //Check read back
                int FaultCounter = 0;
                bool Success = true;
                string errormsg = "";
                // Read-back verify always follows a write in this method; no option skips it. The
                // retry rule matches ProgramHexFile: i-- with a pause of 2 + 2 * FaultCounter ms,
                // and ten consecutive failures throw.
                for (int i = 0; i < WriteLines.Length; i++)
                {
                    Success = true;

                    if (worker != null) worker.ReportProgress((int)(50.0 + ((1.0 * i) / (1.0 * WriteLines.Length) * 0.4) * 100), "Reading line " + i + " of " + WriteLines.Length);

                    buffer.Clear();
                    // Read-line frame in test mode: 0x21, 0x00 and the line address, with no CRC.
                    buffer.Add(0x21);
                    buffer.Add((byte)(0));
                    buffer.Add((byte)((WriteLines[i] / 256) & 0xFF));
                    buffer.Add((byte)((WriteLines[i] % 256) & 0xFF));
                    //No checksum to calc with this command
                    //Transmit command
                    buffer.Insert(0, 0x6C);
                    SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send read flash-line command!");
                    // The wait grows with each consecutive failure of the same line.
                    System.Threading.Thread.Sleep(2 + 2 * FaultCounter);
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x21 }, 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not read flash line from sensor!");
                    recv.RemoveContentByteAt(0);
                    // With 0x21 (33) bytes requested and the first content byte dropped, all but
                    // the last remaining byte are compared, which is 32 data bytes. The trailing
                    // byte is not compared.
                    for (int j = 0; j < recv.Content.Length - 1; j++)
                    {
                        if (recv.Content[j] != WriteData[i, j])
                        {
                            Success = false;
                            errormsg = "Verify data failed due to mismatch!";
                        }
                    }
                    // A failed line steps i back and is read again.
                    if (Success == false)
                    {
                        Success = true;
                        FaultCounter++;
                        //Decrement counter to retry
                        i--;
                        if (FaultCounter == 10)
                        {
                            throw new Exception(errormsg);
                        }
                    }
                    else
                        FaultCounter = 0;
                }
            }

            //Do lock
            if (SetLockIfcc == true && FWUpdate == false)
            {
                // Lock without writing. The last 32-byte line is read, its final byte is set to
                // 0x69, the line is erased and written back, and the result is read back to
                // confirm. The other 31 bytes of that line keep their values.
                byte FlashPageSize_MSB = 0x80;
                byte FlashPageSize_LSB = 0x05;
                byte CheckSum = (byte)(FlashPageSize_MSB + FlashPageSize_LSB);

                buffer = new List<byte>();
                buffer.Add(0x36);
                buffer.Add(FlashPageSize_MSB);
                buffer.Add(CheckSum);
                //Transmit command
                buffer.Insert(0, 0x6C);
                SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send load-flash-params command!");

                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
                if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                    throw new Exception("Could not read status of load-flash-params command!");

                //Read out old value
                buffer.Clear();
                buffer.Add(0x21);
                buffer.Add((byte)(0));

                // Start of the last line: 0xB000 + 0x400 - 32 = 0xB3E0. Its byte at offset 0x1F is
                // address 0xB3FF, the same address used for the lock marker when writing.
                int StartAddress = Adresses[0] + Sizes[0] - 32;
                buffer.Add((byte)((StartAddress / 256) & 0xFF));
                buffer.Add((byte)((StartAddress % 256) & 0xFF));
                //No checksum to calc with this command
                //Transmit command
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send read flash-line command!");
                System.Threading.Thread.Sleep(5);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x21 }, 2000);
                // Index 0x21 is the last of the 34 content bytes and is checked before the first
                // byte is removed. Afterwards indices 0 to 31 hold the line, and 0x1F is its final
                // byte.
                if (recv.Acknowledged == false || recv.Content[0x21] != 0x00)
                    throw new Exception("Could not read flash line from sensor!");
                recv.RemoveContentByteAt(0);
                //Replace last byte with 0x69
                recv.Content[0x1F] = 0x69;
                //Copy into local data storage
                byte[] Backupdata = new byte[recv.Content.Length];
                // Backupdata also holds the trailing status byte, but only its first 32 bytes are
                // written back.
                for (int i = 0; i < Backupdata.Length; i++) Backupdata[i] = recv.Content[i];

                //Erase line
                buffer.Clear();
                // Line-erase frame: 0x27, 0x00, 0x1F and the page byte 0x80. After 50 ms the
                // one-byte status must be 0.
                buffer.Add(0x27);
                buffer.Add(0x00);
                buffer.Add(0x1F);
                buffer.Add(FlashPageSize_MSB);
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send erase-line-command!");
                System.Threading.Thread.Sleep(50);
                // The line is confirmed erased before the saved data is written back.
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
                if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                    throw new Exception("Erase line in TM failed!");

                //Write back in protected mode
                buffer.Clear();
                // The write-back uses the same 0x1E frame as a normal write, with the saved bytes
                // in place of file data.
                buffer.Add(0x1E);
                buffer.Add((byte)(0xFF));
                buffer.Add(FlashPageSize_MSB);
                buffer.Add((byte)((StartAddress / 256) & 0xFF));
                buffer.Add((byte)((StartAddress % 256) & 0xFF));
                for (int j = 0; j < 32; j++)
                    buffer.Add(Backupdata[j]);
                //No checksum to calc with this command
                //Transmit command
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Flash-write-line-command!");
                System.Threading.Thread.Sleep(50);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x02 }, 2000);
                // Status is accepted only as three content bytes with the second equal to 0.
                if (recv.Acknowledged == false || recv.Content.Length != 3 || recv.Content[1] != 0x00)
                    throw new Exception("Write line in TM failed!");

                //Read back
                buffer.Clear();
                buffer.Add(0x21);
                buffer.Add((byte)(0));
                buffer.Add((byte)((StartAddress / 256) & 0xFF));
                buffer.Add((byte)((StartAddress % 256) & 0xFF));
                //No checksum to calc with this command
                //Transmit command
                buffer.Insert(0, 0x6C);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send read flash-line command!");
                System.Threading.Thread.Sleep(5);
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x21 }, 2000);
                if (recv.Acknowledged == false || recv.Content[0x21] != 0x00)
                    throw new Exception("Could not read flash line from sensor!");
                // All 32 written bytes must match. The first mismatch stops the comparison.
                bool ReadbackSuccess = true;
                recv.RemoveContentByteAt(0);  //Remove status byte
                for (int j = 0; j < 32; j++)
                {
                    if (recv.Content[j] != Backupdata[j])
                    {
                        ReadbackSuccess = false;
                        break;
                    }
                }

                // On mismatch the whole block is erased with the same 0x24 and 0x2A sequence used
                // at the start, and the method then throws. A failed lock therefore leaves the
                // block erased rather than partly rewritten.
                if (ReadbackSuccess == false)
                {
                    //Erase block
                    buffer = new List<byte>();
                    buffer.Add(0x24);
                    buffer.Add(0x00);
                    buffer.Add(FlashPageSize_MSB);
                    //Transmit command
                    buffer.Insert(0, 0x6C);
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Erase-Sectors command!");
                    System.Threading.Thread.Sleep(300);
                    if (worker != null) worker.ReportProgress(10, "Checking erase status");
                    //Check erase status
                    buffer = new List<byte>();
                    buffer.Add(0x2A);
                    buffer.Add(0x1F);
                    //Transmit command
                    buffer.Insert(0, 0x6C);
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Check-Erased command!");
                    System.Threading.Thread.Sleep(300);
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
                    if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                        throw new Exception("Erase sectors failed!");

                    // This is also thrown after a successful erase, so a failed read-back always
                    // ends in an exception.
                    throw new Exception("Error verifying. IFC-Config sector was erased to be sure.");
                }
            }
        }
        #endregion

        #region Auxiliary
        /// <summary>
        /// Recursive copy of a tree node that carries only Name, Text, Checked and the children, in
        /// order. Tag, images and other TreeNode properties are not copied, so the programming
        /// methods can rely only on these three fields of their copies.
        /// </summary>
        TreeNode DeepTreeNodeCopy(TreeNode input)
        {
            TreeNode output = new TreeNode();
            output.Name = (string)(input.Name.Clone());
            output.Text = (string)(input.Text.Clone());
            output.Checked = input.Checked;

            // Children are copied depth first, so the copy keeps the same child indices that the
            // programming methods read.
            if (input.Nodes != null)
            {
                for (int i = 0; i < input.Nodes.Count; i++)
                {
                    output.Nodes.Add(DeepTreeNodeCopy(input.Nodes[i]));
                }
            }

            return output;
        }

        /// <summary>
        /// Name the rest of the program uses for this board type.
        /// </summary>
        public override string GetDeviceName()
        {
            return "SP40";
        }
        #endregion Public methods

        #region Commands
        //Read ID of sensor
        public override byte[] ReadSensorID(TreeNode[] options)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();
            // Reads the sensor ID in programming mode. 0xAC with its CRC is sent, then 8 bytes are
            // requested. The board is disconnected before the bytes are returned.
            ProgrammingMode();

            List<byte> buffer = new List<byte>();
            // Read-ID frame: opcode 0xAC and its CRC, with no argument.
            buffer.Add(0xAC);
            ushort CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
            buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
            //Transmit read-command, that moves the read pointer
            buffer.Insert(0, 0x6C);
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send ReadID-command!");
            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 8 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not read ID from sensor!");
            //Check CRC -- contains message counter, must be removed before CRC calc
            recv.RemoveContentByteAt(0);
            // A reply CRC mismatch does not throw here. Every returned byte is replaced by 0xFF
            // instead, so callers receive the same length either way.
            ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
            byte[] ReadData = new byte[recv.Content.Length - 2];
            for (int i = 0; i < ReadData.Length; i++)
                if (inCRC != calcCRC) ReadData[i] = 0xFF;
                else ReadData[i] = recv.Content[i];

            // The link is closed before the result is returned.
            DisconnectFromSIBBoard();

            return ReadData;
        }

        //Read Acceleration
        public override int[] ReadA(BackgroundWorker worker)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            // Measurements first reset the sensor and enter programming mode inline, using the
            // same bytes as ProgrammingMode. Only a 1 ms pause follows before the measurement
            // command.
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            // Inline mode-entry write; the 1 ms pause after it is shorter than any other pause
            // before a command in this class.
            byte[] buffer = { 0x6c, 0x1f, 0x5a };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Programming-Mode!");
            System.Threading.Thread.Sleep(1);

            //Send measure-acceleration-command
            List<byte> msgtosend = new List<byte>();
            msgtosend.Add(0xA9);
            // The 16-bit argument is sent big-endian: 388 becomes 0x01, 0x84. ReadP, ReadT and
            // ReadV send 132 as 0x00, 0x84.
            ushort command = (ushort)(388);
            msgtosend.Add((byte)((command >> 8) & 0xFF)); msgtosend.Add((byte)(command & 0x00FF));
            ushort CRC = SIBMessage.crc16_ccitt(0xffff, msgtosend.ToArray(), msgtosend.Count);
            msgtosend.Add((byte)(CRC / 256)); msgtosend.Add((byte)(CRC % 256));
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Measure-Acceleration-command!");

            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 9 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not read Acceleration from sensor!");
            //Check CRC -- contains message counter, must be removed before CRC calc
            recv.RemoveContentByteAt(0);
            // The 9-byte reply loses its first byte, and its last two bytes are the CRC. On a
            // mismatch, ReadData is filled with 0xFF instead of throwing, so the result becomes
            // 65535, 65535, 255.
            ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
            byte[] ReadData = new byte[recv.Content.Length - 2];
            for (int i = 0; i < ReadData.Length; i++)
                if (inCRC != calcCRC) ReadData[i] = 0xFF;
                else ReadData[i] = recv.Content[i];

            DisconnectFromSIBBoard();

            // The result order is not the byte order. Result[0] is bytes 3 and 4 big-endian,
            // Result[1] is bytes 1 and 2, and Result[2] is byte 0 alone. Example: data 0x02, 0x12,
            // 0x34, 0x56, 0x78 gives 22136 (0x5678), 4660 (0x1234) and 2.
            int[] Result = new int[3];
            Result[0] = (((ReadData[3]) * 256) + ((ReadData[4])));
            Result[1] = (((ReadData[1]) * 256) + ((ReadData[2])));
            Result[2] = (ReadData[0]);

            return Result;
        }

        //Read Pressure
        public override int[] ReadP(BackgroundWorker worker)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            // Same sequence as ReadA: reset, inline programming-mode entry, command, 9-byte reply
            // with a trailing CRC, and the same result layout.
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            byte[] buffer = { 0x6c, 0x1f, 0x5a };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Programming-Mode!");
            System.Threading.Thread.Sleep(1);

            //Send measure-pressure-command
            List<byte> msgtosend = new List<byte>();
            // Opcode 0xA8 with argument 132.
            msgtosend.Add(0xA8);
            ushort command = (ushort)(132);
            msgtosend.Add((byte)((command >> 8) & 0xFF)); msgtosend.Add((byte)(command & 0x00FF));
            ushort CRC = SIBMessage.crc16_ccitt(0xffff, msgtosend.ToArray(), msgtosend.Count);
            msgtosend.Add((byte)(CRC / 256)); msgtosend.Add((byte)(CRC % 256));
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Measure-Pressure-command!");

            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 9 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not read Pressure from sensor!");
            //Check CRC -- contains message counter, must be removed before CRC calc
            recv.RemoveContentByteAt(0);
            ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
            byte[] ReadData = new byte[recv.Content.Length - 2];
            for (int i = 0; i < ReadData.Length; i++)
                if (inCRC != calcCRC) ReadData[i] = 0xFF;
                else ReadData[i] = recv.Content[i];

            DisconnectFromSIBBoard();
            int[] Result = new int[3];
            Result[0] = (((ReadData[3]) * 256) + ((ReadData[4])));
            Result[1] = (((ReadData[1]) * 256) + ((ReadData[2])));
            Result[2] = (ReadData[0]);

            return Result;
        }

        //Read Temperature
        public override int[] ReadT(BackgroundWorker worker)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            byte[] buffer = { 0x6c, 0x1f, 0x5a };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Programming-Mode!");
            System.Threading.Thread.Sleep(1);

            //Send measure-temperature-command
            List<byte> msgtosend = new List<byte>();
            // Opcode 0xAA with argument 132. The reply is requested with length 7 instead of 9 and
            // then mapped as in ReadA.
            msgtosend.Add(0xAA);
            ushort command = (ushort)(132);
            msgtosend.Add((byte)((command >> 8) & 0xFF)); msgtosend.Add((byte)(command & 0x00FF));
            ushort CRC = SIBMessage.crc16_ccitt(0xffff, msgtosend.ToArray(), msgtosend.Count);
            msgtosend.Add((byte)(CRC / 256)); msgtosend.Add((byte)(CRC % 256));
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Measure-Pressure-command!");

            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 7 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not read Pressure from sensor!");
            //Check CRC -- contains message counter, must be removed before CRC calc
            recv.RemoveContentByteAt(0);
            ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
            byte[] ReadData = new byte[recv.Content.Length - 2];
            for (int i = 0; i < ReadData.Length; i++)
                if (inCRC != calcCRC) ReadData[i] = 0xFF;
                else ReadData[i] = recv.Content[i];

            DisconnectFromSIBBoard();

            int[] Result = new int[3];
            Result[0] = (((ReadData[3]) * 256) + ((ReadData[4])));
            Result[1] = (((ReadData[1]) * 256) + ((ReadData[2])));
            Result[2] = (ReadData[0]);

            return Result;
        }

        //Read Temperature in TM
        public override int[] ReadT_TM(BackgroundWorker worker)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);

            //Set to TM
            byte[] buffer = { 0x6c, 0x75, 0x71 };
            // Test-mode entry uses the same three-byte write as TestMode, followed by a 1 ms
            // pause.
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Test-Mode!");
            System.Threading.Thread.Sleep(1);

            //Send measure-temperature-command
            byte SubCmd = 128;
            byte TempAvg = 0x07;
            List<byte> msgtosend = new List<byte>();
            msgtosend.Add(0x06);
            msgtosend.Add(SubCmd);
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
            {
                throw new Exception("Could not send Measure-Voltage-command in TM!");
            }
            System.Threading.Thread.Sleep(5);
            // The status check is the same two-content-byte rule used by the test-mode flash
            // commands.
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
            if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
            {
                throw new Exception("Could not read Voltage (TM) from sensor!");
            }

            msgtosend = new List<byte>();
            // TempAvg is used both as an argument of 0x5D and as the read length below.
            msgtosend.Add(0x5D);
            msgtosend.Add(SubCmd);
            msgtosend.Add(TempAvg);
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
            {
                throw new Exception("Could not send Measure-Pressure-command!");
            }

            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, TempAvg }, 2000);
            // The reply has no CRC check.
            if (recv.Acknowledged == false)
            {
                throw new Exception("Could not read Pressure from sensor!");
            }

            // After the first byte is dropped, the first six bytes form three big-endian 16-bit
            // values. Example: 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 gives 258, 772, 1286.
            recv.RemoveContentByteAt(0);
            byte[] ReadData = new byte[recv.Content.Length];
            for (int i = 0; i < ReadData.Length; i++)
                ReadData[i] = recv.Content[i];

            DisconnectFromSIBBoard();

            // Unlike ReadA, the three values here appear in byte order.
            int[] Result = new int[3];
            Result[0] = (((ReadData[0]) * 256) + ((ReadData[1])));
            Result[1] = (((ReadData[2]) * 256) + ((ReadData[3])));
            Result[2] = (((ReadData[4]) * 256) + ((ReadData[5])));

            return Result;
        }

        //Read Voltage
        public override int[] ReadV(BackgroundWorker worker)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            byte[] buffer = { 0x6c, 0x1f, 0x5a };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Programming-Mode!");
            System.Threading.Thread.Sleep(1);

            //Send measure-voltage-command
            List<byte> msgtosend = new List<byte>();
            // Opcode 0xAB with argument 132. A 7-byte reply is requested and mapped as in ReadA.
            msgtosend.Add(0xAB);
            ushort command = (ushort)(132);
            msgtosend.Add((byte)((command >> 8) & 0xFF)); msgtosend.Add((byte)(command & 0x00FF));
            ushort CRC = SIBMessage.crc16_ccitt(0xffff, msgtosend.ToArray(), msgtosend.Count);
            msgtosend.Add((byte)(CRC / 256)); msgtosend.Add((byte)(CRC % 256));
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Measure-Pressure-command!");

            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 7 }, 2000);
            // As in the other measurements, a CRC mismatch yields 0xFF bytes rather than an
            // exception.
            if (recv.Acknowledged == false)
                throw new Exception("Could not read Pressure from sensor!");
            //Check CRC -- contains message counter, must be removed before CRC calc
            recv.RemoveContentByteAt(0);
            ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
            byte[] ReadData = new byte[recv.Content.Length - 2];
            for (int i = 0; i < ReadData.Length; i++)
                if (inCRC != calcCRC) ReadData[i] = 0xFF;
                else ReadData[i] = recv.Content[i];

            DisconnectFromSIBBoard();

            int[] Result = new int[3];
            Result[0] = (((ReadData[3]) * 256) + ((ReadData[4])));
            Result[1] = (((ReadData[1]) * 256) + ((ReadData[2])));
            Result[2] = (ReadData[0]);

            return Result;
        }

        //Read Voltage in TM
        public override int[] ReadV_TM(BackgroundWorker worker)
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);

            //Set to TM
            byte[] buffer = { 0x6c, 0x75, 0x71 };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Test-Mode!");
            System.Threading.Thread.Sleep(1);

            //Send measure-temperature-command
            byte SubCmd = 128;
            byte TempAvg = 0x07;
            List<byte> msgtosend = new List<byte>();
            // Same two-step test-mode sequence as ReadT_TM, with 0x09 as the first command. The
            // three results are read the same way.
            msgtosend.Add(0x09);
            msgtosend.Add(SubCmd);
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Measure-Temperature-command in TM!");
            System.Threading.Thread.Sleep(5);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 0x01 }, 2000);
            if (recv.Acknowledged == false || recv.Content.Length != 2 || recv.Content[1] != 0x00)
                throw new Exception("Could not read Temperature (TM) from sensor!");

            // Second step, identical to the one in ReadT_TM.
            msgtosend = new List<byte>();
            msgtosend.Add(0x5D);
            msgtosend.Add(SubCmd);
            msgtosend.Add(TempAvg);
            msgtosend.Insert(0, 0x6C);
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, msgtosend.ToArray(), 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not send Measure-Temperature-command in TM!");

            //Read out data
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, TempAvg }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not read Temperature from sensor!");
            recv.RemoveContentByteAt(0);
            byte[] ReadData = new byte[recv.Content.Length];
            for (int i = 0; i < ReadData.Length; i++)
                ReadData[i] = recv.Content[i];

            DisconnectFromSIBBoard();

            int[] Result = new int[3];
            Result[0] = (((ReadData[0]) * 256) + ((ReadData[1])));
            Result[1] = (((ReadData[2]) * 256) + ((ReadData[3])));
            Result[2] = (((ReadData[4]) * 256) + ((ReadData[5])));

            return Result;
        }
        #endregion Commands

        #region Support commands
        /// <summary>
        /// Shared reset and mode entry. SetPort with five fixed bytes resets the sensor, 200 ms
        /// pass, then a three-byte I2C write selects the mode. TestMode and NormalMode differ only
        /// in the last two bytes of that write. None of the three connects to the board, so callers
        /// run ConnectToSIBBoard first.
        /// </summary>
        private void ProgrammingMode()
        {
            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            // No pause follows the mode write here; callers add their own delays where they need
            // them.
            byte[] buffer = { 0x6c, 0x1f, 0x5a };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Programming-Mode!");
        }
        /// <summary>
        /// Enters test mode with the same reset; only the last two bytes of the write differ from
        /// ProgrammingMode.
        /// </summary>
        private void TestMode()
        {
            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            byte[] buffer = { 0x6c, 0x75, 0x71 };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Programming-Mode!");
        }
        /// <summary>
        /// Same reset followed by the normal-mode write. ProgramHexFile and the readout methods
        /// call this at the end.
        /// </summary>
        private void NormalMode()
        {
            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            byte[] buffer = { 0x6C, 0x98, 0x76 };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Normal-Mode!");
        }
        #endregion

        /// <summary>
        /// Reads the code sectors back into a HexFileInterpreter built with its own address and
        /// size tables. For 0xB800, the code sector at 0xC000 and then the extended sector at
        /// 0xB800 are read; for 0xC000, only the code sector. The method finishes by switching the
        /// sensor to normal mode.
        /// </summary>
        public override HexFileInterpreter ReadoutCustomerCodeFlash(BackgroundWorker worker)
        {
            int[] Adresses = null;
            int[] Sizes = null;
            if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
            {
                // The sizes are highest offsets, as in ProgramHexFile: 12287 and 2047.
                Adresses = new int[] { 0xc000, 0xB800 };
                Sizes = new int[] { 4096 * 3 - 1, 2048 - 1 };
            }
            else
            {
                if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    Adresses = new int[] { 0xc000 };
                    Sizes = new int[] { 4096 * 3 - 1 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            // The interpreter receives the same 0x69 argument used when programming.
            HexFileInterpreter Readbackdata = new HexFileInterpreter(Adresses, Sizes, 0x69);

            //Connect and set to programming mode
            ConnectToSIBBoard();
            if (worker != null) worker.ReportProgress(5, "Setting device to programming-mode");
            ProgrammingMode();

            //Readout selected sectors
            int TotalLines = 0;
            // TotalLines drives only the progress reports. For 0xB800, (12287 + 2047) / 32 = 447.9
            // rounds up to 448, which equals the 384 + 64 lines actually read.
            for (int i = 0; i < Sizes.Length; i++) TotalLines += Sizes[i];
            TotalLines = (int)Math.Ceiling(1.0 * TotalLines / 32);

            int line = 0;
            int offset = 0;
            const int ReadSize = 32;
            //Do reading in sector sequence
            for (int j = 0; j < Sizes.Length; j++)
            {
                // Lines are read while offset < Sizes[j], 32 bytes at a time. A size of 12287
                // gives 384 lines whose last byte is offset 12287, address 0xEFFF. The offset is
                // set back to 0 after each sector.
                while (offset < Sizes[j])
                {
                    if (worker != null) worker.ReportProgress((int)(5 + ((100.0 * line) / (1.0 * TotalLines))), "Reading line " + line + " of " + TotalLines);
                    //Send command
                    List<byte> Command = new List<byte>();
                    // Read-line frame 0xA2 with the absolute address (sector start plus offset)
                    // and a CRC.
                    Command.Add(0xA2);
                    Command.Add((byte)(((Adresses[j] + offset) / 256) & 0xFF));
                    Command.Add((byte)(((Adresses[j] + offset) % 256) & 0xFF));
                    ushort CRC = SIBMessage.crc16_ccitt(0xffff, Command.ToArray(), Command.Count);
                    Command.Add((byte)(CRC / 256)); Command.Add((byte)(CRC % 256));
                    //Transmit read-command, that moves the read pointer
                    Command.Insert(0, 0x6C);
                    SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, Command.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Read-Flash command!");
                    // A 1 ms pause separates the read command from the data request.
                    System.Threading.Thread.Sleep(1);
                    //Read out data
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 34 }, 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not read flash-line!");
                    //Check CRC -- contains message counter, must be removed before CRC calc
                    recv.RemoveContentByteAt(0);
                    // Here a reply CRC mismatch throws, unlike in the measurement methods.
                    ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                    ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                    if (inCRC != calcCRC)
                        throw new Exception("CRC-mismatch after reading flash-line!");
                    byte[] ReadData = new byte[recv.Content.Length - 2];
                    for (int i = 0; i < ReadData.Length; i++)
                        ReadData[i] = recv.Content[i];
                    // Exactly 32 bytes are taken from each reply, whatever its length.
                    for (int i = 0; i < ReadSize; i++)
                    {
                        // Each byte is stored under its absolute address, and offset advances with
                        // it, so the while condition sees the new position.
                        Readbackdata.AddDataIncCRC(Adresses[j] + offset, ReadData[i]);
                        offset++;
                    }
                    line++;
                }
                offset = 0;
            }

            // Lock inference. Scanning DataPairs, each byte other than 0xFF marks its sector as
            // holding data; the address test spans Adresses[s] to Adresses[s] + Sizes[s]
            // inclusive. Locked becomes true, and the scan stops, once every sector has such a
            // byte.
            bool[] SectorNotLockedCC = new bool[Sizes.Length];
            for (int i = 0; i < SectorNotLockedCC.Length; i++) SectorNotLockedCC[i] = true;

            bool Locked = false;
            // DataPairs entries are read as address at index 0 and value at index 1.
            for (int i = 0; i < Readbackdata.DataPairs.Count; i++)
                if (Readbackdata.DataPairs[i][1] != 0xFF)
                {
                    //Determine to which sector the data belongs
                    int sidx = -1;
                    for (int s = 0; s < Adresses.Length; s++)
                        if ((Readbackdata.DataPairs[i][0] >= Adresses[s]) && (Readbackdata.DataPairs[i][0] < (Adresses[s] + Sizes[s] + 1)))
                            sidx = s;
                    SectorNotLockedCC[sidx] = false;
                    Locked = true;
                    for (int c = 0; c < SectorNotLockedCC.Length; c++)
                        if (SectorNotLockedCC[c] == true)
                        {
                            Locked = false;
                            break;
                        }
                    if (Locked == true) break;
                }

            // _LockedStatus receives the negation of Locked. _LockedStatusByte is set to 0xFF.
            Readbackdata._LockedStatus = !Locked;
            Readbackdata._LockedStatusByte = 0xFF;

            // RemoveSectorEndZeros runs after the scan, so the scan sees the full readout.
            Readbackdata.RemoveSectorEndZeros();

            if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
            // NormalMode resets the sensor; the board link is not disconnected here.
            NormalMode();

            return Readbackdata;
        }

        /// <summary>
        /// Reads the user config sector. In both layouts it is 0xF300 with highest offset 255, read
        /// as 8 lines covering 0xF300 to 0xF3FF. The rest follows ReadoutCustomerCodeFlash step for
        /// step.
        /// </summary>
        public override HexFileInterpreter ReadoutUserConfigSectorFlash(BackgroundWorker worker)
        {
            int[] Adresses = null;
            int[] Sizes = null;
            if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
            {
                // Both branches use the same table; the start address only serves to accept or
                // reject the selection.
                Adresses = new int[] { 0xF300 };
                Sizes = new int[] { 255 };
            }
            else
            {
                if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    Adresses = new int[] { 0xF300 };
                    Sizes = new int[] { 255 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            // The same lock inference below runs over this one sector.
            HexFileInterpreter Readbackdata = new HexFileInterpreter(Adresses, Sizes, 0x69);

            //Connect and set to programming mode
            ConnectToSIBBoard();
            if (worker != null) worker.ReportProgress(5, "Setting device to programming-mode");
            ProgrammingMode();

            //Readout selected sectors
            int TotalLines = 0;
            for (int i = 0; i < Sizes.Length; i++) TotalLines += Sizes[i];
            // ceil(255 / 32) = 8 lines for the progress reports.
            TotalLines = (int)Math.Ceiling(1.0 * TotalLines / 32);

            int line = 0;
            int offset = 0;
            const int ReadSize = 32;
            //Do reading in sector sequence
            for (int j = 0; j < Sizes.Length; j++)
            {
                while (offset < Sizes[j])
                {
                    if (worker != null) worker.ReportProgress((int)(5 + ((100.0 * line) / (1.0 * TotalLines))), "Reading line " + line + " of " + TotalLines);
                    //Send command
                    List<byte> Command = new List<byte>();
                    Command.Add(0xA2);
                    Command.Add((byte)(((Adresses[j] + offset) / 256) & 0xFF));
                    Command.Add((byte)(((Adresses[j] + offset) % 256) & 0xFF));
                    ushort CRC = SIBMessage.crc16_ccitt(0xffff, Command.ToArray(), Command.Count);
                    Command.Add((byte)(CRC / 256)); Command.Add((byte)(CRC % 256));
                    //Transmit read-command, that moves the read pointer
                    Command.Insert(0, 0x6C);
                    SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, Command.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Read-Flash command!");
                    System.Threading.Thread.Sleep(1);
                    //Read out data
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 34 }, 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not read flash-line!");
                    //Check CRC -- contains message counter, must be removed before CRC calc
                    recv.RemoveContentByteAt(0);
                    ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                    ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                    if (inCRC != calcCRC)
                        throw new Exception("CRC-mismatch after reading flash-line!");
                    byte[] ReadData = new byte[recv.Content.Length - 2];
                    for (int i = 0; i < ReadData.Length; i++)
                        ReadData[i] = recv.Content[i];
                    for (int i = 0; i < ReadSize; i++)
                    {
                        Readbackdata.AddDataIncCRC(Adresses[j] + offset, ReadData[i]);
                        offset++;
                    }
                    line++;
                }
                offset = 0;
            }

            bool[] SectorNotLockedCC = new bool[Sizes.Length];
            for (int i = 0; i < SectorNotLockedCC.Length; i++) SectorNotLockedCC[i] = true;

            bool Locked = false;
            for (int i = 0; i < Readbackdata.DataPairs.Count; i++)
                if (Readbackdata.DataPairs[i][1] != 0xFF)
                {
                    //Determine to which sector the data belongs
                    int sidx = -1;
                    for (int s = 0; s < Adresses.Length; s++)
                        if ((Readbackdata.DataPairs[i][0] >= Adresses[s]) && (Readbackdata.DataPairs[i][0] < (Adresses[s] + Sizes[s] + 1)))
                            sidx = s;
                    SectorNotLockedCC[sidx] = false;
                    Locked = true;
                    for (int c = 0; c < SectorNotLockedCC.Length; c++)
                        if (SectorNotLockedCC[c] == true)
                        {
                            Locked = false;
                            break;
                        }
                    if (Locked == true) break;
                }

            Readbackdata._LockedStatus = !Locked;
            Readbackdata._LockedStatusByte = 0xFF;

            Readbackdata.RemoveSectorEndZeros();

            if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
            NormalMode();

            return Readbackdata;
        }

        /// <summary>
        /// Standalone switch to normal mode. It connects, performs the same steps as NormalMode and
        /// disconnects again.
        /// </summary>
        public override void SetNormalMode()
        {
            //Connect over RS232 and initialize
            ConnectToSIBBoard();

            //Reset SP40
            SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.SetPort, new byte[] { 0x00, 0x00, 0x03, 0x00, 0x02 }, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not reset SP40!");
            System.Threading.Thread.Sleep(200);
            byte[] buffer = { 0x6C, 0x98, 0x76 };
            recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer, 2000);
            if (recv.Acknowledged == false)
                throw new Exception("Could not set SP40 to Normal-Mode!");

            DisconnectFromSIBBoard();
        }

        /// <summary>
        /// Reads the 0xB000 config block in programming mode with the 0xA2 line read, not with the
        /// test-mode commands used to write it. It follows the same read, lock-inference and
        /// normal-mode steps as the other readouts.
        /// </summary>
        public override HexFileInterpreter ReadoutBRIRARAConfigFlash(BackgroundWorker worker)
        {
            int[] Adresses = null;
            int[] Sizes = null;
            if (this._SelectedStartadresses == 0xB800 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
            {
                // Highest offset 1023 gives 32 lines, covering 0xB000 to 0xB3FF, which includes
                // the lock byte at 0xB3FF.
                Adresses = new int[] { 0xB000 };
                Sizes = new int[] { 1024 - 1 };
            }
            else
            {
                if (this._SelectedStartadresses == 0xC000 && (this._SelectedSiliconVersion == "C11" || this._SelectedSiliconVersion == "C13" || this._SelectedSiliconVersion == "C14"))
                {
                    Adresses = new int[] { 0xB000 };
                    Sizes = new int[] { 1024 - 1 };
                }
                else
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            HexFileInterpreter Readbackdata = new HexFileInterpreter(Adresses, Sizes, 0x69);

            //Connect and set to programming mode
            ConnectToSIBBoard();
            if (worker != null) worker.ReportProgress(5, "Setting device to programming-mode");
            ProgrammingMode();

            //Readout selected sectors
            int TotalLines = 0;
            for (int i = 0; i < Sizes.Length; i++) TotalLines += Sizes[i];
            // ceil(1023 / 32) = 32 lines for the progress reports.
            TotalLines = (int)Math.Ceiling(1.0 * TotalLines / 32);

            int line = 0;
            int offset = 0;
            const int ReadSize = 32;
            //Do reading in sector sequence
            for (int j = 0; j < Sizes.Length; j++)
            {
                while (offset < Sizes[j])
                {
                    if (worker != null) worker.ReportProgress((int)(5 + ((100.0 * line) / (1.0 * TotalLines))), "Reading line " + line + " of " + TotalLines);
                    //Send command
                    List<byte> Command = new List<byte>();
                    Command.Add(0xA2);
                    Command.Add((byte)(((Adresses[j] + offset) / 256) & 0xFF));
                    Command.Add((byte)(((Adresses[j] + offset) % 256) & 0xFF));
                    ushort CRC = SIBMessage.crc16_ccitt(0xffff, Command.ToArray(), Command.Count);
                    Command.Add((byte)(CRC / 256)); Command.Add((byte)(CRC % 256));
                    //Transmit read-command, that moves the read pointer
                    Command.Insert(0, 0x6C);
                    SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, Command.ToArray(), 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not send Read-Flash command!");
                    System.Threading.Thread.Sleep(1);
                    //Read out data
                    recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 34 }, 2000);
                    if (recv.Acknowledged == false)
                        throw new Exception("Could not read flash-line!");
                    //Check CRC -- contains message counter, must be removed before CRC calc
                    recv.RemoveContentByteAt(0);
                    ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                    ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                    if (inCRC != calcCRC)
                        throw new Exception("CRC-mismatch after reading flash-line!");
                    byte[] ReadData = new byte[recv.Content.Length - 2];
                    for (int i = 0; i < ReadData.Length; i++)
                        ReadData[i] = recv.Content[i];
                    for (int i = 0; i < ReadSize; i++)
                    {
                        Readbackdata.AddDataIncCRC(Adresses[j] + offset, ReadData[i]);
                        offset++;
                    }
                    line++;
                }
                offset = 0;
            }

            bool[] SectorNotLockedCC = new bool[Sizes.Length];
            for (int i = 0; i < SectorNotLockedCC.Length; i++) SectorNotLockedCC[i] = true;

            bool Locked = false;
            for (int i = 0; i < Readbackdata.DataPairs.Count; i++)
                if (Readbackdata.DataPairs[i][1] != 0xFF)
                {
                    //Determine to which sector the data belongs
                    int sidx = -1;
                    for (int s = 0; s < Adresses.Length; s++)
                        if ((Readbackdata.DataPairs[i][0] >= Adresses[s]) && (Readbackdata.DataPairs[i][0] < (Adresses[s] + Sizes[s] + 1)))
                            sidx = s;
                    SectorNotLockedCC[sidx] = false;
                    Locked = true;
                    for (int c = 0; c < SectorNotLockedCC.Length; c++)
                        if (SectorNotLockedCC[c] == true)
                        {
                            Locked = false;
                            break;
                        }
                    if (Locked == true) break;
                }

            Readbackdata._LockedStatus = !Locked;
            Readbackdata._LockedStatusByte = 0xFF;

            Readbackdata.RemoveSectorEndZeros();

            if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
            NormalMode();

            return Readbackdata;
        }

        /// <summary>
        /// Reads an arbitrary byte range by fetching whole 32-byte lines and cutting the requested
        /// part out of them. It enters programming mode but does not switch the sensor back before
        /// returning.
        /// </summary>
        public override byte[] ReadFlashData(int adress, int count)
        {
            // The start is rounded down to a line boundary. For example, adress 100 gives
            // baseAdress 96.
            int baseAdress = (adress / 32) * 32;

            //Connect and set to programming mode
            ConnectToSIBBoard();

            ProgrammingMode();

            int NrOfLines = (int)Math.Ceiling(((adress % 32) + count) / 32.0);

            // Buffer for all fetched lines: NrOfLines * 32 bytes, 64 in the example.
            byte[] lineData = new byte[NrOfLines * 32];

            for (int i = 0; i < NrOfLines; i++)
            {
                List<byte> buffer = new List<byte>();
                buffer.Add(0xA2);
                buffer.Add((byte)((baseAdress + i * 32) / 256));
                buffer.Add((byte)((baseAdress + i * 32) % 256));
                ushort CRC = SIBMessage.crc16_ccitt(0xffff, buffer.ToArray(), buffer.Count);
                buffer.Add((byte)(CRC / 256)); buffer.Add((byte)(CRC % 256));
                //Transmit read-command, that moves the read pointer
                buffer.Insert(0, 0x6C);
                SIBMessage recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CWrite, buffer.ToArray(), 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not send Read-Flash command!");
                System.Threading.Thread.Sleep(1);
                //Read out data
                recv = SendMessageWaitForReply(SIBMessage.CMDTypes.I2CRead, new byte[] { 0x6D, 34 }, 2000);
                if (recv.Acknowledged == false)
                    throw new Exception("Could not read flash-line!");
                //Check CRC -- contains message counter, must be removed before CRC calc
                recv.RemoveContentByteAt(0);
                ushort inCRC = (ushort)(recv.Content[recv.Content.Length - 2] * 256 + recv.Content[recv.Content.Length - 1]);
                ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, recv.Content, recv.Content.Length - 2);
                if (inCRC != calcCRC)
                    throw new Exception("CRC-mismatch after reading flash-line!");
                byte[] ReadData = new byte[recv.Content.Length - 2];
                // Each line's data bytes go into lineData at offset i * 32. The loop bound comes
                // from the reply length minus its CRC.
                for (int j = 0; j < ReadData.Length; j++)
                    lineData[j + i * 32] = recv.Content[j];
            }

            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // The result starts at the remainder within the first line. In the example,
                // lineData[4..43] is returned, which is addresses 100 to 139.
                data[i] = lineData[(adress % 32) + i];
            }

            return data;
        }
    }
}
