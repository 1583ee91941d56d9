/*
 * Implements ProgrammerMainboard for a sensor reached through BoardInterface and SP49IFBoard. It
 * builds option trees and rule strings for the selected silicon version and code start address,
 * programs hex files sector by sector with batched I2C command objects, and writes the BRIRARA
 * config sector through test-mode I2C frames. It also reads flash regions back into
 * HexFileInterpreter objects and takes single measurements. _SelectedSiliconVersion and
 * _SelectedStartadresses decide the sector layout in almost every method, so both must be set
 * before options are built or anything is programmed. The TreeNode array from GetOptionsTree must
 * come back in the same order, because the programming methods address options by index and check
 * each node's Text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PeldeLor.Core;
using SP4xFTDIBoardInterface_NET;
using SP49_InterfaceBoard_Library;
using System.ComponentModel;

namespace PeldeLor
{
    /// <summary>
    /// Sector tables in this class pair a start address with an extent, and start + extent is the
    /// last byte: 0xC000 + 0x2FFF = 0xEFFF for the code sector, 0xB800 + 0x7FF = 0xBFFF for the
    /// extended code sector, and 0xF300 + 0xFF = 0xF3FF for the user config sector. The lock-byte
    /// addresses in ProgramHexFile and the sector test in the readout methods both rely on this
    /// meaning.
    /// </summary>
    class SP4xProgBoard : ProgrammerMainboard
    {
        /// <summary>
        /// The selection starts as "" and 0xFFFF, which match no branch anywhere in the class.
        /// Until a version and a start address are chosen, GetOptionsTree returns an empty array,
        /// and ProgramHexFile and the readout methods throw.
        /// </summary>
        public SP4xProgBoard(SP4xProgBoardDevice Board)
        {
            // These are the choices this board offers. Every layout branch below tests the
            // selection against exactly these three versions and two addresses.
            SiliconVersions = new string[] { "C11", "C13", "C14" };
            Startadresses = new uint[] { 0xB800, 0xC000 };

            // Only the board object is stored here; no connection to the hardware is opened until
            // an operation runs.
            _SelectedMainBoard = Board;
            _SelectedSiliconVersion = "";
            _SelectedStartadresses = 0xFFFF;

            // Feature registration happens once per instance. AddAdvancedFeatures only appends, so
            // a second call would list each feature twice.
            AddAdvancedFeatures();
        }

        private void AddAdvancedFeatures()
        {
            // A list that already exists is kept and extended rather than replaced; nine features
            // are appended in total.
            if (SupportedAdvancedFeatures == null)
                SupportedAdvancedFeatures = new List<AdvancedFeature>();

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

        /// <summary>
        /// A fresh set of nodes is built on each call, so the caller may change Checked states
        /// freely. All three silicon versions share one layout per start address, and the two
        /// layouts differ only in the Extended Code Sector children, which exist only for 0xB800.
        /// </summary>
        public override TreeNode[] GetOptionsTree()
        {
            // The empty array is what the caller gets when the selection matches neither layout.
            TreeNode[] tree = new TreeNode[0];

            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    // The index order is a contract with ProgramHexFile: 0 Program Flash, 1 Erase
                    // Flash, 2 Set Lock, 3 Verify Flash, 4 Run after Download. Erase children are
                    // Code, User Config, Extended Code, while Set Lock children are Extended Code,
                    // Code, User Config. ProgramHexFile therefore reads Set Lock->Nodes[0] as
                    // Extended Code and Nodes[2] as User Config in this layout.
                    tree = new TreeNode[5];
                    tree[0] = new TreeNode("Program Flash");
                    tree[0].Checked = true;
                    // Only the code sector is pre-checked for erasing; erasing the user config and
                    // extended code sectors must be opted into.
                    TreeNode[] EraseNodes = new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector"), new TreeNode("Extended Code Sector") };
                    EraseNodes[0].Checked = true;
                    tree[1] = new TreeNode("Erase Flash", EraseNodes);
                    tree[1].Checked = true;
                    // No lock child is pre-checked and the Set Lock parent itself starts
                    // unchecked, so a default run writes without locking anything.
                    tree[2] = new TreeNode("Set Lock", new TreeNode[] { new TreeNode("Extended Code Sector"), new TreeNode("Code Sector"), new TreeNode("User Config Sector") });
                    // Verification is on by default and uses read-back, because the CRC child
                    // starts unchecked.
                    TreeNode NewNode = new TreeNode("Verify Flash", new TreeNode[] { new TreeNode("Use CRC-method instead of read-back") });
                    NewNode.Checked = true;
                    tree[3] = NewNode;
                    tree[4] = new TreeNode("Run after Download (Normal Mode)");
                    tree[4].Checked = true;
                }
            }

            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xC000)
                {
                    // These are the same five top-level entries without any Extended Code Sector
                    // child. Here Set Lock->Nodes[0] is Code Sector and Nodes[1] is User Config
                    // Sector, which are the indexes ProgramHexFile uses for this start address.
                    tree = new TreeNode[5];
                    tree[0] = new TreeNode("Program Flash");
                    tree[0].Checked = true;
                    TreeNode[] EraseNodes = new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector") };
                    EraseNodes[0].Checked = true;
                    tree[1] = new TreeNode("Erase Flash", EraseNodes);
                    tree[1].Checked = true;
                    tree[2] = new TreeNode("Set Lock", new TreeNode[] { new TreeNode("Code Sector"), new TreeNode("User Config Sector") });
                    TreeNode NewNode = new TreeNode("Verify Flash", new TreeNode[] { new TreeNode("Use CRC-method instead of read-back") } );
                    NewNode.Checked = true;
                    tree[3] = NewNode;
                    tree[4] = new TreeNode("Run after Download (Normal Mode)");
                    tree[4].Checked = true;
                }
            }

            return tree;
        }

        /// <summary>
        /// Each rule string has four semicolon-separated fields: a trigger (Check or Uncheck), a
        /// node path with -&gt; between parent and child, a reaction (Checks or Unchecks), and a
        /// target path whose last segment may be _all or _allifallunchecked. Paths must spell node
        /// texts exactly as GetOptionsTree does, or a rule names a node that does not exist.
        /// </summary>
        public override string[] GetOptionsRules()
        {
            // A one-element array is returned when the selection matches neither layout.
            string[] rules = new string[] { "" };

            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    // Rules 4 to 7 chain the lock options. Checking the User Config lock checks
                    // the Code lock, and checking the Code lock checks the Extended Code lock;
                    // unchecking runs the chain the other way. Rule 8 makes checking Extended Code
                    // erasure check every erase child, and rules 9 and 10 uncheck Extended Code
                    // erasure when Code or User Config erasure is unchecked.
                    rules = new string[11];
                    rules[0] = "Check;Set Lock;Checks;Set Lock->_allifallunchecked";
                    rules[1] = "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked";
                    rules[2] = "Uncheck;Erase Flash->_all;Unchecks;Erase Flash";
                    rules[3] = "Uncheck;Set Lock->_all;Unchecks;Set Lock";
                    rules[4] = "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector";
                    rules[5] = "Uncheck;Set Lock->Extended Code Sector;Unchecks;Set Lock->Code Sector";
                    rules[6] = "Check;Set Lock->Code Sector;Checks;Set Lock->Extended Code Sector";
                    rules[7] = "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector";
                    rules[8] = "Check;Erase Flash->Extended Code Sector;Checks;Erase Flash->_all";
                    rules[9] = "Uncheck;Erase Flash->Code Sector;Unchecks;Erase Flash->Extended Code Sector";
                    rules[10] = "Uncheck;Erase Flash->User Config Sector;Unchecks;Erase Flash->Extended Code Sector";
                }
            }

            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xC000)
                {
                    // Without an extended sector only the Code/User Config lock pair remains.
                    // Locking User Config checks the Code lock, and unlocking Code unchecks the
                    // User Config lock.
                    rules = new string[6];
                    rules[0] = "Check;Set Lock;Checks;Set Lock->_allifallunchecked";
                    rules[1] = "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked";
                    rules[2] = "Uncheck;Erase Flash->_all;Unchecks;Erase Flash";
                    rules[3] = "Uncheck;Set Lock->_all;Unchecks;Set Lock";
                    rules[4] = "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector";
                    rules[5] = "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector";
                }
            }

            return rules;
        }

        /// <summary>
        /// Steps run in a fixed order. First the options are snapshotted, the file is mapped onto
        /// the sector table, the erase selection is checked against the sectors the file touches,
        /// and CRC and lock bytes are optionally added to the image. Then, over the board: enter
        /// programming mode, erase plus check-erase, re-enter programming mode, write 32-byte
        /// lines, verify, optionally lock the user config sector, shut the flash down, optionally
        /// switch to normal mode, and disconnect. Any failure throws and skips every later step,
        /// including the disconnect.
        /// </summary>
        public override void ProgramHexFile(string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();

            // The options are deep-copied, so every later index and Text test reads one consistent
            // snapshot and nothing here alters the caller's nodes.
            TreeNode[] new_options = new TreeNode[options.Length];

            for (int i = 0; i < new_options.Length; i++)
              new_options[i] = DeepTreeNodeCopy(options[i]);

            // With Program Flash unchecked, the file is never read and all write, verify and lock
            // steps are skipped. The erase step, the flash shutdown and the optional normal-mode
            // switch still run.
            bool WriteSectors = true;
            if (new_options[0].Text == "Program Flash" && new_options[0].Checked)
            {
            }
            else
            {
                WriteSectors = false;
            }

            int[] FlashSectorStartaddress = null;
            int[] FlashSectorEndaddress = null;

            // The tables are ordered code, user config, then (for 0xB800) extended code, then the
            // BRIRARA config sector. HFile.SectorsWritten uses the same indexes, and the erase
            // checks below depend on that.
            if (_SelectedStartadresses == 0xB800)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xC000, 0xF300, 0xB800, 0xB000 };                 //  C000 (12288b) code sector, F300 (62208) UCB sector, B800 (47104b) extension sector, B000 (45056) (BRIRARAConfig sector)
                    FlashSectorEndaddress = new int[] { 0x2fff, 0x00FF, 0x07FF, 0x400 };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else if (_SelectedStartadresses == 0xC000)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xC000, 0xF300, 0xB000 };                     //  C000 (49152b) code sector, F300 (62208b) UCB sector, B000 (45056) (BRIRARAConfig sector)
                    FlashSectorEndaddress = new int[] { 0x2fff, 0x00FF, 0x400 };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            // 0x69 is passed to the interpreter together with the sector tables; the same value is
            // later written as lock-byte data.
            HexFileInterpreter HFile = new HexFileInterpreter(FlashSectorStartaddress, FlashSectorEndaddress, 0x69);

            // The file is only opened when something is to be written, so FilePath is not touched
            // when Program Flash is unchecked.
            if (WriteSectors)
                HFile.ReadInFile(FilePath);

            if (WriteSectors)
            {
                // Writing without erasing is refused. The top-level Erase Flash option must be
                // checked, and each sector the file actually touches must have its own erase child
                // checked; sectors the file leaves alone need not be erased. The last table entry
                // has no erase option and is not tested here.
                if (new_options[1].Text != "Erase Flash" || !(new_options[1].Checked))
                    throw new Exception("Erase Flash Option is disabled!");

                if (_SelectedStartadresses == 0xB800)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        if (HFile.SectorsWritten[0])
                        {
                            // Text is tested along with Checked, so a tree whose children are in a
                            // different order throws here instead of passing on the wrong sector.
                            if (new_options[1].Nodes[0].Text != "Code Sector" || !(new_options[1].Nodes[0].Checked))
                                throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!");
                        }

                        if (HFile.SectorsWritten[1])
                        {
                            if (new_options[1].Nodes[1].Text != "User Config Sector" || !(new_options[1].Nodes[1].Checked))
                                throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!");
                        }

                        if (HFile.SectorsWritten[2])
                        {
                            if (new_options[1].Nodes[2].Text != "Extended Code Sector" || !(new_options[1].Nodes[2].Checked))
                                throw new Exception("Extended Code sector shall be written, but erase Flash Option is disabled for this sector!");
                        }
                    }
                }
                else if (_SelectedStartadresses == 0xC000)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        if (HFile.SectorsWritten[0])
                        {
                            if (new_options[1].Nodes[0].Text != "Code Sector" || !(new_options[1].Nodes[0].Checked))
                                throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!");
                        }

                        if (HFile.SectorsWritten[1])
                        {
                            if (new_options[1].Nodes[1].Text != "User Config Sector" || !(new_options[1].Nodes[1].Checked))
                                throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!");
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            if (WriteSectors)
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        // AppendCRC16 is called before the image is split into lines, so whatever
                        // it adds to HFile is written with the data. The CRC verification later
                        // covers HFile._SectorMinAdressForCRC through _SectorMaxAdressInclCRC for
                        // each written sector.
                        if (new_options[3].Text == "Verify Flash" && new_options[3].Checked && new_options[3].Nodes != null && new_options[3].Nodes[0].Text == "Use CRC-method instead of read-back" && new_options[3].Nodes[0].Checked)
                        {
                            HFile.AppendCRC16();
                        }
                    }
                }
                else if (_SelectedStartadresses == 0xC000)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        if (new_options[3].Text == "Verify Flash" && new_options[3].Checked && new_options[3].Nodes != null && new_options[3].Nodes[0].Text == "Use CRC-method instead of read-back" && new_options[3].Nodes[0].Checked)
                        {
                            HFile.AppendCRC16();
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }                
            }

            if (WriteSectors)
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        // Lock bytes go at the last byte of a sector: 0xB800 + 0x7FF = 0xBFFF for
                        // the extended code sector and 0xC000 + 0x2FFF = 0xEFFF for the code
                        // sector. Because they are part of the image, they are written and
                        // verified with the rest of the data. The user config lock is set by a
                        // separate command after verification.
                        if (new_options[2].Text == "Set Lock" && new_options[2].Checked)
                        {
                            if (new_options[2].Nodes[0].Text == "Extended Code Sector" && new_options[2].Nodes[0].Checked)
                            {
                                HFile.AddDataOutOfRange(0xbfff, 0x69, true);
                            }
                            if (new_options[2].Nodes[1].Text == "Code Sector" && new_options[2].Nodes[1].Checked)
                            {
                                HFile.AddDataOutOfRange(0xEFFF, 0x69, true);
                            }
                        }
                    }
                }
                else if (_SelectedStartadresses == 0xC000)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        if (new_options[2].Text == "Set Lock" && new_options[2].Checked)
                        {
                            // In the 0xC000 layout Set Lock->Nodes[0] is the code sector, so
                            // 0xEFFF is the only lock byte that can be placed.
                            if (new_options[2].Nodes[0].Text == "Code Sector" && new_options[2].Nodes[0].Checked)
                            {
                                HFile.AddDataOutOfRange(0xEFFF, 0x69, true);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            // ====================================
            //   BEGIN of in-system terminal comms
            // ====================================

            ConnectToSP4xProgBoard(false);

            // worker may be null, and every progress report is guarded the same way. Progress runs
            // 0 to 10 for setup and erase, 10 to 50 for writing and 50 to 90 for verification,
            // then 95 and 98 for the final steps.
            if (worker != null)
                worker.ReportProgress(0, "Setting device to programming-mode");

            // ProgrammingMode resets the device before sending the enter command. It runs again
            // before writing, so the device is reset between the erase and the write.
            ProgrammingMode();

            // ======================
            // = Erase needed flash =
            // ======================

            if (worker != null)
                worker.ReportProgress(5, "Erasing sectors");

            // The erase arguments are derived from the Erase Flash children. Unlike the checks
            // above, this block runs even when nothing is to be written.
            bool[] sectorSelection = null;
            byte ErasureCommand_SectorsA = 0b0000000;
            byte ErasureCommand_SectorsB = 0b0000000;

            if (_SelectedStartadresses == 0xB800)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    sectorSelection = new bool[3];

                    if (new_options[1].Checked && new_options[1].Nodes[0].Checked) //0x0b: code sector
                        sectorSelection[0] = true;

                    if (new_options[1].Checked && new_options[1].Nodes[1].Checked) //0x0c: user config sector
                        sectorSelection[1] = true;

                    if (new_options[1].Checked && new_options[1].Nodes[2].Checked) //0x0d: extended code sector
                        sectorSelection[2] = true;

                    // Any selection that includes the extended code sector collapses to the single
                    // argument 0b10. Otherwise the code sector sets 0b11 in the first command and
                    // the user config sector sets 0b100 for a second command. Example: Code and
                    // User Config checked, Extended unchecked gives SectorsA = 0b11 and SectorsB =
                    // 0b100, so two erase commands are sent.
                    if ((sectorSelection[0] && sectorSelection[1] && sectorSelection[2]) || sectorSelection[2])
                        ErasureCommand_SectorsA = 0b0000010;
                    else
                    {
                        if (sectorSelection[0])
                            ErasureCommand_SectorsA = 0b0000011;

                        if (sectorSelection[1])
                            ErasureCommand_SectorsB = 0b0000100;
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else if (_SelectedStartadresses == 0xC000)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    sectorSelection = new bool[2];

                    if (new_options[1].Checked && new_options[1].Nodes[0].Checked) //0x0b: code sector
                        sectorSelection[0] = true;

                    if (new_options[1].Checked && new_options[1].Nodes[1].Checked) //0x0c: user config sector
                        sectorSelection[1] = true;

                    // Here both sectors together map to 0b10, and either one alone maps to 0b11 or
                    // 0b100, as in the 0xB800 layout.
                    if (sectorSelection[0] && sectorSelection[1])
                        ErasureCommand_SectorsA = 0b0000010;
                    else
                    {
                        if (sectorSelection[0])
                            ErasureCommand_SectorsA = 0b0000011;

                        if (sectorSelection[1])
                            ErasureCommand_SectorsB = 0b0000100;
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }



            I2CCommandList.Clear();
            // The first erase command is always queued, even with argument 0 when no sector is
            // selected. The second is queued only when the user config sector needs its own
            // command.
            I2CCommandList.Add(new SP4xI2CCommandPMEraseSectors(ErasureCommand_SectorsA));

            if (ErasureCommand_SectorsB != 0)
                I2CCommandList.Add(new SP4xI2CCommandPMEraseSectors(ErasureCommand_SectorsB));

            if (worker != null)
                worker.ReportProgress(10, "Checking erase status");

            // The check-erased mask is rebuilt from the same selection but with different bit
            // values. It is 0b11100 when the extended code sector is involved; otherwise 0b1000
            // for code and 0b10000 for user config are OR-ed together. Example: code and user
            // config without extended gives 0b11000 (0x18).
            if (_SelectedStartadresses == 0xB800)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    sectorSelection = new bool[3];

                    if (new_options[1].Checked && new_options[1].Nodes[0].Checked) //0x0b: code sector
                        sectorSelection[0] = true;

                    if (new_options[1].Checked && new_options[1].Nodes[1].Checked) //0x0c: user config sector
                        sectorSelection[1] = true;

                    if (new_options[1].Checked && new_options[1].Nodes[2].Checked) //0x0d: extended code sector
                        sectorSelection[2] = true;

                    if ((sectorSelection[0] && sectorSelection[1] && sectorSelection[2]) || sectorSelection[2])
                        ErasureCommand_SectorsA = 0b00011100;
                    else
                    {
                        if (sectorSelection[0])
                            ErasureCommand_SectorsA = 0b0001000;
                        if (sectorSelection[1])
                            ErasureCommand_SectorsA |= 0b00010000;
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else if (_SelectedStartadresses == 0xC000)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    sectorSelection = new bool[2];

                    if (new_options[1].Checked && new_options[1].Nodes[0].Checked) //0x0b: code sector
                        sectorSelection[0] = true;

                    if (new_options[1].Checked && new_options[1].Nodes[1].Checked) //0x0c: user config sector
                        sectorSelection[1] = true;


                    if (sectorSelection[0])
                        ErasureCommand_SectorsA = 0b0001000;
                    if (sectorSelection[1])
                        ErasureCommand_SectorsA |= 0b00010000;
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }
            
            I2CCommandList.Add(new SP4xI2CCommandPMCheckErased(ErasureCommand_SectorsA));

            // Erase and check-erase travel in one transaction, so the check result is the first
            // byte received by the last command in the array.
            SP4xI2CCommand[] sp4xI2CCommandArray = I2CCommandList.ToArray();
            SP4xFTDIBoardInterface_NET.FT_STATUS er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
            if (er != 0)
                throw new Exception("Erase and check erase command failed: " + er);

            // A non-zero first byte means the check failed; it is shown as four hex digits in the
            // message.
            if (sp4xI2CCommandArray[sp4xI2CCommandArray.Length - 1].ReceiveBuffer[0] != 0)
                throw new Exception("Check erased failed (status = 0x" + sp4xI2CCommandArray[sp4xI2CCommandArray.Length - 1].ReceiveBuffer[0].ToString("X4") + "!");
                
            // ========================
            // Program flash  content
            // ========================

            ProgrammingMode();

            int[] addresses = null;
            int[,] hexData = null;

            I2CCommandList.Clear();
            // Write lines go out in transactions of at most ten commands. Each command carries one
            // 32-byte row of hexData at the address GetLineBasedAddresses gives for that row.
            int MaxI2CCommandsPerTransaction = 10;

            byte[] singleLineData = new byte[32];

            if (WriteSectors)
            {
                addresses = HFile.GetLineBasedAddresses();
                hexData = HFile.GetLineBasedData(addresses);
                for (int i = 0; i < addresses.Length; i++)
                {
                    if (worker != null)
                        worker.ReportProgress((int)(10 + (i * 1.0 / addresses.Length) * 0.4 * 100), "Writing line " + i + " of " + addresses.Length);

                    for (int j = 0; j < 32; j++)
                        singleLineData[j] = (byte)hexData[i, j];

                    I2CCommandList.Add(new SP4xI2CCommandPMWriteLine((ushort)(addresses[i]), singleLineData));

                    // A status read follows the final line, so the last transaction ends with it.
                    // If the final line is the tenth command, the status read makes eleven; the
                    // equality test below then misses, and the flush after the loop sends all
                    // eleven.
                    if (i == addresses.Length - 1)
                        I2CCommandList.Add(new SP4xI2CCommandPMReadStatus());

                    if (I2CCommandList.Count == MaxI2CCommandsPerTransaction)
                    {
                        sp4xI2CCommandArray = I2CCommandList.ToArray();

                        er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                        // A failed batch is resent once after 10 ms before the method gives up.
                        if (er != 0)
                        {
                            Thread.Sleep(10);
                            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                            if (er != 0)
                                throw new Exception("Error sending write-line commands: " + er);
                        }
                        I2CCommandList.Clear();
                    }
                }

                // Leftover commands are flushed here, without the single retry used inside the
                // loop.
                if (I2CCommandList.Count != 0)
                {
                    sp4xI2CCommandArray = I2CCommandList.ToArray();
                    er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                    if (er != 0)
                        throw new Exception("Error sending write-line commands: " + er);
                }

                // sp4xI2CCommandArray still holds the last batch sent, and its final command is
                // the status read, so the first byte it received is the write status.
                if (sp4xI2CCommandArray[sp4xI2CCommandArray.Length - 1].ReceiveBuffer[0] != 0)
                    throw new Exception("Read status after write-lines returned 0x" + sp4xI2CCommandArray[sp4xI2CCommandArray.Length - 1].ReceiveBuffer[0].ToString("X2") + "!");

                I2CCommandList.Clear();
            }

            // ===============================
            // = Verify flash content if set =
            // ===============================

            if (WriteSectors) // perform verification only if code has been written
            {
                // Verification needs Verify Flash checked. An unchecked Verify Flash is accepted,
                // but a node at index 3 with another text throws.
                if (new_options[3].Text == "Verify Flash" && new_options[3].Checked)
                {
                    if (new_options[3].Text == "Verify Flash" && new_options[3].Checked && new_options[3].Nodes != null && new_options[3].Nodes[0].Text == "Use CRC-method instead of read-back" && new_options[3].Nodes[0].Checked)
                    {
                        // On the CRC path, one PMFlashCheckCRC command is sent per written sector,
                        // covering _SectorMinAdressForCRC through _SectorMaxAdressInclCRC
                        // inclusive; hence the +1 in the length. A non-zero first received byte
                        // marks the sector as failed.
                        int maxErrors = 0;
                        bool isVerifyOK = true;
                        string errorMsg = "";

                        // verify via BRIRARA-CRC check
                        for (int i = 0; i < HFile.SectorsWritten.Length; i++)
                        {
                            isVerifyOK = true;
                            if (worker != null)
                                worker.ReportProgress((int)(50 + ((i + 1) / 3.0) * 0.4 * 100), "Verification of content via CRC-check");

                            if (HFile.SectorsWritten[i])
                            {
                                I2CCommandList.Clear();
                                I2CCommandList.Add(new SP4xI2CCommandPMFlashCheckCRC((ushort)(HFile._SectorMinAdressForCRC[i]), (ushort)(HFile._SectorMaxAdressInclCRC[i] - HFile._SectorMinAdressForCRC[i] + 1)));

                                sp4xI2CCommandArray = I2CCommandList.ToArray();
                                er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                                if (er != 0)
                                    throw new Exception("Could not send Check-CRC command: " + er);

                                if (sp4xI2CCommandArray[0].ReceiveBuffer[0] != 0)
                                {
                                    errorMsg = "Failed checking CRC of flash!";
                                    isVerifyOK = false;
                                }

                                if (!isVerifyOK)
                                {
                                    isVerifyOK = true;
                                    // maxErrors counts consecutive failures. Decrementing i
                                    // repeats the same sector, a success resets the count, and the
                                    // tenth failure in a row throws.
                                    maxErrors++;
                                    i--; // repeat this command with next verification
                                    if (maxErrors == 10)
                                    {
                                        throw new Exception(errorMsg);
                                    }
                                }
                                else
                                {
                                    maxErrors = 0;
                                }
                            }
                        }

                    }
                    else
                    {
                        // verify content via verify function
                        int maxErrors = 0;
                        bool isVerifyOK = true;
                        string errorMsg = "";
                        // On the read-back path, line addresses are read in batches of 20 and each
                        // returned line is compared with its row of hexData. Example: 45 lines
                        // give (45 + 19) / 20 = 3 batches of 20, 20 and 5 commands.
                        int verifyBuffer = 20;
                        I2CCommandList.Clear();

                        for (int i = 0; i < (int)((addresses.Length + verifyBuffer - 1) / verifyBuffer); i++)
                        {
                            if (worker != null)
                                worker.ReportProgress((int)(50 + (i * 1.0 * verifyBuffer) / addresses.Length * 0.4 * 100), "Reading line " + (i * verifyBuffer) + " of " + addresses.Length);

                            I2CCommandList.Clear();

                            for (int j = 0; j < verifyBuffer; j++)
                            {
                                if ((i * verifyBuffer + j) >= addresses.Length)
                                    break;
                                I2CCommandList.Add(new SP4xI2CCommandPMReadLine((ushort)(addresses[i * verifyBuffer + j])));
                            }

                            sp4xI2CCommandArray = I2CCommandList.ToArray();
                            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                            // A failed transfer marks the batch for retry, but the comparison
                            // below still runs on the command buffers.
                            if (er != 0)
                            {
                                isVerifyOK = false;
                                errorMsg = "Could not send read flash-line commands: " + er;
                            }

                            for (int j = 0; j < verifyBuffer; j++)
                            {
                                if ((i * verifyBuffer + j) >= addresses.Length)
                                    break;

                                // The last two received bytes are not compared; only
                                // ReceiveBuffer.Length - 2 bytes count as line data, the same
                                // convention ReadSensorID and the measurement reads use.
                                for (int k = 0; k < (sp4xI2CCommandArray[j].ReceiveBuffer.Length - 2); k++)
                                {
                                    if (sp4xI2CCommandArray[j].ReceiveBuffer[k] != hexData[i * verifyBuffer + j, k])
                                    {
                                        isVerifyOK = false;
                                        errorMsg = "Verify data failed due to mismatch!";
                                    }
                                }
                            }

                            // The retry rule matches the CRC path: i-- repeats the batch, a clean
                            // batch resets maxErrors, and the tenth failed attempt in a row throws
                            // the last message.
                            if (!isVerifyOK)
                            {
                                isVerifyOK = true;
                                maxErrors++;
                                i--; // repeat this command with next verification
                                if (maxErrors == 10)
                                {
                                    throw new Exception(errorMsg);
                                }

                            }
                            else
                            {
                                maxErrors = 0;
                            }
                        }
                    }
                }
                else if (new_options[3].Text != "Verify Flash")
                {
                    throw new Exception("GUI error: Option 'Verify Flash' not found!");
                }
            }

            // =======================================
            // = Write configuration sector to ucs = 
            // =======================================

            if (WriteSectors)
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        // User config locking is a separate command, sent only after the data has
                        // been written and verified; Set Lock->Nodes[2] is User Config in the
                        // 0xB800 tree. A 90 ms pause follows the command before the flash is shut
                        // down.
                        if (new_options[2].Text == "Set Lock" && new_options[2].Checked && new_options[2].Nodes[2].Text == "User Config Sector" && new_options[2].Nodes[2].Checked)
                        {
                            if (worker != null)
                                worker.ReportProgress(95, "Locking User Config. Sector");

                            I2CCommandList.Clear();
                            I2CCommandList.Add(new SP4xI2CCommandPMSetUCSLock());

                            sp4xI2CCommandArray = I2CCommandList.ToArray();
                            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                            if (er != 0)
                                throw new Exception("Could not send Lock-UCS command: " + er);

                            Thread.Sleep(90);
                        }
                    }
                }
                else if (_SelectedStartadresses == 0xC000)
                {
                    if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                    {
                        // In the 0xC000 tree User Config is Set Lock->Nodes[1].
                        if (new_options[2].Text == "Set Lock" && new_options[2].Checked && new_options[2].Nodes[1].Text == "User Config Sector" && new_options[2].Nodes[1].Checked)
                        {
                            if (worker != null)
                                worker.ReportProgress(95, "Locking User Config. Sector");

                            I2CCommandList.Clear();
                            I2CCommandList.Add(new SP4xI2CCommandPMSetUCSLock());

                            sp4xI2CCommandArray = I2CCommandList.ToArray();
                            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
                            if (er != 0)
                                throw new Exception("Could not send Lock-UCS command: " + er);

                            Thread.Sleep(90);
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            // ==============================
            // = Shutdown flash after write
            // ==============================

            if (worker != null)
                worker.ReportProgress(95, "Shutting down flash");

            I2CCommandList.Clear();
            // Shutdown is sent on every run that gets this far, whether or not anything was
            // written.
            I2CCommandList.Add(new SP4xI2CCommandPMFlashShutdown());

            sp4xI2CCommandArray = I2CCommandList.ToArray();
            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);
            if (er != 0)
                throw new Exception("Could not send Shutdown-Flash command!");

            // Normal mode is entered only when requested; otherwise no further mode command is
            // sent before disconnecting.
            if (new_options[4].Text == "Run after Download (Normal Mode)" && new_options[4].Checked)
            {
                // ==============================
                // = set to normal mode to run program
                // ==============================

                if (worker != null)
                    worker.ReportProgress(98, "Setting to normal mode");

                NormalMode();
            }

            // This is reached only when no earlier step threw.
            DisconnectFromSIBBoard();
        }

        /// <summary>
        /// Programs only the BRIRARA config sector at 0xB000, using test mode and raw I2C frames on
        /// SP49IFBoard instead of batched command objects. Options are read by index: 0 Erase, 1
        /// Write, 2 Lock, 3 CRCWhole. A missing Write or Lock entry throws, while Erase and
        /// CRCWhole are skipped when their Text differs. Apart from the CRC option, nothing here
        /// depends on the selected silicon version or start address. The steps are: prepare the
        /// image, optional erase, write, verify, and, for Lock without Write, a read-modify-write
        /// of the sector's last line.
        /// </summary>
        public override void ProgramHexFile_BRIRARAConfig(string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            TreeNode[] new_options = new TreeNode[options.Length];
            for (int i = 0; i < new_options.Length; i++)
                new_options[i] = DeepTreeNodeCopy(options[i]);

            // check for write option
            bool Write = true;
            // Write must sit at index 1. When it is unchecked, the file is not read and no lines
            // are written or verified.
            if (new_options[1].Text == "Write")
            {
                if (!(new_options[1].Checked))
                    Write = false;
            }
            else
                throw new Exception("No option for write found!");

            // always remove all dummy data in sensor range, else flash error!
            int[] FlashSectorStartaddress = null;
            int[] FlashSectorEndaddress = null;

            // Later line arithmetic treats 0x400 as the sector length: 0xB000 + 0x400 - 0x20 =
            // 0xB3E0 is the start of the last 32-byte line, which ends at 0xB3FF.
            FlashSectorStartaddress = new int[] { 0xB000 };                 // only BRIRARA config sector in TM
            FlashSectorEndaddress = new int[] { 0x400 };

            HexFileInterpreter HFile = new HexFileInterpreter(FlashSectorStartaddress, FlashSectorEndaddress, 0x69);

            if (Write)
                HFile.ReadInFile(FilePath);

            // add crc:
            if (new_options[3].Text == "CRCWhole" && new_options[3].Checked)
            {
                // CRCWhole is accepted only for C13 and C14; C11 throws. AppendCRC16 gets 0xB000
                // to 0xB3FC as its range and 0xB3FD as target, and 0xB3FD and 0xB3FE are removed
                // from the image first. The sector's last byte, 0xB3FF, lies outside both.
                if (_SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    // override potential sensor-values in that range from previous written hexfile (important for verification and crc!)
                    HFile.RemoveData(0xB3FD, true);
                    HFile.RemoveData(0xB3FE, true);

                    HFile.AppendCRC16(0xB000, 0xB3FC, 0xB3FD);    //2 byte separate last value of sector!
                }
                else
                {
                    throw new Exception("Not supported for this silicon version!");
                }
            }

            // check and set lock
            bool Lock = true;
            // Lock must sit at index 2. Lock with Write puts the lock byte into the image; Lock
            // without Write is handled at the end by patching the last line on the device.
            if (new_options[2].Text == "Lock")
            {
                if (!(new_options[2].Checked))
                    Lock = false;
            }
            else
                throw new Exception("No option for lock found!");

            // add lock
            if ((Lock) && (Write))
            {
                // override lock in this range in hex file:
                HFile.RemoveData(0xB3FF, true);
                // Any file value at 0xB3FF is removed first so that 0x69 takes its place. 0xB3FF
                // is the final byte of the sector (0xB000 + 0x3FF).
                HFile.AddDataOutOfRange(0xB3FF, 0x69, true); // just find again lowest and highest value again to calc area to lock
            }

            // ====================================
            //   BEGIN of in-system terminal comms
            // ====================================

            ConnectToSP49Board(false);

            if (worker != null)
                worker.ReportProgress(0, "Setting device to test-mode");

            // TestMode runs the same reset-and-release sequence as ProgrammingMode but sends the
            // test-mode enter command and does not retry the reset.
            TestMode();

            List<byte> sendBuffer = new List<byte>();
            List<SP49_InterfaceBoard_I2CFrame> i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();

            /// ======================
            // = Erase needed flash =
            // ======================

            if (new_options[0].Text == "Erase")
            {
                if (new_options[0].Checked)
                {
                    // The checksum is the byte sum of length and command: (byte)(0x80 + 5) = 0x85.
                    // The same three-byte frame opens the erase, the write loop and the lock-only
                    // path, and every transfer in this method passes 0x36 and 10000 to
                    // I2C_TransferI2CFrames.
                    byte length = 0x80;
                    byte command = 5;
                    byte checksum = (byte)(length + command);

                    /// Load page_flash_params
                    sendBuffer = new List<byte>();
                    sendBuffer.Add(0x36);
                    sendBuffer.Add(length);
                    sendBuffer.Add(checksum);
                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                    var _i2cFrames = i2cFrames.ToArray();

                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not read status of load-flash-params command!");

                    /// Erase sector
                    sendBuffer = new List<byte>();
                    // The erase frame and the check-erased frame are each followed by a 300 ms
                    // pause before the next transfer.
                    sendBuffer.Add(0x24);
                    sendBuffer.Add(0x00);// Erase all sectors
                    sendBuffer.Add(length);

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 3000));

                    _i2cFrames = i2cFrames.ToArray();

                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not send Erase-Sectors command!");

                    Thread.Sleep(300);

                    if (worker != null)
                        worker.ReportProgress(10, "Checking erase status");

                    sendBuffer = new List<byte>();
                    sendBuffer.Add(0x2a);
                    sendBuffer.Add(0x1f);

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 3000));

                    _i2cFrames = i2cFrames.ToArray();

                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not send Check-Erased command!");

                    Thread.Sleep(300);

                    // Read Status
                    i2cFrames.Clear();
                    // Read frames return their bytes in TransmitBuffer. In this erase block only
                    // the transfer result is tested, whereas the write and lock paths also require
                    // the first returned byte to be 0.
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x1, null, 0));
                    var sensorStatus = i2cFrames.ToArray();

                    if (SP49IFBoard.I2C_TransferI2CFrames(ref sensorStatus, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Erase sectors failed!");
                }
            }

            // ============================
            // Write flash content in TM =
            // ============================

            int[] addresses = null;
            int[,] hexData = null;

            if (Write)
            {
                addresses = HFile.GetLineBasedAddresses();
                hexData = HFile.GetLineBasedData(addresses);

                byte length = 0x80;
                byte command = 5;
                byte checksum = (byte)(length + command);

                // Before writing, load-flash-params is sent again, and its returned status byte
                // must be 0 before any line goes out.
                sendBuffer = new List<byte>();
                sendBuffer.Add(0x36);
                sendBuffer.Add(length);
                sendBuffer.Add(checksum);

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1));

                var _i2cFrames = i2cFrames.ToArray();

                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not send load-flash-params command!");

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x1, null, 0));
                var sensorStatus = i2cFrames.ToArray();

                if ((SP49IFBoard.I2C_TransferI2CFrames(ref sensorStatus, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (sensorStatus[0].TransmitBuffer[0] != 0))
                    throw new Exception("Could not read status of load-flash-params command!");

                for (int i = 0; i < addresses.Length; i++)
                {
                    if (worker != null)
                        worker.ReportProgress((int)(10 + (i * 1.0 / addresses.Length) * 0.4 * 100), "Writing line " + i + " of " + addresses.Length);

                    sendBuffer.Clear();
                    sendBuffer.Add(0x1E);
                    sendBuffer.Add(0xFF); // define byte
                    sendBuffer.Add(length);
                    sendBuffer.Add((byte)((addresses[i] / 256) & 0xFF));
                    sendBuffer.Add((byte)((addresses[i]) & 0xFF));

                    for (int j = 0; j < 32; j++)
                        sendBuffer.Add((byte)hexData[i, j]);

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 500));

                    _i2cFrames = i2cFrames.ToArray();
                
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not send Flash-write-line-command!");

                    Thread.Sleep(50); // depending on silicon, this is just half the time needed for erase and write!

                    // After the 50 ms pause the status frame is read, and its first returned byte
                    // must be 0 or the method throws.
                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x2, null, 0));
                    sensorStatus = i2cFrames.ToArray();
                
                    if ((SP49IFBoard.I2C_TransferI2CFrames(ref sensorStatus, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (sensorStatus[0].TransmitBuffer[0] != 0))
                        throw new Exception("Write line in TM failed!");
                }
            }

            // ===============================
            // = Verify flash content if set =
            // ===============================

            if (Write) // perform verification only if code has been written
            {
                // verify content via verify function
                int maxErrors = 0;
                bool isVerifyOK = true;
                string errorMsg = "";

                // Lines are read one at a time with a 0x21, 0x00, address-high, address-low frame.
                // The frame's last argument and the pause after it grow with consecutive failures:
                // maxErrors 0 gives 20 and 2 ms, and maxErrors 3 gives 80 and 8 ms.
                for (int i = 0; i < addresses.Length; i++)
                {
                    isVerifyOK = true;

                    if (worker != null)
                        worker.ReportProgress((int)(50 + (i * 1.0 / addresses.Length) * 0.4 * 100), "Reading line " + i + " of " + addresses.Length);

                    sendBuffer.Clear();
                    sendBuffer.Add(0x21);
                    sendBuffer.Add(0x00);
                    sendBuffer.Add((byte)((addresses[i] / 256) & 0xFF));
                    sendBuffer.Add((byte)((addresses[i]) & 0xFF));

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), (ushort)(10 * (2 + maxErrors * 2))));

                    var _i2cFrames = i2cFrames.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not send read flash-line command!");

                    Thread.Sleep(2 + (maxErrors * 2)); // Error correction

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x21, null, 0));
                    _i2cFrames = i2cFrames.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not read flash line from sensor!");

                    // All returned bytes except the last two are compared with row i of hexData.
                    for (int j = 0; j < (i2cFrames[0].TransmitBuffer.Length - 2); j++)
                    {
                        if (_i2cFrames[0].TransmitBuffer[j] != hexData[i, j])
                        {
                            isVerifyOK = false;
                            errorMsg = "Verify data failed due to mismatch!";
                        }
                    }

                    // i-- reads the same line again with the longer wait, a success resets
                    // maxErrors, and the tenth mismatch in a row throws.
                    if (!isVerifyOK)
                    {
                        isVerifyOK = true;
                        maxErrors++;
                        i--; // repeat this command with next verification
                        if (maxErrors == 10)
                        {
                            throw new Exception(errorMsg);
                        }

                    }
                    else
                    {
                        maxErrors = 0;
                    }
                }
            }

            // if LOCK and no WRITE: --> "normal" solution
            if ((Lock) && (!Write))
            {
                /// ======================
                // = Erase needed flash =
                // ======================
                byte length = 0x80;
                byte command = 5;
                byte checksum = (byte)(length + command);

                /// Load page_flash_params
                sendBuffer = new List<byte>();
                sendBuffer.Add(0x36);
                sendBuffer.Add(length);
                sendBuffer.Add(checksum);
                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                var _i2cFrames = i2cFrames.ToArray();

                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not send load-flash-params command!");

                // Read Status
                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x1, null, 0));
                var sensorStatus = i2cFrames.ToArray();

                if ((SP49IFBoard.I2C_TransferI2CFrames(ref sensorStatus, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (sensorStatus[0].TransmitBuffer[0] != 0))
                    throw new Exception("Could not read status of load-flash-params command!");

                // Read last line of BRIRARA-config sector
                sendBuffer.Clear();
                sendBuffer.Add(0x21);
                sendBuffer.Add(0x00);
                // 0xB000 + 0x400 - 0x20 = 0xB3E0, the start of the sector's last 32-byte line. Its
                // byte 31 is 0xB3FF, the same address that takes the lock byte when Lock is used
                // with Write.
                int line = (FlashSectorStartaddress[0] + FlashSectorEndaddress[0] - 0x20);
                sendBuffer.Add((byte)((line / 256) & 0xFF));
                sendBuffer.Add((byte)((line) & 0xFF));

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                _i2cFrames = i2cFrames.ToArray();

                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not send read flash-line command!");

                Thread.Sleep(5); // Error correction

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x21, null, 0));
                _i2cFrames = i2cFrames.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not read flash line from sensor!");

                // Byte 32 follows the 32 line bytes and must be 0 before the line is used.
                if (_i2cFrames[0].TransmitBuffer[32] != 0)
                    throw new Exception("Could not read flash line from sensor!");

                // Only the lock byte changes, so the rewritten line keeps the other 31 bytes it
                // held on the device.
                _i2cFrames[0].TransmitBuffer[31] = 0x69; // set lock byte at end of BRIRARA-config sector
                // GotData copies the whole received buffer, but only its first 32 bytes are
                // written back and compared.
                byte[] GotData = new byte[_i2cFrames[0].TransmitBuffer.Length];
                for (int i = 0; i < GotData.Length; i++)
                    GotData[i] = _i2cFrames[0].TransmitBuffer[i];

                // Declare here variable for next check to ensure we escape right away if we already wrote all we need.
                bool CorrectWritten = false;

                // Erase BRIRARA config sector sector
                sendBuffer.Clear();
                // This erase frame is 0x27, 0x00, 0x1F, 0x80. It is followed by a 50 ms pause and
                // a status read whose first byte must be 0.
                sendBuffer.Add(0x27);
                sendBuffer.Add(0x00);
                sendBuffer.Add(0x1F);
                sendBuffer.Add(0x80);
                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));
                _i2cFrames = i2cFrames.ToArray();

                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not send erase-line-command!");

                Thread.Sleep(50); // Error correction

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x1, null, 0));
                _i2cFrames = i2cFrames.ToArray();
                if ((SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (_i2cFrames[0].TransmitBuffer[0] != 0))
                    throw new Exception("Erase line in TM failed!");

                // Write IFC code sector
                sendBuffer.Clear();
                // The patched line is written back to the same address, using the frame layout of
                // the write loop.
                sendBuffer.Add(0x1E);
                sendBuffer.Add(0xFF); // define byte
                sendBuffer.Add(0x80);
                sendBuffer.Add((byte)((line / 256) & 0xFF));
                sendBuffer.Add((byte)((line) & 0xFF));
                for (int i = 0; i < 32; i++)
                    sendBuffer.Add(GotData[i]);

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                _i2cFrames = i2cFrames.ToArray();

                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not send Flash-write-line-command!");

                Thread.Sleep(50); // Error correction

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x2, null, 0));
                _i2cFrames = i2cFrames.ToArray();
                if ((SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (_i2cFrames[0].TransmitBuffer[0] != 0))
                    throw new Exception("Write line in TM failed!");

                // Verify
                sendBuffer.Clear();
                sendBuffer.Add(0x21);
                sendBuffer.Add(0x00);
                sendBuffer.Add((byte)((line / 256) & 0xFF));
                sendBuffer.Add((byte)((line) & 0xFF));

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                _i2cFrames = i2cFrames.ToArray();

                if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                    throw new Exception("Could not send read flash-line command!");

                Thread.Sleep(5); // Error correction

                i2cFrames.Clear();
                i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x21, null, 0));
                _i2cFrames = i2cFrames.ToArray();
                if ((SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (_i2cFrames[0].TransmitBuffer[32] != 0))
                    throw new Exception("Could not read flash line from sensor!");

                // The patch counts as done only when all 32 read-back bytes match GotData; byte 32
                // of the read-back was already required to be 0.
                CorrectWritten = true;
                for (int i = 0; i < 32; i++)
                {   
                    if(_i2cFrames[0].TransmitBuffer[i] != GotData[i])
                        CorrectWritten = false;
                }

                // On mismatch, the 0x24 erase and 0x2a check-erased sequence from the Erase option
                // is sent, its status must be 0, and then the method throws, so a failed lock
                // attempt never returns normally.
                if (!CorrectWritten)
                {
                    // verification failed: erase the sector, then report back
                    sendBuffer = new List<byte>();
                    sendBuffer.Add(0x24);
                    sendBuffer.Add(0x00);// Erase all sectors
                    sendBuffer.Add(length);

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                    _i2cFrames = i2cFrames.ToArray();

                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not send Erase-Sectors command!");

                    Thread.Sleep(300);

                    if (worker != null)
                        worker.ReportProgress(10, "Checking erase status");

                    sendBuffer = new List<byte>();
                    sendBuffer.Add(0x2a);
                    sendBuffer.Add(0x1f);

                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 0, sendBuffer.ToArray(), 1500));

                    _i2cFrames = i2cFrames.ToArray();

                    if (SP49IFBoard.I2C_TransferI2CFrames(ref _i2cFrames, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK)
                        throw new Exception("Could not send Check-Erased command!");

                    Thread.Sleep(300);

                    // Read Status
                    i2cFrames.Clear();
                    i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x1, null, 0));
                    sensorStatus = i2cFrames.ToArray();

                    if ((SP49IFBoard.I2C_TransferI2CFrames(ref sensorStatus, 0x36, 10000) != SP49_InterfaceBoard_Library.SP49_InterfaceBoard_StatusValue.SP49_InterfaceBoard_Status_OK) || (sensorStatus[0].TransmitBuffer[0] != 0))
                        throw new Exception("Erase sectors failed!");

                    throw new Exception("Error verifying. IFC-Config sector was erased to be sure.");
                }
            }
        }

        /// <summary>
        /// Copies Name, Text and Checked and recurses into the children, so the copy has the option
        /// tree's shape. Other TreeNode properties are not carried over, and the copies belong to
        /// no TreeView.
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
        /// The same name is returned whatever silicon version is selected.
        /// </summary>
        public override string GetDeviceName()
        {
            return "SP40";
        }

        /// <summary>
        /// Opens its own session: connect, enter programming mode, send one read-ID command,
        /// disconnect. The options argument is not read. The result is the command's receive buffer
        /// without its last two bytes.
        /// </summary>
        public override byte[] ReadSensorID(TreeNode[] options)
        {
            ConnectToSP4xProgBoard(false);

            ProgrammingMode();

            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();
            I2CCommandList.Add(new SP4xI2CCommandPMReadId());

            SP4xI2CCommand[] cmdArray = I2CCommandList.ToArray();
            if (BoardInterface.SP40Board_ExecuteMulI2CCommands(cmdArray) != 0)
                throw new Exception("Could not send ReadID-command!");

            byte[] ret = new byte[cmdArray[0].ReceiveBuffer.Length - 2];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = cmdArray[0].ReceiveBuffer[i];

            DisconnectFromSIBBoard();

            return ret;
        }

        /// <summary>
        /// Uses the same session pattern as ReadSensorID with one acceleration measurement, passing
        /// 0x0184 as the command's argument; worker is not used.
        /// </summary>
        public override int[] ReadA(BackgroundWorker worker)
        {
            ConnectToSP4xProgBoard(false);

            ProgrammingMode();

            ushort StandardFunctionalCheckId = 0x0184;

            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();
            I2CCommandList.Add(new SP4xI2CCommandPMMeasureAcceleration(StandardFunctionalCheckId));

            SP4xI2CCommand[] cmdArray = I2CCommandList.ToArray();
            if (BoardInterface.SP40Board_ExecuteMulI2CCommands(cmdArray) != 0)
                throw new Exception("Could not read Acceleration from sensor!");

            byte[] ret = new byte[cmdArray[0].ReceiveBuffer.Length - 2];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = cmdArray[0].ReceiveBuffer[i];

            DisconnectFromSIBBoard();

            // The first five returned bytes are unpacked big-endian: bytes 3–4 and bytes 1–2 each
            // form a 16-bit value, and byte 0 is passed through. Example: 01 12 34 56 78 gives
            // {0x5678 = 22136, 0x1234 = 4660, 1}. The receive buffer must yield at least five
            // bytes.
            return new int[] { ret[3] * 256 + ret[4], (ret[1] * 256 + ret[2]), ret[0] };
        }

        /// <summary>
        /// The pressure counterpart of ReadA, with the same 0x0184 argument and the same unpacking.
        /// </summary>
        public override int[] ReadP(BackgroundWorker worker)
        {
            ConnectToSP4xProgBoard(false);

            ProgrammingMode();

            ushort StandardFunctionalCheckId = 0x0184;

            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();
            I2CCommandList.Add(new SP4xI2CCommandPMMeasurePressure(StandardFunctionalCheckId));

            SP4xI2CCommand[] cmdArray = I2CCommandList.ToArray();
            if (BoardInterface.SP40Board_ExecuteMulI2CCommands(cmdArray) != 0)
                throw new Exception("Could not read Pressure from sensor!");

            byte[] ret = new byte[cmdArray[0].ReceiveBuffer.Length - 2];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = cmdArray[0].ReceiveBuffer[i];

            DisconnectFromSIBBoard();

            return new int[] { ret[3] * 256 + ret[4], (ret[1] * 256 + ret[2]), ret[0] };
        }

        /// <summary>
        /// Temperature measurement whose command takes no argument; the session and the unpacking
        /// are the same as in ReadA.
        /// </summary>
        public override int[] ReadT(BackgroundWorker worker)
        {
            ConnectToSP4xProgBoard(false);

            ProgrammingMode();

            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();
            I2CCommandList.Add(new SP4xI2CCommandPMMeasureTemperature());

            SP4xI2CCommand[] cmdArray = I2CCommandList.ToArray();
            if (BoardInterface.SP40Board_ExecuteMulI2CCommands(cmdArray) != 0)
                throw new Exception("Could not read Pressure from sensor!");

            byte[] ret = new byte[cmdArray[0].ReceiveBuffer.Length - 2];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = cmdArray[0].ReceiveBuffer[i];

            DisconnectFromSIBBoard();

            return new int[] { ret[3] * 256 + ret[4], (ret[1] * 256 + ret[2]), ret[0] };
        }

        /// <summary>
        /// Voltage measurement, with the same session and unpacking as ReadT.
        /// </summary>
        public override int[] ReadV(BackgroundWorker worker)
        {
            ConnectToSP4xProgBoard(false);

            ProgrammingMode();

            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();
            I2CCommandList.Add(new SP4xI2CCommandPMMeasureVoltage());

            SP4xI2CCommand[] cmdArray = I2CCommandList.ToArray();
            if (BoardInterface.SP40Board_ExecuteMulI2CCommands(cmdArray) != 0)
                throw new Exception("Could not read Temperature from sensor!");

            byte[] ret = new byte[cmdArray[0].ReceiveBuffer.Length - 2];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = cmdArray[0].ReceiveBuffer[i];

            DisconnectFromSIBBoard();

            return new int[] { ret[3] * 256 + ret[4], (ret[1] * 256 + ret[2]), ret[0] };
        }

        /// <summary>
        /// Performs a hard reset, releases the device into non-isolated run, then sends the
        /// enter-programming-mode command, with 20 ms between steps. Only the reset step is
        /// retried, once, after 10 ms; any other failure throws. Each call restarts the device,
        /// which is why every session begins with it.
        /// </summary>
        private void ProgrammingMode()
        {
            // Reset-event: Pull hard-reset
            SP4xFTDIBoardInterface_NET.FT_STATUS er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.ResetDUT);
            if (er != 0)
            {
                Thread.Sleep(10);
                er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.ResetDUT);
                if (er != 0)
                    throw new Exception("Could not put device into Reset!");
            }

            // Both 20 ms pauses come before any I2C traffic; the enter command is sent only after
            // the device has been reset and released.
            Thread.Sleep(20);

            // Run DUT (Non-Isolated)
            er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.RunDUTNonIsolated);
            if (er != 0)
                throw new Exception("Could not put device out of Reset!");

            Thread.Sleep(20);

            // Send Programming-Mode enter command
            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(new SP4xI2CCommand[] { new SP4xI2CCommandEnterPM() });
            if (er != 0)
                throw new Exception("Could not send enter PM command: " + er);
        }

        /// <summary>
        /// Uses the same sequence as ProgrammingMode with the test-mode enter command, and without
        /// the retry on the reset step.
        /// </summary>
        private void TestMode()
        {
            // Reset-event: Pull hard-reset
            SP4xFTDIBoardInterface_NET.FT_STATUS er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.ResetDUT);
            if (er != 0)
                throw new Exception("Could not put device into Reset!");

            Thread.Sleep(20);

            // Run DUT (Non-Isolated)
            er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.RunDUTNonIsolated);
            if (er != 0)
                throw new Exception("Could not put device out of Reset!");

            Thread.Sleep(20);

            // Send Test-Mode enter command
            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(new SP4xI2CCommand[] { new SP4xI2CCommandEnterTM() });
            if (er != 0)
                throw new Exception("Could not send enter TM command: " + er);
        }
        /// <summary>
        /// Set Sensor to Normal Mode after programming
        /// </summary>
        private void NormalMode()
        {
            // Reset-event: Pull hard-reset
            SP4xFTDIBoardInterface_NET.FT_STATUS er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.ResetDUT);
            if (er != 0)
                throw new Exception("Could not put device into Reset!");

            Thread.Sleep(20);

            // Run DUT (Non-Isolated)
            er = BoardInterface.SP40Board_SetPinMode(SP40Board_TargetPinMode.RunDUTNonIsolated);
            if (er != 0)
                throw new Exception("Could not put device out of Reset!");

            Thread.Sleep(20);

            // Send Normal-Mode enter command
            er = BoardInterface.SP40Board_ExecuteMulI2CCommands(new SP4xI2CCommand[] { new SP4xI2CCommandEnterNM() });
            if (er != 0)
                throw new Exception("Could not send enter NM command: " + er);
        }

        /// <summary>
        /// Reads the code sector, plus the extended code sector for 0xB800, line by line into a new
        /// HexFileInterpreter. It then judges the lock state from the bytes read, applies
        /// RemoveSectorEndZeros, and switches the device to normal mode. The other two readout
        /// methods follow the same steps with different sector tables.
        /// </summary>
        public override HexFileInterpreter ReadoutCustomerCodeFlash(BackgroundWorker worker)
        {
            int[] FlashSectorStartaddress = null;
            int[] FlashSectorEndaddress = null;

            if (_SelectedStartadresses == 0xB800)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xC000, 0xB800 };                         // c000 (49152) code sector, B800 (47104) ext. code sector
                    FlashSectorEndaddress = new int[] { 0x2fff, 0x07FF };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else if (_SelectedStartadresses == 0xC000)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xC000 };                                 // c000 (49152) code sector
                    FlashSectorEndaddress = new int[] { 0x2fff };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            HexFileInterpreter HFile = new HexFileInterpreter(FlashSectorStartaddress, FlashSectorEndaddress, 0x69);
            
            // ====================================
            //   BEGIN of in-system terminal comms
            // ====================================

            ConnectToSP4xProgBoard(false);

            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");

            ProgrammingMode();

            /// ========= LINE-BY-LINE-READ ============;

            int LineCount = 0;
            for (var a = 0; a < FlashSectorEndaddress.Length; a++)
                LineCount += FlashSectorEndaddress[a];
            // Example for 0xB800: extents 0x2FFF + 0x7FF = 12287 + 2047 = 14334 bytes, and 14334 /
            // 32 = 447.9 rounds up to 448 lines; the total is used only for progress.
            LineCount = (int)Math.Ceiling(LineCount / 32.0); // one line correspond to 32 bytes

            int CurrentLine = 0;
            int CurrentAddress = 0;
            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();

            int ErrorCounter = 0;
            bool verifyOK = true;
            string errorMessage = "";

            int MaxI2CCommandsPerTransaction = 20;
            // Offsets start at 0 in each sector and step by 32 while below the extent. For 0x2FFF
            // the last read starts at offset 12256, giving 384 lines; 0x7FF gives 64 lines. Up to
            // 20 read commands form one transaction.
            for (int j = 0; j < FlashSectorStartaddress.Length; j++)
            {
                while (CurrentAddress < FlashSectorEndaddress[j])
                {
                    if (worker != null)
                        worker.ReportProgress(5 + (int)((CurrentLine * 1.0 / LineCount) * 100), "Reading line " + CurrentLine + " of " + LineCount);

                    I2CCommandList.Clear();

                    for (int i = 0; i < MaxI2CCommandsPerTransaction; i++)
                    {
                        // last data line reached?
                        if (CurrentAddress >= FlashSectorEndaddress[j])
                            break;

                        I2CCommandList.Add(new SP4xI2CCommandPMReadLine((ushort)(FlashSectorStartaddress[j] + CurrentAddress)));

                        CurrentLine++;
                        CurrentAddress += 32;
                    }

                    var sp4xI2CCommandArray = I2CCommandList.ToArray();
                    FT_STATUS er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);

                    if (er != 0)
                    {
                        verifyOK = false;
                        errorMessage = "Could not send read flash-line commands: " + er;
                    }

                    if (verifyOK)
                    {
                        for (int i = 0; i < sp4xI2CCommandArray.Length; i++)
                        {
                            for (int k = 0; k < 32; k++)
                            {
                                // CurrentAddress has already moved past the batch, so subtracting
                                // the batch size recovers the batch's first offset. Example: a
                                // batch of 20 starting at offset 0 leaves CurrentAddress at 640,
                                // and byte k of command i lands at start + 640 - 640 + 32i + k.
                                // Only the first 32 bytes of each buffer are stored.
                                HFile.AddDataIncCRC(FlashSectorStartaddress[j] + CurrentAddress - (sp4xI2CCommandArray.Length * 32) + (i * 32) + k, sp4xI2CCommandArray[i].ReceiveBuffer[k], false);
                            }
                        }
                    }

                    // A failed transfer rewinds CurrentAddress and CurrentLine by the whole batch,
                    // so the same lines are read again. A success resets the counter, and ten
                    // failures in a row throw.
                    if (!verifyOK)
                    {
                        verifyOK = true;
                        ErrorCounter++;
                        CurrentAddress -= 32 * sp4xI2CCommandArray.Length;  // try again
                        CurrentLine -= sp4xI2CCommandArray.Length;  // try again

                        if (ErrorCounter == 10)
                        {
                            throw new Exception(errorMessage);
                        }
                    }
                    else
                    {
                        ErrorCounter = 0;
                    }
                }

                // Offsets are relative to each sector, so they restart at 0 for the next table
                // entry.
                CurrentAddress = 0;
            }

            // try to detect locking status by reading in customer area and looking for 0xff as byte (deepest level of user info block)

            bool[] ByteFoundButNotInLastSector = new bool[FlashSectorEndaddress.Length];
            // Each sector starts flagged true, and its flag is cleared once a byte other than 0xFF
            // is seen inside it. FoundFFOutOfLastSector becomes true, and the scan stops, as soon
            // as every sector has such a byte.
            for (var i = 0; i < ByteFoundButNotInLastSector.Length; i++)
                ByteFoundButNotInLastSector[i] = true;

            bool FoundFFOutOfLastSector = false;

            for (int i = 0; i < HFile.DataPairs.Count; i++)
            {
                if (HFile.DataPairs[i][1] != 0xff)
                {
                    int foundSector = -1;
                    for (int j = 0; j < FlashSectorStartaddress.Length; j++)
                    {
                        // The upper bound start + extent + 1 is exclusive: 0xC000 + 0x2FFF + 1 =
                        // 0xF000, so 0xEFFF still belongs to the code sector. DataPairs entries
                        // are used as [address, value].
                        if (HFile.DataPairs[i][0] >= FlashSectorStartaddress[j] && HFile.DataPairs[i][0] < (FlashSectorStartaddress[j] + FlashSectorEndaddress[j] + 1))
                        {
                            foundSector = j;
                        }
                    }
                    ByteFoundButNotInLastSector[foundSector] = false;
                    FoundFFOutOfLastSector = true;

                    for (int j = 0; j < ByteFoundButNotInLastSector.Length; j++)
                    {
                        if (ByteFoundButNotInLastSector[j])
                        {
                            FoundFFOutOfLastSector = false;
                            break;
                        }
                    }

                    if (FoundFFOutOfLastSector)
                        break;
                }
            }

            // _LockedStatus ends true when at least one sector read has no byte other than 0xFF
            // among HFile.DataPairs, and false when every sector has one. _LockedStatusByte is set
            // to 0xFF alongside.
            HFile._LockedStatus = !FoundFFOutOfLastSector;
            HFile._LockedStatusByte = 0xFF;

            // RemoveSectorEndZeros runs only after the lock scan, so the scan sees the data
            // exactly as read.
            HFile.RemoveSectorEndZeros();

            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");

            // The readout ends by switching the device to normal mode before returning the filled
            // interpreter.
            NormalMode();


            return HFile;
        }

        /// <summary>
        /// Runs the same readout as ReadoutCustomerCodeFlash for the user config sector alone,
        /// 0xF300 with extent 0xFF in both layouts. 255 bytes give ceil(255 / 32) = 8 lines, which
        /// fit in one transaction.
        /// </summary>
        public override HexFileInterpreter ReadoutUserConfigSectorFlash(BackgroundWorker worker)
        { 
            int[] FlashSectorStartaddress = null;
            int[] FlashSectorEndaddress = null;

            if (_SelectedStartadresses == 0xB800)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xF300 };                        // F300 (62208) UCB sector
                    FlashSectorEndaddress = new int[] { 0xFF  };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else if (_SelectedStartadresses == 0xC000)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xF300 };                         // F300 (62208) UCB sector
                    FlashSectorEndaddress = new int[] { 0xFF };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            HexFileInterpreter HFile = new HexFileInterpreter(FlashSectorStartaddress, FlashSectorEndaddress, 0x69);
            // ====================================
            //   BEGIN of in-system terminal comms
            // ====================================

            ConnectToSP4xProgBoard(false);

            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");

            ProgrammingMode();

            /// ========= LINE-BY-LINE-READ ============;

            int LineCount = 0;
            for(var a=0;a<FlashSectorEndaddress.Length;a++)
                LineCount += FlashSectorEndaddress[a];
            LineCount = (int)Math.Ceiling(LineCount / 32.0); // one line correspond to 32 bytes

            int CurrentLine = 0;
            int CurrentAddress = 0;
            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();

            int ErrorCounter = 0;
            bool verifyOK = true;
            string errorMessage = "";

            int MaxI2CCommandsPerTransaction = 20;
            for (int j = 0; j < FlashSectorStartaddress.Length; j++)
            {
                while (CurrentAddress < FlashSectorEndaddress[j])
                {
                    if (worker != null)
                        worker.ReportProgress(5 + (int)((CurrentLine * 1.0 / LineCount) * 100), "Reading line " + CurrentLine + " of " + LineCount);

                    I2CCommandList.Clear();

                    for (int i = 0; i < MaxI2CCommandsPerTransaction; i++)
                    {
                        // last data line reached?
                        if (CurrentAddress >= FlashSectorEndaddress[j])
                            break;

                        I2CCommandList.Add(new SP4xI2CCommandPMReadLine((ushort)(FlashSectorStartaddress[j] + CurrentAddress)));

                        CurrentLine++;
                        CurrentAddress += 32;
                    }

                    var sp4xI2CCommandArray = I2CCommandList.ToArray();
                    FT_STATUS er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);

                    if (er != 0)
                    {
                        verifyOK = false;
                        errorMessage = "Could not send read flash-line commands: " + er;
                    }

                    if (verifyOK)
                    {
                        for (int i = 0; i < sp4xI2CCommandArray.Length; i++)
                        {
                            for (int k = 0; k < 32; k++)
                            {
                                HFile.AddDataIncCRC(FlashSectorStartaddress[j] + CurrentAddress - (sp4xI2CCommandArray.Length * 32) + (i * 32) + k, sp4xI2CCommandArray[i].ReceiveBuffer[k], false);
                            }
                        }
                    }

                    if (!verifyOK)
                    {
                        verifyOK = true;
                        ErrorCounter++;
                        CurrentAddress -= 32 * sp4xI2CCommandArray.Length;  // try again
                        CurrentLine -= sp4xI2CCommandArray.Length;  // try again

                        if (ErrorCounter == 10)
                        {
                            throw new Exception(errorMessage);
                        }
                    }
                    else
                    {
                        ErrorCounter = 0;
                    }
                } 

                CurrentAddress = 0;
            }

            // try to detect locking status by reading in customer area and looking for 0xff as byte (deepest level of user info block)

            bool[] ByteFoundButNotInLastSector = new bool[FlashSectorEndaddress.Length];
            for (var i = 0; i < ByteFoundButNotInLastSector.Length; i++)
                ByteFoundButNotInLastSector[i] = true;

            bool FoundFFOutOfLastSector = false;

            // With a single sector, _LockedStatus ends true exactly when no byte other than 0xFF
            // was read.
            for (int i = 0; i < HFile.DataPairs.Count; i++)
            {
                if (HFile.DataPairs[i][1] != 0xff)
                {
                    int foundSector = -1;
                    for (int j = 0; j < FlashSectorStartaddress.Length; j++)
                    {
                        if (HFile.DataPairs[i][0] >= FlashSectorStartaddress[j] && HFile.DataPairs[i][0] < (FlashSectorStartaddress[j] + FlashSectorEndaddress[j] + 1))
                        {
                            foundSector = j;
                        }
                    }
                    ByteFoundButNotInLastSector[foundSector] = false;
                    FoundFFOutOfLastSector = true;

                    for (int j = 0; j < ByteFoundButNotInLastSector.Length; j++)
                    {
                        if (ByteFoundButNotInLastSector[j])
                        {
                            FoundFFOutOfLastSector = false;
                            break;
                        }
                    }

                    if (FoundFFOutOfLastSector)
                        break;
                }
            }

            HFile._LockedStatus = !FoundFFOutOfLastSector;
            HFile._LockedStatusByte = 0xFF;

            HFile.RemoveSectorEndZeros();

            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");

            NormalMode();
            

            return HFile;
        }

        /// <summary>
        /// A short session: connect, reset into normal mode, disconnect.
        /// </summary>
        public override void SetNormalMode()
        {
            ConnectToSP4xProgBoard(false);

            NormalMode();

            DisconnectFromSIBBoard();
        }

        /// <summary>
        /// Reads 0xB000 with extent 0x3FF in both layouts. 1023 bytes give 32 lines (offsets 0 to
        /// 992), read as one transaction of 20 and one of 12.
        /// </summary>
        public override HexFileInterpreter ReadoutBRIRARAConfigFlash(BackgroundWorker worker)
        {
            int[] FlashSectorStartaddress = null;
            int[] FlashSectorEndaddress   = null;

            if (_SelectedStartadresses == 0xB800)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xB000 };                         // B000 (45056) config sector
                    FlashSectorEndaddress   = new int[] { 0x3FF };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else if (_SelectedStartadresses == 0xC000)
            {
                if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    FlashSectorStartaddress = new int[] { 0xB000 };                         // B000 (45056) config sector
                    FlashSectorEndaddress   = new int[] { 0x3FF };
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            HexFileInterpreter HFile = new HexFileInterpreter(FlashSectorStartaddress, FlashSectorEndaddress, 0x69);
            
            // ====================================
            //   BEGIN of in-system terminal comms
            // ====================================

            ConnectToSP4xProgBoard(false);

            if (worker != null)
                worker.ReportProgress(5, "Setting device to programming-mode");

            ProgrammingMode();

            /// ========= LINE-BY-LINE-READ ============;

            int LineCount = 0;
            for (var a = 0; a < FlashSectorEndaddress.Length; a++)
                LineCount += FlashSectorEndaddress[a];
            LineCount = (int)Math.Ceiling(LineCount / 32.0); // one line correspond to 32 bytes

            int CurrentLine = 0;
            int CurrentAddress = 0;
            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            I2CCommandList.Clear();

            int ErrorCounter = 0;
            bool verifyOK = true;
            string errorMessage = "";

            int MaxI2CCommandsPerTransaction = 20;
            for (int j = 0; j < FlashSectorStartaddress.Length; j++)
            {
                while (CurrentAddress < FlashSectorEndaddress[j])
                {
                    if (worker != null)
                        worker.ReportProgress(5 + (int)((CurrentLine * 1.0 / LineCount) * 100), "Reading line " + CurrentLine + " of " + LineCount);

                    I2CCommandList.Clear();

                    for (int i = 0; i < MaxI2CCommandsPerTransaction; i++)
                    {
                        // last data line reached?
                        if (CurrentAddress >= FlashSectorEndaddress[j])
                            break;

                        I2CCommandList.Add(new SP4xI2CCommandPMReadLine((ushort)(FlashSectorStartaddress[j] + CurrentAddress)));

                        CurrentLine++;
                        CurrentAddress += 32;
                    }

                    var sp4xI2CCommandArray = I2CCommandList.ToArray();
                    FT_STATUS er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);

                    if (er != 0)
                    {
                        verifyOK = false;
                        errorMessage = "Could not send read flash-line commands: " + er;
                    }

                    if (verifyOK)
                    {
                        for (int i = 0; i < sp4xI2CCommandArray.Length; i++)
                        {
                            for (int k = 0; k < 32; k++)
                            {
                                HFile.AddDataIncCRC(FlashSectorStartaddress[j] + CurrentAddress - (sp4xI2CCommandArray.Length * 32) + (i * 32) + k, sp4xI2CCommandArray[i].ReceiveBuffer[k], false);
                            }
                        }
                    }

                    if (!verifyOK)
                    {
                        verifyOK = true;
                        ErrorCounter++;
                        CurrentAddress -= 32 * sp4xI2CCommandArray.Length;  // try again
                        CurrentLine -= sp4xI2CCommandArray.Length;  // try again

                        if (ErrorCounter == 10)
                        {
                            throw new Exception(errorMessage);
                        }
                    }
                    else
                    {
                        ErrorCounter = 0;
                    }
                }

                CurrentAddress = 0;
            }

            // try to detect locking status by reading in customer area and looking for 0xff as byte (deepest level of user info block)

            bool[] ByteFoundButNotInLastSector = new bool[FlashSectorEndaddress.Length];
            for (var i = 0; i < ByteFoundButNotInLastSector.Length; i++)
                ByteFoundButNotInLastSector[i] = true;

            bool FoundFFOutOfLastSector = false;

            for (int i = 0; i < HFile.DataPairs.Count; i++)
            {
                if (HFile.DataPairs[i][1] != 0xff)
                {
                    int foundSector = -1;
                    for (int j = 0; j < FlashSectorStartaddress.Length; j++)
                    {
                        if (HFile.DataPairs[i][0] >= FlashSectorStartaddress[j] && HFile.DataPairs[i][0] < (FlashSectorStartaddress[j] + FlashSectorEndaddress[j] + 1))
                        {
                            foundSector = j;
                        }
                    }
                    ByteFoundButNotInLastSector[foundSector] = false;
                    FoundFFOutOfLastSector = true;

                    for (int j = 0; j < ByteFoundButNotInLastSector.Length; j++)
                    {
                        if (ByteFoundButNotInLastSector[j])
                        {
                            FoundFFOutOfLastSector = false;
                            break;
                        }
                    }

                    if (FoundFFOutOfLastSector)
                        break;
                }
            }

            HFile._LockedStatus = !FoundFFOutOfLastSector;
            HFile._LockedStatusByte = 0xFF;

            HFile.RemoveSectorEndZeros();

            if (worker != null)
                worker.ReportProgress(98, "Setting to normal mode");

            NormalMode();
            

            return HFile;
        }

        public override byte[] ReadFlashData(int adress, int count)
        {
            List<SP4xI2CCommand> I2CCommandList = new List<SP4xI2CCommand>();
            // adress is rounded down to the start of its line, and every read address is derived
            // from that start.
            int line = (adress / 32) * 32;

            ConnectToSP4xProgBoard(false);
            ProgrammingMode();

            int numberOfLines = (int)Math.Ceiling(((adress % 32) + count) / 32.0);
            byte[] data = new byte[numberOfLines * 32];

            int batchCounter = 0;
            // Lines are requested ten per transaction. A failed transfer throws at once, without
            // the retries the readout methods use.
            while (batchCounter < numberOfLines)
            {
                int MaxI2CCommandsPerTransaction = 10;

                I2CCommandList.Clear();
                for (int i = 0; i < MaxI2CCommandsPerTransaction; i++)
                {
                    if ((batchCounter + i) >= numberOfLines)
                        break;

                    // Each line address is the first line plus 32 × (lines already done + position
                    // in this batch).
                    I2CCommandList.Add(new SP4xI2CCommandPMReadLine((ushort)(line +( batchCounter*32) +(i*32))));
                }
                var sp4xI2CCommandArray = I2CCommandList.ToArray();
                FT_STATUS er = BoardInterface.SP40Board_ExecuteMulI2CCommands(sp4xI2CCommandArray);

                if (er != 0)
                    throw new Exception("Could not send read flash-line commands: " + er);

                for (int i = 0; i < sp4xI2CCommandArray.Length; i++)
                {
                    // As elsewhere, the last two bytes of each receive buffer are not copied.
                    for (int k = 0; k < (sp4xI2CCommandArray[i].ReceiveBuffer.Length - 2); k++)
                    {
                        data[((batchCounter+i) * 32) + k] = sp4xI2CCommandArray[i].ReceiveBuffer[k];
                    }
                }

                // batchCounter advances by the number of commands actually sent: ten per batch,
                // and fewer for the final one.
                batchCounter += sp4xI2CCommandArray.Length;
            }


            // The count bytes are taken starting at the in-line offset of adress, skipping the
            // leading bytes of the first line.
            byte[] ret  = new byte[count];
            for (int i = 0; i < count; i++)
                ret[i] = data[(adress%32)+i];

            DisconnectFromSIBBoard();

            return ret;
        }
    }
}
