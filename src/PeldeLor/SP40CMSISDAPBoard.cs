/*
 * Drives an SP40 sensor through the SP49 interface board over I2C at device address 0x36. It
 * publishes option trees and check/uncheck rule strings for the selected silicon version and start
 * address, programs a hex file into code flash in programming mode, and programs the BRIRARA
 * config sector in test mode. It also reads flash sectors back into HexFileInterpreter objects and
 * reads an ID and four three-value readings. The shared fields _SelectedSiliconVersion and
 * _SelectedStartadresses pick the sector layout; only C11, C13 or C14 with 0xB800 or 0xC000 are
 * accepted. Each device operation calls ConnectToSP49Board, then ProgrammingMode or TestMode,
 * before sending any command frame.
 */
using System;
using System.Windows.Forms;
using PeldeLor.Core;
using SP49_InterfaceBoard_Library;
using System.Collections.Generic;
using System.Threading;

namespace PeldeLor
{
    /// <summary>
    /// Subclass of ProgrammerMainboard for the SP40. Every sensor transfer goes through
    /// SP49IFBoard.I2C_TransferI2CFrames with 0x36 as the device address. Frames built with false
    /// carry bytes to send, and frames built with true and a byte count are reads whose received
    /// bytes are then taken from TransmitBuffer. Programming-mode frames end in a CRC16-CCITT
    /// seeded with 0xFFFF, high byte first, and the replies carry the same two-byte trailer. A read
    /// count therefore includes the CRC: 34 means 32 data bytes plus CRC, and 3 means one status
    /// byte plus CRC.
    /// </summary>
    class SP40CMSISDAPBoard : ProgrammerMainboard
    {
        /// <summary>
        /// Starts with no valid selection. The empty version string and 0xFFFF match none of the
        /// layout branches, so GetOptionsTree yields no nodes and the programming and readout
        /// methods throw until a caller sets a listed version and start address.
        /// </summary>
        public SP40CMSISDAPBoard(SP49BoardDevice Board)
        {
            SiliconVersions = new string[] {"C11", "C13", "C14"};
            // These two values are the only start addresses the layout branches accept. The
            // options, programming and readout methods compare _SelectedStartadresses with 0xB800
            // and 0xC000 directly instead of reading this array.
            Startadresses = new uint[] {47104, 49152 };//0xB800 , 0xC000
            _SelectedMainBoard = Board;
            _SelectedSiliconVersion = "";
            _SelectedStartadresses = 0xFFFF;
            // Fills the advanced-feature list once per instance, as the last step of construction.
            AddAdvancedFeatures();
        }

        /// <summary>
        /// Appends the nine advanced features this board supports, creating the list first if it is
        /// still null. List.Add does not skip entries already present, so a second call would list
        /// every feature twice.
        /// </summary>
        private void AddAdvancedFeatures()
        {
            if (SupportedAdvancedFeatures == null)
            {
                SupportedAdvancedFeatures = new List<AdvancedFeature>();
            }
            //Add the implemented advanced features for this device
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
        /// Builds the option tree whose top-level order and node texts ProgramHexFile depends on.
        /// ProgramHexFile finds each option by position and also compares its Text, so renaming a
        /// node here either silently turns the matching step off or makes programming throw. If the
        /// selection matches no layout, an empty array is returned.
        /// </summary>
        public override TreeNode[] GetOptionsTree()
        {
            // Stays empty when neither layout matches, which includes the constructor's initial
            // selection.
            TreeNode[] nodes = new TreeNode[] {};
            // The two blocks test different start addresses, so at most one of them replaces the
            // array.
            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    // In the 0xB800 layout the Erase Flash children are Code, User Config and
                    // Extended in that order, while Set Lock lists Extended, Code and User Config.
                    // ProgramHexFile reads these children by position in exactly these orders, so
                    // reordering them here requires the same change to its index checks.
                    nodes = new TreeNode[] {
                        new TreeNode("Program Flash") //Index 0
                        {
                            // Program Flash starts checked, so a plain run writes the file unless
                            // the user clears it.
                            Checked = true,
                        },

                        new TreeNode("Erase Flash", new TreeNode[]{//Index 1
                            new TreeNode("Code Sector") {Checked = true},
                            new TreeNode("User Config Sector"),
                            new TreeNode("Extended Code Sector")
                        }){
                            Checked = true,
                        },

                        new TreeNode("Set Lock", new TreeNode[] { //Index 2
                            new TreeNode("Extended Code Sector"),
                            new TreeNode("Code Sector"),
                            new TreeNode("User Config Sector")
                        }),

                        new TreeNode("Verify Flash",new TreeNode[] { //Index 3
                            new TreeNode("Use CRC-method instead of read-back")
                        })
                        {
                            Checked = true,
                        },

                        new TreeNode("Run after Download (Normal Mode)") //Index 4
                        {
                            Checked = true,
                        },
                    };
                }
            }
            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xC000)
                {
                    // The 0xC000 layout has no Extended Code Sector. Erase Flash and Set Lock each
                    // hold Code Sector at child 0 and User Config Sector at child 1, which are the
                    // positions ProgramHexFile reads for this start address.
                    nodes = new TreeNode[] {
                        new TreeNode("Program Flash") //Index 0
                        {
                            Checked = true,
                        },

                        new TreeNode("Erase Flash", new TreeNode[]{//Index 1
                            new TreeNode("Code Sector") {Checked = true},
                            new TreeNode("User Config Sector")
                        }){
                            Checked = true,
                        },

                        new TreeNode("Set Lock", new TreeNode[] { //Index 2
                            new TreeNode("Code Sector"),
                            new TreeNode("User Config Sector")
                        }),

                        new TreeNode("Verify Flash",new TreeNode[] { //Index 3
                            new TreeNode("Use CRC-method instead of read-back")
                        })
                        {
                            Checked = true,
                        },

                        new TreeNode("Run after Download (Normal Mode)") //Index 4
                        {
                            Checked = true,
                        },
                    };
                }
            }
            return nodes;
        }

        /// <summary>
        /// Returns rule strings for the option tree. Each string has four semicolon-separated
        /// fields: a Check or Uncheck trigger, a node path, a Checks or Unchecks effect and a
        /// target path. Paths join parent and child texts with -&gt;, so they must match the texts
        /// produced by GetOptionsTree exactly. The keywords _all and _allifallunchecked appear in
        /// the child position of a path.
        /// </summary>
        public override string[] GetOptionsRules()
        {
            // When neither layout matches, an array holding one empty string is returned rather
            // than an empty array.
            string[] rules = new string[] { "" };
            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xB800)
                {
                    // The 0xB800 rules chain the locks. Checking the User Config lock checks the
                    // Code lock, and checking the Code lock checks the Extended lock; unchecking
                    // Extended unchecks Code, and unchecking Code unchecks User Config. Checking
                    // the Extended erase checks every erase child, and unchecking the Code or User
                    // Config erase unchecks Extended. This matches ProgramHexFile, where any
                    // Extended erase selection is sent as the single 0x02 request.
                    rules = new string[] { 
                        "Check;Set Lock;Checks;Set Lock->_allifallunchecked",
                        "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked",
                        "Uncheck;Erase Flash->_all;Unchecks;Erase Flash",
                        "Uncheck;Set Lock->_all;Unchecks;Set Lock",
                        "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector",
                        "Uncheck;Set Lock->Extended Code Sector;Unchecks;Set Lock->Code Sector",
                        "Check;Set Lock->Code Sector;Checks;Set Lock->Extended Code Sector",
                        "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector",
                        "Check;Erase Flash->Extended Code Sector;Checks;Erase Flash->_all",
                        "Uncheck;Erase Flash->Code Sector;Unchecks;Erase Flash->Extended Code Sector",
                        "Uncheck;Erase Flash->User Config Sector;Unchecks;Erase Flash->Extended Code Sector",
                    };
                }
            }
            if (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
            {
                if (_SelectedStartadresses == 0xC000)
                {
                    // The 0xC000 rules keep only the parent links and the lock chain from User
                    // Config to Code, because this layout has no Extended sector to link.
                    rules = new string[] { 
                        "Check;Set Lock;Checks;Set Lock->_allifallunchecked",
                        "Check;Erase Flash;Checks;Erase Flash->_allifallunchecked",
                        "Uncheck;Erase Flash->_all;Unchecks;Erase Flash",
                        "Uncheck;Set Lock->_all;Unchecks;Set Lock",
                        "Uncheck;Set Lock->Code Sector;Unchecks;Set Lock->User Config Sector",
                        "Check;Set Lock->User Config Sector;Checks;Set Lock->Code Sector",
                    };
                }
            }

            return rules;
        }

        /// <summary>
        /// Programs a hex file in programming mode. All option and file checks run before
        /// ConnectToSP49Board, so a rejected selection throws without touching the sensor. The
        /// device steps then run in a fixed order: enter programming mode, erase plus check-erased
        /// in one transfer, re-enter programming mode, write 32-byte lines in batches, verify by
        /// sector CRC or by read-back, lock the User Config sector, shut the flash down, and
        /// optionally reset into normal mode. Progress reports 0, 5 and 10, then 10 to 50 for
        /// writes, 50 upward for verification, 95 and 98. No path here disconnects from the board.
        /// </summary>
        public override void ProgramHexFile(string FilePath, TreeNode[] options, System.ComponentModel.BackgroundWorker worker)
        {
            //Copy options
            TreeNode[] cpyOptions = new TreeNode[options.Length];
            // The options are deep-copied and only the copies are read below. The caller's nodes
            // are never touched, and the selection stays fixed for the whole run even if the tree
            // changes while the worker is busy.
            for (int i = 0; i < cpyOptions.Length;i ++)
            {
                cpyOptions[i] = DeepTreeNodeCopy(options[i]);
            }

            //Check what should be done
            bool DoFlashProgramming = true;
            // Node 0 must be checked and carry the text Program Flash. Otherwise no file is read
            // and the write, verify and lock steps are skipped, but the erase request, the flash
            // shutdown and the optional switch to normal mode still run.
            if (cpyOptions[0].Text != "Program Flash" || cpyOptions[0].Checked == false)
            {
                DoFlashProgramming = false;
            }

            //Choose parameters from startaddress and silicon version
            //CodeStartMTPAdresses startadresses
            int[] CodeStartMTPAdresses = null;
            int[] CodeSectorSizes = null;
            if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                // The sector tables are paired by index with the sizes below. For the first three
                // sectors the size is the offset of the sector's last byte: 0xC000 + 0x2FFF =
                // 0xEFFF, 0xF300 + 0xFF = 0xF3FF, and 0xB800 + 0x7FF = 0xBFFF. The lock bytes are
                // later placed at 0xEFFF and 0xBFFF. The index order matters, because
                // SectorsWritten[0] to [2] are matched against the Erase Flash children.
                CodeStartMTPAdresses = new int[] {
                    0xC000, //All other pages
                    0xF300, //UCS
                    0xB800, //Page1
                    0xB000, //Page0
                }; //in decimal: 49152, 62208, 47104, 45056
                CodeSectorSizes = new int[] {
                    0x2FFF, //All other pages
                    0xFF, //UCS
                    0x7FF, //Page1
                    0x400, //Page0 (w/o UCS)
                };  //in decimal: 12287, 255, 2047, 1024
            }
            else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                // Without the 0xB800 page this layout has three sectors. Index 2 is the 0xB000
                // page, and only indices 0 and 1 are matched against erase options.
                CodeStartMTPAdresses = new int[] {
                    0xC000, //All other pages
                    0xF300, //UCS
                    0xB000, //Page0
                }; //in decimal: 49152, 62208, 45056
                CodeSectorSizes = new int[] {
                    0x2FFF, //All other pages
                    0xFF, //UCS
                    0x400, //Page0
                };  //in decimal: 12287, 255, 1024
            }
            else
            {
                // Reached for any selection outside the two layouts; at this point nothing has
                // been sent to the board.
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //Load Hexfile into class
            HexFileInterpreter CodeFlash = new HexFileInterpreter(CodeStartMTPAdresses, CodeSectorSizes, 0x69);
            if (DoFlashProgramming == true)
            {
                // The file is read only when programming. The interpreter's sector flags and line
                // lists are used only inside DoFlashProgramming blocks, so an interpreter that
                // read no file is never consulted.
                CodeFlash.ReadInFile(FilePath);
            }

            //Check-step: If code shall be written, each written sector shall be erased
            if (DoFlashProgramming == true)
            {
                // Programming requires Erase Flash itself to be checked, even if the file touches
                // no sector. The per-sector checks below additionally require the erase child of
                // every sector the file writes.
                if (cpyOptions[1].Text != "Erase Flash" || cpyOptions[1].Checked == false)
                {
                    throw new Exception("Erase Flash Option is disabled!");
                }
                else
                {
                    // In this layout SectorsWritten[0] is the 0xC000 sector and is matched with
                    // erase child 0. Index [1] is the User Config sector, matched with child 1.
                    // Index [2] is the 0xB800 page, matched with child 2, Extended Code Sector.
                    // The 0xB000 entry at index 3 has no erase child of its own.
                    if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                    {
                        //All other pages sector
                        if (CodeFlash.SectorsWritten[0] == true)
                        {
                            if (cpyOptions[1].Nodes[0].Text != "Code Sector" || cpyOptions[1].Nodes[0].Checked == false)
                            {
                                throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!");
                            }
                        }
                        //User-Config sector
                        if (CodeFlash.SectorsWritten[1] == true)
                        {
                            if (cpyOptions[1].Nodes[1].Text != "User Config Sector" || cpyOptions[1].Nodes[1].Checked == false)
                            {
                                throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!");
                            }
                        }
                        //Additional page
                        if (CodeFlash.SectorsWritten[2] == true)
                        {
                            if (cpyOptions[1].Nodes[2].Text != "Extended Code Sector" || cpyOptions[1].Nodes[2].Checked == false)
                            {
                                throw new Exception("Extended Code sector shall be written, but erase Flash Option is disabled for this sector!");
                            }
                        }
                    }
                    else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                    {
                        //All other pages sector
                        if (CodeFlash.SectorsWritten[0] == true)
                        {
                            if (cpyOptions[1].Nodes[0].Text != "Code Sector" || cpyOptions[1].Nodes[0].Checked == false)
                            {
                                throw new Exception("Code sector shall be written, but erase Flash Option is disabled for this sector!");
                            }
                        }
                        //User-Config sector
                        if (CodeFlash.SectorsWritten[1] == true)
                        {
                            if (cpyOptions[1].Nodes[1].Text != "User Config Sector" || cpyOptions[1].Nodes[1].Checked == false)
                            {
                                throw new Exception("User Config. sector shall be written, but erase Flash Option is disabled for this sector!");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid Code startaddress or silicon version selected!");
                    }
                }
            }

            //Check-step: If code shall be written and CRC shall be used for verification, enable the corresponding CRC bytes in the HexFileInterpreter
            if (DoFlashProgramming == true)
            {
                if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                {
                    // CRC words are added to the image only when Verify Flash and its CRC child
                    // are both checked. The CRC verification later asks the sensor for a CRC over
                    // each written sector's range, which is taken from the interpreter's
                    // _SectorMinAdressForCRC and _SectorMaxAdressInclCRC.
                    if (cpyOptions[3].Text == "Verify Flash" && cpyOptions[3].Checked == true && cpyOptions[3].Nodes != null && cpyOptions[3].Nodes[0].Text == "Use CRC-method instead of read-back" && cpyOptions[3].Nodes[0].Checked == true)
                    {
                        CodeFlash.AppendCRC16();
                    }
                }
                else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                {
                    if (cpyOptions[3].Text == "Verify Flash" && cpyOptions[3].Checked == true && cpyOptions[3].Nodes != null && cpyOptions[3].Nodes[0].Text == "Use CRC-method instead of read-back" && cpyOptions[3].Nodes[0].Checked == true)
                    {
                        CodeFlash.AppendCRC16();
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            //Check-step: If code sectors shall be locked, add the lock value 0x69 to be written
            if (DoFlashProgramming == true)
            {
                // With Set Lock checked, child 0 (Extended) puts 0x69 at 0xBFFF, the last byte of
                // the 0xB800 page, and child 1 (Code Sector) puts 0x69 at 0xEFFF, the last byte of
                // the 0xC000 sector. These bytes are handed to the interpreter before its line
                // lists are built, and no separate command is sent for these two locks. The User
                // Config lock, child 2, is sent as its own command after verification.
                if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                {
                    //Exec only if lock is enabled
                    if (cpyOptions[2].Text == "Set Lock" && cpyOptions[2].Checked == true)
                    {
                        if (cpyOptions[2].Nodes[0].Text == "Extended Code Sector" && cpyOptions[2].Nodes[0].Checked == true)
                        {
                            //Erase LockOption
                            CodeFlash.AddDataOutOfRange(0xBFFF, 0x69, true);
                        }
                        if (cpyOptions[2].Nodes[1].Text == "Code Sector" && cpyOptions[2].Nodes[1].Checked == true)
                        {
                            //Erase LockOption in ext page
                            CodeFlash.AddDataOutOfRange(0xEFFF, 0x69, true);
                        }
                    }
                }
                else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                {
                    //Exec only if lock is enabled
                    if (cpyOptions[2].Text == "Set Lock" && cpyOptions[2].Checked == true)
                    {
                        // Only the Code Sector lock exists as a byte in this layout, at 0xEFFF,
                        // and here it is Set Lock child 0.
                        if (cpyOptions[2].Nodes[0].Text == "Code Sector" && cpyOptions[2].Nodes[0].Checked == true)
                        {
                            //Erase LockOption in all other pages
                            CodeFlash.AddDataOutOfRange(0xEFFF, 0x69, true);
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            //Start with sensor connection
            ConnectToSP49Board(false);
            //Enter programming mode
            if (worker != null) worker.ReportProgress(0, "Setting device to programming-mode");
            ProgrammingMode();

            //Erase everything that shall be erased
            if (worker != null) worker.ReportProgress(5, "Erasing sectors");
            // Erase selection. cpyEraseSectors holds Code, User Config and, for 0xB800 only,
            // Extended, and each flag counts only when the Erase Flash parent is also checked.
            // ReqSectorsToErase goes into the first erase request, and ReqExtSectorsToErase, when
            // nonzero, goes into a second request.
            bool[] cpyEraseSectors = null;
            byte ReqSectorsToErase = 0x00;
            byte ReqExtSectorsToErase = 0x00;
            if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                cpyEraseSectors = new bool[3];
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[0].Checked == true) cpyEraseSectors[0] = true;
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[1].Checked == true) cpyEraseSectors[1] = true;
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[2].Checked == true) cpyEraseSectors[2] = true;

                // The first clause implies the second, so Extended alone decides: any Extended
                // selection sends the single selector 0x02 and no second request. Otherwise Code
                // gives 0x03, and User Config adds a second request with 0x04. For example, Code
                // and User Config without Extended send 0x03 and then 0x04.
                if ((cpyEraseSectors[0] == true && cpyEraseSectors[1] == true && cpyEraseSectors[2] == true) || (cpyEraseSectors[2] == true))
                {
                    ReqSectorsToErase = (byte)(0x02);
                }
                else
                {
                    if (cpyEraseSectors[0] == true) ReqSectorsToErase = (byte)(0x03);
                    if (cpyEraseSectors[1] == true) ReqExtSectorsToErase = (byte)(0x04);
                }
            }
            else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                cpyEraseSectors = new bool[2];
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[0].Checked == true) cpyEraseSectors[0] = true;
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[1].Checked == true) cpyEraseSectors[1] = true;

                // With 0xC000, both sectors together use 0x02. Otherwise the rule is the same as
                // in the other layout, so User Config alone leaves ReqSectorsToErase at 0x00 and
                // puts 0x04 in a second request.
                if ((cpyEraseSectors[0] == true && cpyEraseSectors[1] == true))
                {
                    ReqSectorsToErase = (byte)(0x02);
                }
                else
                {
                    if (cpyEraseSectors[0] == true) ReqSectorsToErase = (byte)(0x03);
                    if (cpyEraseSectors[1] == true) ReqExtSectorsToErase = (byte)(0x04);
                }
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //Erase request
            List<byte> btBuffer = new List<byte>();
            // The erase request frame is 0xA4, the selector, then the CRC of those two bytes, high
            // byte first; a CRC of 0x1234 is appended as 0x12 then 0x34. The first request is
            // queued even when its selector is 0x00, which happens when Code is unchecked or Erase
            // Flash is off.
            btBuffer.Add(0xA4);
            btBuffer.Add(ReqSectorsToErase);
            ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));

            // All erase and check-erased frames go into this one list and are sent together in a
            // single transfer further down.
            List<SP49_InterfaceBoard_I2CFrame> i2cframes = new List<SP49_InterfaceBoard_I2CFrame>();
            i2cframes.Clear();
            i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500));
            // A second request is queued only for the separate User Config selector 0x04.
            if (ReqExtSectorsToErase != 0)
            {
                //Erase request 2
                btBuffer.Clear();
                btBuffer.Add(0xA4);
                btBuffer.Add(ReqExtSectorsToErase);
                crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                btBuffer.Add((byte)(crc / 256));
                btBuffer.Add((byte)(crc % 256));

                i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500));
            }

            //Check erase progress
            if (worker != null) worker.ReportProgress(10, "Checking erase status");
            // The check-erased selector is a bit mask: 0x08 for Code, 0x10 for User Config, and
            // 0x1C (0x10 + 0x08 + 0x04) whenever Extended is checked. The erase flags are rebuilt
            // from the same copied options, so they equal those of the erase step.
            if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                cpyEraseSectors = new bool[3];
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[0].Checked == true) cpyEraseSectors[0] = true;
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[1].Checked == true) cpyEraseSectors[1] = true;
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[2].Checked == true) cpyEraseSectors[2] = true;

                if ((cpyEraseSectors[0] == true && cpyEraseSectors[1] == true && cpyEraseSectors[2] == true) || (cpyEraseSectors[2] == true))
                {
                    ReqSectorsToErase = (byte)(0x10 + 0x08 + 0x04);
                }
                else
                {
                    if (cpyEraseSectors[0] == true) ReqSectorsToErase = (byte)(0x08);
                    // ReqSectorsToErase still holds the erase selector at this point. It is either
                    // replaced by 0x08 just above, or it is 0x00 because Code is unchecked, so the
                    // OR always starts from zero: User Config alone gives 0x10, and both sectors
                    // give 0x18.
                    if (cpyEraseSectors[1] == true) ReqSectorsToErase |= (byte)(0x10);
                }
            }
            else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                cpyEraseSectors = new bool[2];
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[0].Checked == true) cpyEraseSectors[0] = true;
                if (cpyOptions[1].Checked == true && cpyOptions[1].Nodes[1].Checked == true) cpyEraseSectors[1] = true;

                // Here both sectors give 0x18, although the erase request used 0x02, because 0x08
                // overwrites the earlier 0x02 before the OR.
                if (cpyEraseSectors[0] == true) ReqSectorsToErase = (byte)(0x08);
                if (cpyEraseSectors[1] == true) ReqSectorsToErase |= (byte)(0x10);
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            btBuffer.Clear();
            // The check-erased frame is 0xA5, the mask and the CRC. It is followed by a 3-byte
            // read of the status byte and its CRC. That read is the last frame of the transfer,
            // which is why the reply is taken from the final array element.
            btBuffer.Add(0xA5);
            btBuffer.Add(ReqSectorsToErase);
            crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));

            i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), (ushort)2000));
            i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(true, 03, null, 0));
            SP49_InterfaceBoard_I2CFrame[] i2cArray = i2cframes.ToArray();
            // One transfer carries the one or two erase requests, the check-erased request and the
            // status read, in that order. Any transport status other than success throws before
            // the reply is inspected.
            SP49_InterfaceBoard_StatusValue status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 2000);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Erase and check erase command failed: " + status.ToString());
            }
            //Check CRC
            ushort expectedCRC = (ushort)(i2cArray[i2cArray.Length - 1].TransmitBuffer[i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 2] * 256 + i2cArray[i2cArray.Length - 1].TransmitBuffer[i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[i2cArray.Length - 1].TransmitBuffer, i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 2);
            if (expectedCRC != calcCRC)
            {
                throw new Exception("CRC-mismatch after reading Check-Erased status!");
            }
            //CRC is ok, evaluate response:
            byte[] rcvBuffer = new byte[i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 2];
            for (int i = 0; i < rcvBuffer.Length; i++)
            {
                if (expectedCRC != calcCRC)
                {
                    rcvBuffer[i] = 0xFF;
                }
                else
                {
                    rcvBuffer[i] = i2cArray[i2cArray.Length - 1].TransmitBuffer[i];
                }
            }
            // A status other than 0x00 aborts before anything is written.
            if (rcvBuffer[0] != 0x00)
            {
                throw new Exception("Check erased failed (status = 0x" + rcvBuffer[0].ToString("X4") + "!");
            }

            // Resets the sensor and enters programming mode again after the erase, so the line
            // writes start from a newly entered programming mode.
            ProgrammingMode();





            //Write the downloaded data required
            int[] CodeFlashLineWriteAddresses = null;
            int[,] CodeFlashLineWriteData = null;
            i2cframes.Clear();
            // This limit counts frames, not lines. With 25 lines the frames go out in transfers of
            // ten, ten and seven, where the last transfer holds five lines plus the status request
            // and its read.
            int NrOfLinesInOneLoop = 10;
            if (DoFlashProgramming == true)
            {
                CodeFlashLineWriteAddresses = CodeFlash.GetLineBasedAddresses();
                CodeFlashLineWriteData = CodeFlash.GetLineBasedData(CodeFlashLineWriteAddresses);

                for (int i = 0; i < CodeFlashLineWriteAddresses.Length; i++)
                {
                    if (worker != null) worker.ReportProgress((int)((10) + ((double)((double)i * 1.0 / (double)CodeFlashLineWriteAddresses.Length) * 0.4 * 100.0)), "Writing line " + i + " of " + CodeFlashLineWriteAddresses.Length);
                    
                    //Build write line message (adresses are always aligned to 32 byte granuales! Means to not give invalid weird addresses!
                    btBuffer.Clear();
                    btBuffer.Add(0xA1);
                    btBuffer.Add((byte)((CodeFlashLineWriteAddresses[i] / 256) & 0xFF));
                    btBuffer.Add((byte)((CodeFlashLineWriteAddresses[i]) & 0xFF));
                    for (int j = 0; j < 32; j++)
                    {
                        btBuffer.Add((byte)CodeFlashLineWriteData[i, j]);
                    }
                    crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                    btBuffer.Add((byte)(crc / 256));
                    btBuffer.Add((byte)(crc % 256));

                    i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 60));

                    
                    // After the last line, a 0xA6 request and a 3-byte status read are added to
                    // the same batch, so the status read is the final frame of the final transfer.
                    if (i == CodeFlashLineWriteAddresses.Length - 1) //If last line, also check CRC and status
                    {
                        btBuffer.Clear();
                        btBuffer.Add(0xA6);
                        crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                        btBuffer.Add((byte)(crc / 256));
                        btBuffer.Add((byte)(crc % 256));
                        i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1));
                        i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(true, 03, null, 0));
                    }

                    // Tested with equality because only the final line adds more than one frame.
                    // The count can pass ten only there, and that batch is then sent by the
                    // transfer after the loop.
                    if (i2cframes.Count == NrOfLinesInOneLoop)
                    {
                        i2cArray = i2cframes.ToArray();
                        status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000);
                        if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                        {
                            throw new Exception("Error sending write-line commands: " + status.ToString());
                        }
                        i2cframes.Clear();
                    }
                }
                // Sends whatever remains after the loop. If the final line's frames made a batch
                // of exactly ten, that batch was already sent inside the loop and nothing remains.
                if (i2cframes.Count != 0)
                {
                    i2cArray = i2cframes.ToArray();
                    status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000);
                    if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        throw new Exception("Error sending write-line commands: " + status.ToString());
                    }
                    i2cframes.Clear();
                }

                //Check programming status of last frame (contains CRC and status):
                expectedCRC = (ushort)(i2cArray[i2cArray.Length - 1].TransmitBuffer[i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 2] * 256 + i2cArray[i2cArray.Length - 1].TransmitBuffer[i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 1]);
                calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[i2cArray.Length - 1].TransmitBuffer, i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 2);
                if (expectedCRC != calcCRC)
                {
                    throw new Exception("CRC-mismatch after reading Check-Erased status!");
                }
                //CRC is ok, evaluate response:
                rcvBuffer = new byte[i2cArray[i2cArray.Length - 1].TransmitBuffer.Length - 2];
                for (int i = 0; i < rcvBuffer.Length; i++)
                {
                    if (expectedCRC != calcCRC)
                    {
                        rcvBuffer[i] = 0xFF;
                    }
                    else
                    {
                        rcvBuffer[i] = i2cArray[i2cArray.Length - 1].TransmitBuffer[i];
                    }
                }
                // Status 0x00 is required; any other value aborts before verification starts.
                if (rcvBuffer[0] != 0x00)
                {
                    throw new Exception("Read status after write-lines returned 0x" + rcvBuffer[0].ToString("X2") + "!");
                }
            } //Write Data to Flash and check status


            //Verify programmed data
            if (DoFlashProgramming == true)
            {
                // Verification runs only when Verify Flash is checked. Its CRC child selects
                // per-sector CRC checks; otherwise every written line is read back and compared
                // with the image.
                if (cpyOptions[3].Text == "Verify Flash" && cpyOptions[3].Checked == true)
                {
                    if (cpyOptions[3].Text == "Verify Flash" && cpyOptions[3].Checked == true && cpyOptions[3].Nodes != null && cpyOptions[3].Nodes[0].Text == "Use CRC-method instead of read-back" && cpyOptions[3].Nodes[0].Checked == true)
                    {
                        //Read back CRC of all written sectors and compare versus CRC in the hexfile
                        int _CRCretries = 0;
                        bool _CRCrereadnecessary = true;
                        string _CRCerror = "";
                        // Loops over every sector of the layout but queries only the sectors the
                        // file wrote. A nonzero status asks for the same sector again, up to ten
                        // consecutive failures before the stored error is thrown. Transport errors
                        // and reply CRC mismatches throw at once, without a retry.
                        for (int i = 0; i < CodeFlash.SectorsWritten.Length; i++)
                        {
                            _CRCrereadnecessary = true;
                            // Progress is spread as if there were three sectors: index 0 reports
                            // 50 + (1/3) * 40 = 63, and index 2 reports 90.
                            if (worker != null) worker.ReportProgress((int)((50) + ((double)((double)(i+1.0)/3) * 0.4 * 100.0)), "Verification of content via CRC-check");
                            if (CodeFlash.SectorsWritten[i])
                            {
                                btBuffer.Clear();
                                // The CRC request is 0xA7, the start address high and low, the
                                // length high and low, then the frame CRC. The length is max - min
                                // + 1, so a range 0xC000 to 0xEFFF is sent as 0x30 0x00.
                                btBuffer.Add(0xA7);
                                btBuffer.Add((byte)((CodeFlash._SectorMinAdressForCRC[i] / 256) & 0xFF));
                                btBuffer.Add((byte)((CodeFlash._SectorMinAdressForCRC[i]) & 0xFF));
                                btBuffer.Add((byte)((((CodeFlash._SectorMaxAdressInclCRC[i] - CodeFlash._SectorMinAdressForCRC[i]) + 1) / 256) & 0xFF));
                                btBuffer.Add((byte)((((CodeFlash._SectorMaxAdressInclCRC[i] - CodeFlash._SectorMinAdressForCRC[i]) + 1)) & 0xFF));
                                crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                                btBuffer.Add((byte)(crc / 256));
                                btBuffer.Add((byte)(crc % 256));

                                i2cframes.Clear();
                                // The request is followed by a 5-byte read: three reply bytes and
                                // two CRC bytes. Only the first reply byte, the status, is
                                // evaluated, and it must be 0x00.
                                i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), (ushort)1500));
                                i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(true, 05, null, 0));
                                i2cArray = i2cframes.ToArray();
                                status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000);
                                if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                                {
                                    throw new Exception("Could not send Check-Erased command: " + status.ToString());
                                }
                                //Check CRC
                                expectedCRC = (ushort)(i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 2] * 256 + i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 1]);
                                calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[1].TransmitBuffer, i2cArray[1].TransmitBuffer.Length - 2);
                                if (expectedCRC != calcCRC)
                                {
                                    throw new Exception("CRC-mismatch after reading Check-Erased status!");
                                }
                                //CRC is ok, evaluate response:
                                rcvBuffer = new byte[i2cArray[1].TransmitBuffer.Length - 2];
                                for (int j = 0; j < rcvBuffer.Length; j++)
                                {
                                    if (expectedCRC != calcCRC)
                                    {
                                        rcvBuffer[j] = 0xFF;
                                    }
                                    else
                                    {
                                        rcvBuffer[j] = i2cArray[1].TransmitBuffer[j];
                                    }
                                }
                                if (rcvBuffer[0] != 0x00)
                                {
                                    _CRCerror = "Failed checking CRC of flash!";
                                    _CRCrereadnecessary = false;
                                }

                                //Handle rerun
                                if (_CRCrereadnecessary == false)
                                {
                                    _CRCrereadnecessary = true;
                                    _CRCretries++;
                                    i--;
                                    if (_CRCretries == 10)
                                    {
                                        throw new Exception(_CRCerror);
                                    }
                                }
                                else
                                {
                                    _CRCretries = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        //Read back the sector which was written (CodeFlash contains the intended-written)
                        int VerifyRetries = 0;
                        bool VerifyReadBackRequired = true;
                        string ReadBackError = "";
                        // Runs (N + 19) / 20 batches: 45 lines give 3 batches of 20, 20 and 5
                        // lines. It uses the address list from the write step, which is filled
                        // only when programming.
                        for (int nrLines = 20, i = 0; i < (CodeFlashLineWriteAddresses.Length + nrLines - 1) / nrLines; i++)
                        {
                            // Progress runs from 50 toward 90; with 45 lines, batch 1 reports 50 +
                            // (20/45) * 40 = 67.
                            if (worker != null) worker.ReportProgress((int)((50) + ((double)((double)i*1.0*nrLines / (double)CodeFlashLineWriteAddresses.Length) * 0.4 * 100.0)), "Reading line " + i*nrLines + " of " + CodeFlashLineWriteAddresses.Length);
                            
                            
                            //Generate a package into one rcvbuffer, then display/notify mismatch for this frame
                            i2cframes.Clear();
                            for (int j = 0; j < nrLines; j++)
                            {
                                // Stops adding lines once the last address is reached, so the
                                // final batch may be short.
                                if (i * nrLines + j >= CodeFlashLineWriteAddresses.Length)
                                {
                                    break;
                                }
                                btBuffer.Clear();

                                // The read-line request is 0xA2 plus the address and CRC. It is
                                // followed by a 34-byte read of 32 data bytes and a CRC, so each
                                // line uses two frames and its reply sits at index j * 2 + 1.
                                btBuffer.Add(0xA2);
                                btBuffer.Add((byte)((CodeFlashLineWriteAddresses[i * nrLines + j] / 256) & 0xFF));
                                btBuffer.Add((byte)((CodeFlashLineWriteAddresses[i * nrLines + j]) & 0xFF));
                                crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                                btBuffer.Add((byte)(crc / 256));
                                btBuffer.Add((byte)(crc % 256));

                                i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), (ushort)20));
                                i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(true, 34, null, 1));
                            }
                            i2cArray = i2cframes.ToArray();
                            status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000);
                            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                            {
                                // A failed transfer does not throw here; it is treated like a
                                // mismatch and retried.
                                VerifyReadBackRequired = false;
                                ReadBackError = "Could not send read flash-line commands: " + status.ToString();
                            }

                            for (int j = 0; j < nrLines; j++)
                            {
                                if (i * nrLines + j >= CodeFlashLineWriteAddresses.Length)
                                {
                                    break;
                                }
                                //Check CRCs
                                expectedCRC = (ushort)(i2cArray[(j * 2 + 1)].TransmitBuffer[i2cArray[(j * 2 + 1)].TransmitBuffer.Length - 2] * 256 + i2cArray[(j * 2 + 1)].TransmitBuffer[i2cArray[(j * 2 + 1)].TransmitBuffer.Length - 1]);
                                calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[(j * 2 + 1)].TransmitBuffer, i2cArray[(j * 2 + 1)].TransmitBuffer.Length - 2);
                                if (expectedCRC != calcCRC)
                                {
                                    VerifyReadBackRequired = false;
                                    ReadBackError = "CRC-mismatch after reading flash line from sensor!";
                                }

                                // Length - 3 + 1 is 32 for a 34-byte reply, so exactly the 32 data
                                // bytes are compared and the CRC bytes are left out.
                                for (int k = 0; k < ((i2cArray[(j * 2 + 1)].TransmitBuffer.Length - 3) + 1); k++)
                                {
                                    if (i2cArray[(j * 2 + 1)].TransmitBuffer[k] != CodeFlashLineWriteData[i * nrLines + j, k])
                                    {
                                        VerifyReadBackRequired = false;
                                        ReadBackError = "Verify data failed due to mismatch!";
                                    }
                                }
                            }

                            //Handle rerun
                            if (VerifyReadBackRequired == false)
                            {
                                VerifyReadBackRequired = true;
                                VerifyRetries++;
                                // Stepping i back repeats the same batch, and a clean batch resets
                                // the retry counter.
                                i--;
                                if (VerifyRetries == 10)
                                {
                                    throw new Exception(ReadBackError);
                                }
                            }
                            else
                            {
                                VerifyRetries = 0;
                            }
                        }
                    }
                }
                else
                {
                    // With verification off, only a wrong node text is an error; an unchecked
                    // Verify Flash just skips this step.
                    if (cpyOptions[3].Text != "Verify Flash")
                    {
                        throw new Exception("GUI error: Option 'Verify Flash' not found!");
                    }
                }
            }


            //Check lock-flash status, if required, do it
            if (DoFlashProgramming == true)
            {
                // The User Config lock is its own 0xA3 command and is sent only after verification
                // has passed. It is Set Lock child 2 in the 0xB800 tree and child 1 in the 0xC000
                // tree.
                if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                {
                    //Exec only if lock is enabled
                    if (cpyOptions[2].Text == "Set Lock" && cpyOptions[2].Checked == true && cpyOptions[2].Nodes[2].Text == "User Config Sector" && cpyOptions[2].Nodes[2].Checked == true)
                    {
                        if (worker != null) worker.ReportProgress(95, "Locking User Config. Sector");
                        btBuffer.Clear();
                        btBuffer.Add(0xA3);
                        crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                        btBuffer.Add((byte)(crc / 256));
                        btBuffer.Add((byte)(crc % 256));
                        i2cframes.Clear();
                        i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), (ushort)1500));
                        i2cArray = i2cframes.ToArray();
                        // The command is a single frame with no reply read; only the transport
                        // status is checked.
                        status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 0);
                        if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                        {
                            throw new Exception("Could not send Lock-UCS command: " + status.ToString());
                        }

                        // Waits 90 ms after the lock command before the flash shutdown is sent.
                        Thread.Sleep(90);
                    }
                }
                else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
                {
                    //Exec only if lock is enabled
                    if (cpyOptions[2].Text == "Set Lock" && cpyOptions[2].Checked == true && cpyOptions[2].Nodes[1].Text == "User Config Sector" && cpyOptions[2].Nodes[1].Checked == true)
                    {
                        if (worker != null) worker.ReportProgress(95, "Locking User Config. Sector");
                        btBuffer.Clear();
                        btBuffer.Add(0xA3);
                        crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                        btBuffer.Add((byte)(crc / 256));
                        btBuffer.Add((byte)(crc % 256));
                        i2cframes.Clear();
                        i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), (ushort)1500));
                        i2cArray = i2cframes.ToArray();
                        status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000);
                        if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                        {
                            throw new Exception("Could not send Lock-UCS command!");
                        }

                        Thread.Sleep(90);
                    }
                }
                else
                {
                    throw new Exception("Invalid Code startaddress or silicon version selected!");
                }
            }

            //Shut down flash (required to avoid discharge issues in the cell pad)
            if (worker != null) worker.ReportProgress(95, "Shutting down flash");
            // The flash shutdown frame is 0xAD with its CRC. It is sent whether or not anything
            // was programmed, and it comes before the optional switch to normal mode.
            btBuffer.Clear();
            btBuffer.Add(0xAD);
            crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));
            i2cframes.Clear();
            i2cframes.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), (ushort)1500));
            i2cArray = i2cframes.ToArray();
            status = SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not send Shutdown-Flash command!");
            }

            //Set device to normal mode, if option was checked
            if (cpyOptions[4].Text == "Run after Download (Normal Mode)" && cpyOptions[4].Checked == true)
            {
                if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
                NormalMode();
            }

            return;
        }

        /// <summary>
        /// Programs the BRIRARA config sector at 0xB000 in test mode. The options are index 0
        /// Erase, 1 Write, 2 Lock and 3 CRCWhole, and each is found by index and text.
        /// </summary>
        public override void ProgramHexFile_BRIRARAConfig(string FilePath, TreeNode[] options, System.ComponentModel.BackgroundWorker worker)
        {
            //Copy options
            TreeNode[] cpyOptions = new TreeNode[options.Length];
            // Options are deep-copied as in ProgramHexFile. Here the Write and Lock nodes are
            // required at their positions, and their texts are checked.
            for (int i = 0; i < cpyOptions.Length; i++)
            {
                cpyOptions[i] = DeepTreeNodeCopy(options[i]);
            }

            //Check what should be done
            bool DoFlashProgramming = true;
            // Unlike ProgramHexFile, a missing Write node throws instead of just turning
            // programming off.
            if (cpyOptions[1].Text == "Write")
            {
                if (cpyOptions[1].Checked == false)
                {
                    DoFlashProgramming = false;
                }
            }
            else
            {
                throw new Exception("No option for write found!");
            }

            //Choose parameters from startaddress and silicon version
            //CodeStartMTPAdresses startadresses
            int[] CustStartMTPAdresses = null;
            int[] CustSectorSizes = null;
            // One-sector layout: 0xB000 with size 0x400. The lock address 0xB3FF is 0xB000 + 0x400
            // - 1, and the last line read for locking starts at 0xB000 + 0x400 - 32 = 0xB3E0.
            CustStartMTPAdresses = new int[] { 
                0xB000, //BRIRARAConfig
            };   //in decimal: 45056
            CustSectorSizes = new int[] { 
                0x0400, //BRIRARAConfig
            };  //in decimal: 1024

            //Load Hexfile into class
            HexFileInterpreter BRIRARAConfigFlash = new HexFileInterpreter(CustStartMTPAdresses, CustSectorSizes, 0x69);
            if (DoFlashProgramming == true)
            {
                // Reads the file only when writing; otherwise the interpreter stays empty.
                BRIRARAConfigFlash.ReadInFile(FilePath);
            }

            //Add CRCWhole before the locking
            if (cpyOptions[3].Text == "CRCWhole" && cpyOptions[3].Checked == true)
            {
                // CRCWhole is accepted only for C13 and C14 and throws for C11. It clears 0xB3FD
                // and 0xB3FE, then calls AppendCRC16 with 0xB000, 0xB3FC and 0xB3FD. This runs
                // even when Write is unchecked; in that case no file was read and nothing from the
                // interpreter is written.
                if (_SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14")
                {
                    //Remove everything related to crc and brirara-lock 
                    BRIRARAConfigFlash.RemoveData(0xB3FD, true);
                    BRIRARAConfigFlash.RemoveData(0xB3FE, true);

                    //add just crc there
                    BRIRARAConfigFlash.AppendCRC16(0xB000, 0xB3FC, 0xB3FD);
                }
                else
                {
                    throw new Exception("Not supported for this silicon version!");
                }
            }

            //Check-step: If BRIRARA-Config shall be written and Lock, erase the LockOption first and replace with 0xA1 then, CRC first, then 0x69 to be replaced by UE with A1A1 after reset
            bool DoBRIRARALocking = true;
            // The Lock node is required like Write. DoBRIRARALocking, together with
            // DoFlashProgramming, decides which path puts the lock byte on the sensor.
            if (cpyOptions[2].Text == "Lock")
            {
                if (cpyOptions[2].Checked == false)
                {
                    DoBRIRARALocking = false;
                }
            }
            else
            {
                throw new Exception("No option for lock found!");
            }

            //if lock, remove the 0x69 from last flash-address
            if (DoBRIRARALocking == true && DoFlashProgramming == true) //Datalock Bit
            {
                //Manipulate 0xAAAAA data to be written
                BRIRARAConfigFlash.RemoveData(0xB3FF, true);
                BRIRARAConfigFlash.AddDataOutOfRange(0xB3FF, 0x69, true);  //The idea is to magically convert it to 0xA1 in here, but in a way it is not visible in the hexfile and not visible in the
                //hexfile read back Config-Flash later, thus there is only the code below to activate "locking"
            }

            //Start with sensor connection
            ConnectToSP49Board(false);
            //Enter test mode
            if (worker != null) worker.ReportProgress(0, "Setting device to test-mode");
            TestMode();
            List<byte> testModeBuffer = new List<byte>();
            List<SP49_InterfaceBoard_I2CFrame> testModeI2CFrameBuffer = new List<SP49_InterfaceBoard_I2CFrame>();
            SP49_InterfaceBoard_I2CFrame[] testModeI2CArray = null;

            //Erase everything that shall be erased
            //Kill customer configuration sector
            if (cpyOptions[0].Text == "Erase" && cpyOptions[0].Checked == true)
            {
                // The load-flash-params frame is 0x36, 128 and 133. The 0x36 here is a payload
                // byte, separate from the 0x36 device address passed to the transfer. Only the
                // transport status is checked after this frame.
                byte CodeFlashStartAddress = 80 + 48; //0xB000
                byte LocationOfStartAddress = 0x05;
                byte LocationOfChecksum = (byte)(CodeFlashStartAddress + LocationOfStartAddress); //5+128 = 133 decimal

                //Build load-flash-parameters-command
                testModeBuffer = new List<byte>();
                testModeBuffer.Add(0x36); //Write command
                testModeBuffer.Add(CodeFlashStartAddress);
                testModeBuffer.Add(LocationOfChecksum);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not read status of load-flash-params command!");
                }

                //Build erase-sector-command
                testModeBuffer = new List<byte>();
                // The sector erase frame is 0x24, 0x00 and page byte 128, followed by a fixed 300
                // ms wait instead of a status poll.
                testModeBuffer.Add(0x24); //Erase command
                testModeBuffer.Add(0x00); //Code-Flash-Selector
                testModeBuffer.Add(CodeFlashStartAddress);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)3000));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send Erase-Sectors command!");
                }

                //Wait for erase to be finished: 200ms! -> 300ms safety
                Thread.Sleep(300);

                //Check erase progress
                if (worker != null) worker.ReportProgress(10, "Checking erase status");

                testModeBuffer = new List<byte>();
                // The check-erased request is 0x2A, 0x1F, followed by another 300 ms wait and then
                // a one-byte read. The transfer carrying that read must succeed, or the method
                // throws.
                testModeBuffer.Add(0x2A); //Check-Erased command
                testModeBuffer.Add(0x1F);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)3000));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send Check-Erased command!");
                }

                //Wait for erase to be finished: 2ms! -> 300ms safety
                Thread.Sleep(300);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 01, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Erase sectors failed!");
                }
            }

            //Write the downloaded data now
            int[] CodeFlashLineWriteAddresses = null;
            int[,] CodeFlashLineWriteData = null;
            // Writing repeats the load-flash-params frame and then requires a one-byte status of
            // 0x00 before any line is sent.
            if (DoFlashProgramming == true)
            {
                //Write all downloaded flash-lines
                byte CodeFlashStartAddress = 80 + 48; //0xB000, start address needed to correctly setup startaddress
                byte LocationOfStartAddress = 0x05;
                byte LocationOfChecksum = (byte)(CodeFlashStartAddress + LocationOfStartAddress); //5+128 = 133 decimal

                // The line lists come from the BRIRARA interpreter and are reused by the read-back
                // verification below.
                CodeFlashLineWriteAddresses = BRIRARAConfigFlash.GetLineBasedAddresses();
                CodeFlashLineWriteData = BRIRARAConfigFlash.GetLineBasedData(CodeFlashLineWriteAddresses);

                //Build load-flash-parameters-command
                testModeBuffer = new List<byte>();
                testModeBuffer.Add(0x36); //Write command
                testModeBuffer.Add(CodeFlashStartAddress);
                testModeBuffer.Add(LocationOfChecksum);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send load-flash-params command!");
                }

                //Check status:
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 01, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[0] != 0x00)
                {
                    throw new Exception("Could not read status of load-flash-params command!");
                }

                //Write BRIRARAConfig
                for (int i = 0; i < CodeFlashLineWriteAddresses.Length; i++)
                {
                    // Progress runs from 10 toward 50, as in ProgramHexFile.
                    if (worker != null) worker.ReportProgress((int)((10) + ((double)((double)i * 1.0 / (double)CodeFlashLineWriteAddresses.Length) * 0.4 * 100.0)), "Writing line " + i + " of " + CodeFlashLineWriteAddresses.Length);
                    
                    //Build write line message (adresses are always aligned to 32 byte granuales! Means to not give invalid weird addresses!
                    testModeBuffer.Clear();
                    // The test-mode write-line frame is 0x1E, 0xFF, page byte 128, the address
                    // high and low, then the 32 data bytes: 37 bytes with no CRC. Each line is its
                    // own transfer. After a 50 ms wait, a 2-byte reply is read, and its first byte
                    // must be 0x00.
                    testModeBuffer.Add(0x1E); //Flash-Write-Line command
                    testModeBuffer.Add(0xFF); //No CRC
                    testModeBuffer.Add(CodeFlashStartAddress); //which flash page
                    testModeBuffer.Add((byte)((CodeFlashLineWriteAddresses[i] / 256) & 0xFF));
                    testModeBuffer.Add((byte)((CodeFlashLineWriteAddresses[i]) & 0xFF));
                    for (int j = 0; j < 32; j++)
                    {
                        testModeBuffer.Add((byte)CodeFlashLineWriteData[i, j]);
                    }

                    //Request write-flash-line
                    testModeI2CFrameBuffer.Clear();
                    testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)500));
                    testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        throw new Exception("Could not send Flash-write-line-command!");
                    }
                    Thread.Sleep(50);

                    //Check programming status of last frame:
                    testModeI2CFrameBuffer.Clear();
                    testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 02, null, 0));
                    testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[0] != 0x00)
                    {
                        throw new Exception("Write line in TM failed!");
                    }
                }
            } //Write Data to Flash and check status




            //Verify programmed data
            if (DoFlashProgramming == true)
            {
                //Read back the IFXpage which was written (CodeFlash contains the intended-written)
                int VerifyRetries = 0;
                bool VerifyReadBackRequired = true;
                string ReadBackError = "";

                //Read back every line separately, as it is difficult to check if something interferes that it doesnt respond -> timing estimation errors later
                for (int i = 0; i < CodeFlashLineWriteAddresses.Length; i++)
                {
                    VerifyReadBackRequired = true;
                    if (worker != null) worker.ReportProgress((int)((50) + ((double)((double)i * 1.0 / (double)CodeFlashLineWriteAddresses.Length) * 0.4 * 100.0)), "Reading line " + i + " of " + CodeFlashLineWriteAddresses.Length);
                    {

                        //Generate a package into one rcvbuffer, then display/notify mismatch for this frame
                        testModeBuffer.Clear();
                        // The read-line request is 0x21, 0x00 and the line address; it is followed
                        // by a 33-byte (0x21) read.
                        testModeBuffer.Add(0x21);
                        testModeBuffer.Add(0x00);
                        testModeBuffer.Add((byte)((CodeFlashLineWriteAddresses[i] / 256) & 0xFF));
                        testModeBuffer.Add((byte)((CodeFlashLineWriteAddresses[i]) & 0xFF));
                        testModeI2CFrameBuffer.Clear();
                        testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)(10*(2 + (VerifyRetries * 2)))));
                        testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                        if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                        {
                            throw new Exception("Could not send read flash-line command!");
                        }
                        Thread.Sleep(2 + (VerifyRetries * 2));
                        testModeI2CFrameBuffer.Clear();
                        testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x21, null, 0));
                        testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                        if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                        {
                            throw new Exception("Could not read flash line from sensor!");
                        }

                        //Check if verify failed
                        for (int k = 0; k < ((testModeI2CFrameBuffer[0].TransmitBuffer.Length - 3) + 1); k++)
                        {
                            if (testModeI2CArray[0].TransmitBuffer[k] != CodeFlashLineWriteData[i, k])
                            {
                                VerifyReadBackRequired = false;
                                ReadBackError = "Verify data failed due to mismatch!";
                            }
                        }

                        //Handle rerun
                        if (VerifyReadBackRequired == false)
                        {
                            VerifyReadBackRequired = true;
                            VerifyRetries++;
                            // i-- repeats the same line, and a match resets the retry count for
                            // the next line.
                            i--;
                            if (VerifyRetries == 10)
                            {
                                throw new Exception(ReadBackError);
                            }
                        }
                        else
                        {
                            VerifyRetries = 0;
                        }
                    }
                }
            }

            //Lock the BRIRARAConfig
            //If no flash re-programming was done and BRIRARA Locking is required
            if (DoBRIRARALocking == true && DoFlashProgramming == false)
            {
                //Erase for this reason the last line to be sure which one was written (last line, where 0x69-->0xA1 is expected)

                byte CodeFlashStartAddress = 80 + 48; //0xB000, start address needed to correctly setup startaddress
                byte LocationOfStartAddress = 0x05;
                byte LocationOfChecksum = (byte)(CodeFlashStartAddress + LocationOfStartAddress); //5+128 = 133 decimal

                //Build load-flash-parameters-command
                testModeBuffer = new List<byte>();
                testModeBuffer.Add(0x36); //Write command
                testModeBuffer.Add(CodeFlashStartAddress);
                testModeBuffer.Add(LocationOfChecksum);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send load-flash-params command!");
                }

                //Check status:
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 01, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[0] != 0x00)
                {
                    throw new Exception("Could not read status of load-flash-params command!");
                }

                //Read active data in last line of BRIRARAConfig (requires knowledge about size of config sector)
                int LASTLINEADDRESS = CustStartMTPAdresses[0] + CustSectorSizes[0] - 32;
                testModeBuffer.Clear();
                testModeBuffer.Add(0x21);
                testModeBuffer.Add(0x00);
                testModeBuffer.Add((byte)((LASTLINEADDRESS) / 256));
                testModeBuffer.Add((byte)((LASTLINEADDRESS) & 0xFF));
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send read flash-line command!");
                }
                Thread.Sleep(5);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x21, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                // The 33-byte reply is taken as 32 data bytes plus a trailing byte at index 32,
                // which must be 0x00.
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[32] != 0x00)
                {
                    throw new Exception("Could not read flash line from sensor!");
                }
                //Add 0x69-lock-value
                testModeI2CArray[0].TransmitBuffer[31] = 0x69;

                //Copy as reference-buffer
                byte[] BRIRARALockData = new byte[testModeI2CArray[0].TransmitBuffer.Length];
                // Copies all 33 bytes, but only the first 32 are written and compared.
                for (int i = 0; i < BRIRARALockData.Length; i++)
                {
                    BRIRARALockData[i] = testModeI2CArray[0].TransmitBuffer[i];
                }

                //Erase line
                testModeBuffer.Clear();
                // The line erase frame is 0x27, 0x00, 0x1F and page byte 128. It is followed by 50
                // ms and a one-byte status that must be 0x00.
                testModeBuffer.Add(0x27);
                testModeBuffer.Add(0x00);
                testModeBuffer.Add(0x1F);
                testModeBuffer.Add(CodeFlashStartAddress);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send erase-line-command!");
                }
                Thread.Sleep(50);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 01, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[0] != 0x00)
                {
                    throw new Exception("Erase line in TM failed!");
                }

                //Write line and check status
                testModeBuffer.Clear();
                // Rewrites the line from the reference copy, using the same frame layout as the
                // normal test-mode writes.
                testModeBuffer.Add(0x1E); //Flash-Write-Line command
                testModeBuffer.Add(0xFF); //No CRC
                testModeBuffer.Add(CodeFlashStartAddress); //which flash page
                testModeBuffer.Add((byte)((LASTLINEADDRESS) / 256));
                testModeBuffer.Add((byte)((LASTLINEADDRESS) & 0xFF));
                for (int ctr = 0; ctr < 32; ctr++)
                {
                    testModeBuffer.Add(BRIRARALockData[ctr]);
                }
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send Flash-write-line-command!");
                }
                Thread.Sleep(50);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 02, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[0] != 0x00)
                {
                    throw new Exception("Write line in TM failed!");
                }

                //Check it back
                testModeBuffer.Clear();
                // Reads the rewritten line back with the same request and 5 ms wait as before,
                // again requiring the trailing byte to be 0x00.
                testModeBuffer.Add(0x21);
                testModeBuffer.Add(0x00);
                testModeBuffer.Add((byte)((LASTLINEADDRESS) / 256));
                testModeBuffer.Add((byte)((LASTLINEADDRESS) & 0xFF));
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send read flash-line command!");
                }
                Thread.Sleep(5);
                testModeI2CFrameBuffer.Clear();
                testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 0x21, null, 0));
                testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[32] != 0x00)
                {
                    throw new Exception("Could not read flash line from sensor!");
                }

                //Check if verify failed
                bool CheckOk = true;
                // All 32 bytes must match the reference; the loop stops at the first difference.
                for (int k = 0; k < 32; k++)
                {
                    //If read back value from EEPROM is not same as expected value in the lock buffer, something went wrong. If it is same, then it is all fine and not required to bother about backups.
                    if (testModeI2CArray[0].TransmitBuffer[k] != BRIRARALockData[k])
                    {
                        CheckOk = false;
                        break;
                    }
                }
                // On a mismatch the sector is erased with the same commands as the initial erase.
                // The method then throws even when that erase succeeded.
                if (CheckOk == false)
                {
                    //Not all ok, thus: erase the sector to be sure and alert the user
                    testModeBuffer.Clear();
                    testModeBuffer.Add(0x24); //Erase command
                    testModeBuffer.Add(0x00); //Code-Flash-Selector
                    testModeBuffer.Add(CodeFlashStartAddress);
                    testModeI2CFrameBuffer.Clear();
                    testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                    testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        throw new Exception("Could not send Erase-Sectors command!");
                    }

                    //Wait for erase to be finished: 200ms! -> 300ms safety
                    Thread.Sleep(300);

                    //Check erase progress
                    if (worker != null) worker.ReportProgress(10, "Checking erase status");

                    testModeBuffer = new List<byte>();
                    testModeBuffer.Add(0x2A); //Check-Erased command
                    testModeBuffer.Add(0x1F);
                    testModeI2CFrameBuffer.Clear();
                    testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, testModeBuffer.ToArray(), (ushort)1500));
                    testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        throw new Exception("Could not send Check-Erased command!");
                    }

                    //Wait for erase to be finished: 2ms! -> 300ms safety
                    Thread.Sleep(300);
                    testModeI2CFrameBuffer.Clear();
                    testModeI2CFrameBuffer.Add(new SP49_InterfaceBoard_I2CFrame(true, 01, null, 0));
                    testModeI2CArray = testModeI2CFrameBuffer.ToArray();
                    if (SP49IFBoard.I2C_TransferI2CFrames(ref testModeI2CArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success || testModeI2CArray[0].TransmitBuffer[0] != 0x00)
                    {
                        throw new Exception("Erase sectors failed!");
                    }

                    throw new Exception("Error verifying. IFC-Config sector was erased to be sure.");
                }
            }
            // No step of this method leaves test mode or disconnects from the board.
            return;
        }

        /// <summary>
        /// Recursively copies Name, Text, Checked and all child nodes; other TreeNode properties
        /// such as Tag are not copied. string.Clone returns the same instance, so the texts are
        /// shared, which is enough because strings cannot change.
        /// </summary>
        private TreeNode DeepTreeNodeCopy(TreeNode input)
        {
            TreeNode output = new TreeNode();
            output.Name = (string)input.Name.Clone();
            output.Text = (string)input.Text.Clone();
            output.Checked = input.Checked;
            if (input.Nodes != null)
            {
                for (int i = 0; i < input.Nodes.Count; i++)
                {
                    output.Nodes.Add(DeepTreeNodeCopy(input.Nodes[i]));
                }
            }
            return output;
        }

        public override string GetDeviceName()
        {
            // The fixed device name reported for this board.
            return "SP40";
        }

        /// <summary>
        /// Reads the sensor ID in programming mode. It sends 0xAC with its CRC, then reads 8 bytes:
        /// six ID bytes and the CRC. A CRC mismatch does not throw but returns six 0xFF bytes.
        /// DisconnectFromSIBBoard is reached only when both transfers succeed, and the sensor is
        /// not reset into normal mode.
        /// </summary>
        public override byte[] ReadSensorID(TreeNode[] options)
        {
            ConnectToSP49Board(false);
            ProgrammingMode();
            List<byte> btBuffer = new List<byte>();
            btBuffer.Add(0xAC);
            ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));
            List<SP49_InterfaceBoard_I2CFrame> i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>() {
                    new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500)
                };
            SP49_InterfaceBoard_I2CFrame[] i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not send ReadID-command!");
            }
            i2cFrames.Clear();
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 8, null, 0));
            i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not read ID from sensor!");
            }
            ushort expectedCRC = (ushort)(i2cArray[0].TransmitBuffer[i2cArray[0].TransmitBuffer.Length - 2] * 256 + i2cArray[0].TransmitBuffer[i2cArray[0].TransmitBuffer.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[0].TransmitBuffer, i2cArray[0].TransmitBuffer.Length - 2);
            byte[] rcvBuffer = new byte[i2cArray[0].TransmitBuffer.Length - 2];
            for (int i = 0; i < rcvBuffer.Length; i++)
            {
                if (expectedCRC != calcCRC)
                {
                    rcvBuffer[i] = 0xFF;
                }
                else
                {
                    rcvBuffer[i] = i2cArray[0].TransmitBuffer[i];
                }
            }

            DisconnectFromSIBBoard();
            return rcvBuffer;
        }

        /// <summary>
        /// Sends 0xA9 with the 16-bit value 0x0184, high byte first, plus the CRC, then reads 9
        /// bytes: seven data bytes and the CRC. After a successful first transfer the command frame
        /// stays in the list, so the second transfer sends it again ahead of the read. That is why
        /// the reply is at index 1.
        /// </summary>
        public override int[] ReadA(System.ComponentModel.BackgroundWorker worker)
        {
            ConnectToSP49Board(false);

            ProgrammingMode();
            List<byte> btBuffer = new List<byte>();
            btBuffer.Add(0xA9);
            ushort wReadEEPROMAdress = 0x0184;
            btBuffer.Add((byte)((wReadEEPROMAdress >> 8) & 0xFF));
            btBuffer.Add((byte)((wReadEEPROMAdress) & 0xFF));
            ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));
            List<SP49_InterfaceBoard_I2CFrame> i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500));
            SP49_InterfaceBoard_I2CFrame[] i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            }
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 9, null, 0));
            i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not read Acceleration from sensor!");
            }
            //Check CRC
            ushort expectedCRC = (ushort)(i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 2] * 256 + i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[1].TransmitBuffer, i2cArray[1].TransmitBuffer.Length - 2);

            byte[] rcvBuffer = new byte[i2cArray[1].TransmitBuffer.Length - 2];
            for (int i = 0; i < rcvBuffer.Length; i++)
            {
                if (expectedCRC != calcCRC)
                {
                    rcvBuffer[i] = 0xFF;
                }
                else
                {
                    rcvBuffer[i] = i2cArray[1].TransmitBuffer[i];
                }
            }

            DisconnectFromSIBBoard();

            // Builds three values from the first five data bytes, combining big-endian pairs. Data
            // 00 01 02 03 04 gives {0x0304 = 772, 0x0102 = 258, 0}. A CRC mismatch turns all data
            // into 0xFF, giving {65535, 65535, 255}.
            return new int[] { rcvBuffer[4] + 256 * rcvBuffer[3], rcvBuffer[2] + 256 * rcvBuffer[1], rcvBuffer[0] };
        }

        /// <summary>
        /// Same two-transfer sequence as ReadA, with command 0xA8 and the value 0x0084, and the
        /// same combination of the result.
        /// </summary>
        public override int[] ReadP(System.ComponentModel.BackgroundWorker worker)
        {
            ConnectToSP49Board(false);

            ProgrammingMode();
            List<byte> btBuffer = new List<byte>();
            btBuffer.Add(0xA8);
            ushort wReadEEPROMAdress = 0x0084;
            btBuffer.Add((byte)((wReadEEPROMAdress >> 8) & 0xFF));
            btBuffer.Add((byte)((wReadEEPROMAdress) & 0xFF));
            ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));
            List<SP49_InterfaceBoard_I2CFrame> i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500));
            SP49_InterfaceBoard_I2CFrame[] i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            }
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 9, null, 0));
            i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not read Acceleration from sensor!");
            }
            //Check CRC
            ushort expectedCRC = (ushort)(i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 2] * 256 + i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[1].TransmitBuffer, i2cArray[1].TransmitBuffer.Length - 2);

            byte[] rcvBuffer = new byte[i2cArray[1].TransmitBuffer.Length - 2];
            for (int i = 0; i < rcvBuffer.Length; i++)
            {
                if (expectedCRC != calcCRC)
                {
                    rcvBuffer[i] = 0xFF;
                }
                else
                {
                    rcvBuffer[i] = i2cArray[1].TransmitBuffer[i];
                }
            }

            DisconnectFromSIBBoard();

            return new int[] { rcvBuffer[4] + 256 * rcvBuffer[3], rcvBuffer[2] + 256 * rcvBuffer[1], rcvBuffer[0] };
        }

        /// <summary>
        /// Uses command 0xAA with 0x0084 and a 7-byte read, which is five data bytes plus CRC.
        /// Those five bytes are exactly the ones combined into the three returned values.
        /// </summary>
        public override int[] ReadT(System.ComponentModel.BackgroundWorker worker)
        {
            ConnectToSP49Board(false);

            ProgrammingMode();
            List<byte> btBuffer = new List<byte>();
            btBuffer.Add(0xAA);
            ushort wReadEEPROMAdress = 0x0084;
            btBuffer.Add((byte)((wReadEEPROMAdress >> 8) & 0xFF));
            btBuffer.Add((byte)((wReadEEPROMAdress) & 0xFF));
            ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));
            List<SP49_InterfaceBoard_I2CFrame> i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500));
            SP49_InterfaceBoard_I2CFrame[] i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            }
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 7, null, 0));
            i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not read Acceleration from sensor!");
            }
            //Check CRC
            ushort expectedCRC = (ushort)(i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 2] * 256 + i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[1].TransmitBuffer, i2cArray[1].TransmitBuffer.Length - 2);

            byte[] rcvBuffer = new byte[i2cArray[1].TransmitBuffer.Length - 2];
            for (int i = 0; i < rcvBuffer.Length; i++)
            {
                if (expectedCRC != calcCRC)
                {
                    rcvBuffer[i] = 0xFF;
                }
                else
                {
                    rcvBuffer[i] = i2cArray[1].TransmitBuffer[i];
                }
            }

            DisconnectFromSIBBoard();

            return new int[] { rcvBuffer[4] + 256 * rcvBuffer[3], rcvBuffer[2] + 256 * rcvBuffer[1], rcvBuffer[0] };
        }

        /// <summary>
        /// Same as ReadT except for the command byte 0xAB.
        /// </summary>
        public override int[] ReadV(System.ComponentModel.BackgroundWorker worker)
        {
            ConnectToSP49Board(false);

            ProgrammingMode();
            List<byte> btBuffer = new List<byte>();
            btBuffer.Add(0xAB);
            ushort wReadEEPROMAdress = 0x0084;
            btBuffer.Add((byte)((wReadEEPROMAdress >> 8) & 0xFF));
            btBuffer.Add((byte)((wReadEEPROMAdress) & 0xFF));
            ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
            btBuffer.Add((byte)(crc / 256));
            btBuffer.Add((byte)(crc % 256));
            List<SP49_InterfaceBoard_I2CFrame> i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 1500));
            SP49_InterfaceBoard_I2CFrame[] i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                i2cFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            }
            i2cFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 7, null, 0));
            i2cArray = i2cFrames.ToArray();
            if (SP49IFBoard.I2C_TransferI2CFrames(ref i2cArray, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not read Acceleration from sensor!");
            }
            //Check CRC
            ushort expectedCRC = (ushort)(i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 2] * 256 + i2cArray[1].TransmitBuffer[i2cArray[1].TransmitBuffer.Length - 1]);
            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, i2cArray[1].TransmitBuffer, i2cArray[1].TransmitBuffer.Length - 2);

            byte[] rcvBuffer = new byte[i2cArray[1].TransmitBuffer.Length - 2];
            for (int i = 0; i < rcvBuffer.Length; i++)
            {
                if (expectedCRC != calcCRC)
                {
                    rcvBuffer[i] = 0xFF;
                }
                else
                {
                    rcvBuffer[i] = i2cArray[1].TransmitBuffer[i];
                }
            }

            DisconnectFromSIBBoard();

            return new int[] { rcvBuffer[4] + 256 * rcvBuffer[3], rcvBuffer[2] + 256 * rcvBuffer[1], rcvBuffer[0] };
        }

        /// <summary>
        /// Enters programming mode. The reset pin is pulsed while the isolate pin is active; then
        /// the I2C bus is switched on, the isolation is released, and after 20 ms the two-byte
        /// entry frame is sent to 0x36. ProgramHexFile calls this twice, once before erasing and
        /// once before writing. A failed reset step or entry transfer throws.
        /// </summary>
        private void ProgrammingMode()
        {
            //Ativate the on-board sim-card selector for use
            SP49IFBoard.IO_ActivateIsolatePin(true);

            //Reset sensor
            SP49_InterfaceBoard_StatusValue status = SP49IFBoard.IO_ActivateResetPin(true);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not reset SP49!");
            }
            status = SP49IFBoard.IO_ActivateResetPin(false);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not release reset of SP49!");
            }
            SP49IFBoard.I2C_SetI2CBusOnOff(true);
            SP49IFBoard.IO_ActivateIsolatePin(false);
            Thread.Sleep(20);
            //Send I2C ProgrammingMode Commands
            byte[] testModeData = new byte[] { 0x1F, 0x5A };
            SP49_InterfaceBoard_I2CFrame[] I2CTransferArray = new SP49_InterfaceBoard_I2CFrame[1];
            I2CTransferArray[0] = new SP49_InterfaceBoard_I2CFrame(false, 00, testModeData, 0);
            //Send
            status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CTransferArray, 0x36, 10000);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not send enter PM command: " + status.ToString() + "\rAre the jumpers correctly set for I2C?");
            }
        }

        /// <summary>
        /// Runs the same reset, bus and 20 ms sequence as ProgrammingMode but without activating
        /// the isolate pin first, then sends a three-byte entry frame. ProgramHexFile_BRIRARAConfig
        /// relies on it before its CRC-less commands.
        /// </summary>
        private void TestMode()
        {
            //Reset sensor
            SP49_InterfaceBoard_StatusValue status = SP49IFBoard.IO_ActivateResetPin(true);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not reset SP49!");
            }
            status = SP49IFBoard.IO_ActivateResetPin(false);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not release reset of SP49!");
            }
            SP49IFBoard.I2C_SetI2CBusOnOff(true);
            SP49IFBoard.IO_ActivateIsolatePin(false);
            Thread.Sleep(20);
            //Send I2C EnterTestModeSequence
            byte[] testModeData = new byte[] { 0x6C, 0x75, 0x71 };
            SP49_InterfaceBoard_I2CFrame[] I2CTransferArray = new SP49_InterfaceBoard_I2CFrame[1];
            I2CTransferArray[0] = new SP49_InterfaceBoard_I2CFrame(false, 00, testModeData, 0);
            status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CTransferArray, 0x36, 10000);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not send enter PM command: " + status.ToString());
            }
        }

        /// <summary>
        /// Runs the reset, bus and isolate steps as in TestMode, then sends a two-byte frame.
        /// ProgramHexFile and the readout methods call it last, and SetNormalMode wraps it with
        /// connect and disconnect.
        /// </summary>
        private void NormalMode()
        {
            //Reset sensor
            SP49_InterfaceBoard_StatusValue status = SP49IFBoard.IO_ActivateResetPin(true);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not reset SP49!");
            }
            status = SP49IFBoard.IO_ActivateResetPin(false);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not release reset of SP49!");
            }
            SP49IFBoard.I2C_SetI2CBusOnOff(true);
            SP49IFBoard.IO_ActivateIsolatePin(false);
            Thread.Sleep(20);
            //Send I2C NormalCommand
            byte[] testModeData = new byte[] { 0x98, 0x76 };
            SP49_InterfaceBoard_I2CFrame[] I2CTransferArray = new SP49_InterfaceBoard_I2CFrame[1];
            I2CTransferArray[0] = new SP49_InterfaceBoard_I2CFrame(false, 00, testModeData, 0);
            status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CTransferArray, 0x36, 10000);
            if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
            {
                throw new Exception("Could not send enter PM command: " + status.ToString());
            }
        }

        /// <summary>
        /// Reads the code sectors back into a new interpreter in programming mode. The readout
        /// layout differs from the programming one: 0xB800 reads 0xC000 to 0xEFFF and 0xB800 to
        /// 0xBFFF, while 0xC000 reads only 0xC000 to 0xEFFF; the User Config and 0xB000 pages are
        /// not included. Lines are read 20 per transfer, and a failed batch is repeated up to ten
        /// consecutive times. Afterwards a lock flag is derived from which sectors contain a byte
        /// other than 0xFF.
        /// </summary>
        public override HexFileInterpreter ReadoutCustomerCodeFlash(System.ComponentModel.BackgroundWorker worker)
        {
            int[] CodeStartMTPAdresses = null;
            int[] CodeSectorSizes = null;
            if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                CodeStartMTPAdresses = new int[] { 
                    0xC000, //All other pages
                    0xB800, //Page0
                }; //in decimal: 49152, 47104
                CodeSectorSizes = new int[] { 
                    0x2FFF, //All other pages
                    0x7FF, //Page0
                };  //in decimal: 12287, 2047
            }
            else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                CodeStartMTPAdresses = new int[] { 
                    0xC000, //All other pages
                }; //in decimal: 49152
                CodeSectorSizes = new int[] { 
                    0x2FFF, //All other pages
                };  //in decimal: 12287
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //Prepare for readout
            HexFileInterpreter uploadedCodeFlash = new HexFileInterpreter(CodeStartMTPAdresses, CodeSectorSizes, 0x69);

            ConnectToSP49Board(false);
            if (worker != null) worker.ReportProgress(5, "Setting device to programming-mode");
            ProgrammingMode();

            //How to read out: For every sector, read sequentially lines of 32 bytes each, several lines in one transfer
            int LinesToRead = 0;
            for (int i = 0; i < CodeSectorSizes.Length; i++)
            {
                LinesToRead += CodeSectorSizes[i];
            }
            // Sum of the sizes divided by 32, rounded up. The 0xB800 layout gives (12287 + 2047) /
            // 32 = 447.9, so 448 lines; the 0xC000 layout gives 384.
            LinesToRead = (int)Math.Ceiling((double)LinesToRead / 32);

            int ActiveAddress = 0;
            int PreparedLines = 0;
            int ReadFlashLinesInParallelMax = 20;
            List<SP49_InterfaceBoard_I2CFrame> AllI2CFrames = new List<SP49_InterfaceBoard_I2CFrame>();

            int cntCRCErrors = 0;
            bool ReadoutOk = true;
            string errorMsg = "";
            for (int i = 0; i < CodeStartMTPAdresses.Length; i++)
            {
                // Line offsets step by 32 while they stay below the size, so size 0x2FFF reads
                // offsets 0 to 12256: 384 lines ending at 0xEFFF.
                while (ActiveAddress < CodeSectorSizes[i])
                {
                    //Steer the user-updated
                    if (worker != null) worker.ReportProgress(5 + (int)(PreparedLines * 100.0 / LinesToRead), "Reading line " + PreparedLines + " of " + LinesToRead);
                    AllI2CFrames.Clear();
                    for (int j = 0; j < ReadFlashLinesInParallelMax; j++)
                    {
                        //Prepare read-command in one I2CFrame to have as many in one transfer for performance
                        if (ActiveAddress >= CodeSectorSizes[i])
                        {
                            break;
                        }
                        List<byte> btBuffer = new List<byte>();
                        btBuffer.Add(0xA2);
                        btBuffer.Add((byte)(((CodeStartMTPAdresses[i] + ActiveAddress) / 256)));
                        btBuffer.Add((byte)(((CodeStartMTPAdresses[i] + ActiveAddress)) % 256));
                        ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                        btBuffer.Add((byte)(crc / 256));
                        btBuffer.Add((byte)(crc % 256));
                        // Uses the same request and 34-byte read as the read-back verification,
                        // two frames per line.
                        AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 20));
                        AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 34, null, 1));
                        PreparedLines += 1;
                        ActiveAddress += 32;
                    }

                    //Execute readout-command
                    SP49_InterfaceBoard_I2CFrame[] I2CArray = AllI2CFrames.ToArray();
                    SP49_InterfaceBoard_StatusValue status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CArray, 0x36, 10000);
                    if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        ReadoutOk = false;
                        errorMsg = "Could not send read flash-line commands: " + status.ToString();
                    }

                    //Check data
                    if (ReadoutOk)
                    {
                        for (int j = 0; j < (I2CArray.Length / 2); j++)
                        {
                            //Check CRCs
                            ushort expectedCRC = (ushort)(I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 2] * 256 + I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 1]);
                            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, I2CArray[j * 2 + 1].TransmitBuffer, I2CArray[j * 2 + 1].TransmitBuffer.Length - 2);
                            if (expectedCRC != calcCRC)
                            {
                                ReadoutOk = false;
                                errorMsg = "CRC-mismatch after reading flash line from sensor!";
                            }

                            if (ReadoutOk)
                            {
                                for (int k = 0; k < 32; k++)
                                {
                                    // ActiveAddress has already moved past the whole batch, so the
                                    // batch start is ActiveAddress minus (frames / 2) * 32. After
                                    // a full first batch ActiveAddress is 640, and line j = 19
                                    // lands at start + 640 - 640 + 608.
                                    uploadedCodeFlash.AddDataIncCRC(CodeStartMTPAdresses[i] + ActiveAddress - (I2CArray.Length / 2) * 32 + j * 32 + k, I2CArray[j * 2 + 1].TransmitBuffer[k], false);
                                }
                            }
                        }
                    }
                    // On failure the batch is rewound by its line count in both ActiveAddress and
                    // PreparedLines, then read again. Ten consecutive failures throw the last
                    // error message.
                    if (!ReadoutOk)
                    {
                        ReadoutOk = true;
                        cntCRCErrors++;
                        ActiveAddress -= (I2CArray.Length / 2) * 32;
                        PreparedLines -= (I2CArray.Length / 2);
                        if (cntCRCErrors == 10)
                        {
                            throw new Exception(errorMsg);
                        }
                    }
                    else
                    {
                        cntCRCErrors = 0;
                    }
                }
                // Offsets restart at 0 for the next sector.
                ActiveAddress = 0;
            }

            //Read already done, how about the lock status?
            bool[] LockCodeFlashSectors = new bool[CodeSectorSizes.Length];
            for (int i = 0; i < LockCodeFlashSectors.Length; i++)
            {
                LockCodeFlashSectors[i] = true;
            }

            bool LockedStatus = false;
            //Is one adress aa?
            for (int i = 0; i < uploadedCodeFlash.DataPairs.Count; i++)
            {
                // DataPairs entries are read as [address, value]. A value other than 0xFF clears
                // the flag of the sector whose range, start to start + size inclusive, contains
                // the address. LockedStatus becomes true once every sector has such a byte, and
                // that ends the scan.
                if (uploadedCodeFlash.DataPairs[i][1] != 0xFF)
                {
                    //Tell lock for correct sector
                    int belongsTosector = -1;
                    for (int j = 0; j < CodeStartMTPAdresses.Length; j++)
                    {
                        if (uploadedCodeFlash.DataPairs[i][0] >= CodeStartMTPAdresses[j] && uploadedCodeFlash.DataPairs[i][0] < (CodeStartMTPAdresses[j] + (CodeSectorSizes[j] + 1)))
                        {
                            belongsTosector = j;
                        }
                    }

                    LockCodeFlashSectors[belongsTosector] = false;

                    LockedStatus = true;
                    for (int j = 0; j < LockCodeFlashSectors.Length; j++)
                    {
                        if (LockCodeFlashSectors[j] == true)
                        {
                            LockedStatus = false;
                            break;
                        }
                    }

                    if (LockedStatus == true)
                    {
                        break;
                    }
                }
            }
            // _LockedStatus is stored inverted: it is true when at least one sector read back as
            // all 0xFF. For example, in the 0xB800 layout with code at 0xC000 and an all-0xFF
            // 0xB800 page, LockedStatus stays false and _LockedStatus is set to true.
            uploadedCodeFlash._LockedStatus = !LockedStatus;
            uploadedCodeFlash._LockedStatusByte = 0xFF;

            uploadedCodeFlash.RemoveSectorEndZeros();

            if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
            // Finishes by resetting into normal mode; the board is not disconnected.
            NormalMode();

            //Handover and close
            return uploadedCodeFlash;
        }

        /// <summary>
        /// Runs the same readout procedure as ReadoutCustomerCodeFlash over the User Config sector
        /// only. In both layouts that sector is 0xF300 with size 0xFF, so 255 / 32 rounds up to 8
        /// lines, 0xF300 to 0xF3FF, sent in one batch.
        /// </summary>
        public override HexFileInterpreter ReadoutUserConfigSectorFlash(System.ComponentModel.BackgroundWorker worker)
        {
            int[] CustStartMTPAdresses = null;
            int[] CustSectorSizes = null;
            if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                CustStartMTPAdresses = new int[] { 
                    0xF300, //UCS
                }; //in decimal: 62208
                CustSectorSizes = new int[] { 
                    0xFF, //UCS
                };  //in decimal: 255
            }
            else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                CustStartMTPAdresses = new int[] { 
                    0xF300, //UCS
                }; //in decimal: 62208
                CustSectorSizes = new int[] { 
                    0xFF, //UCS
                };  //in decimal: 255
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //Prepare for readout
            HexFileInterpreter uploadedCodeFlash = new HexFileInterpreter(CustStartMTPAdresses, CustSectorSizes, 0x69);

            ConnectToSP49Board(false);
            if (worker != null) worker.ReportProgress(5, "Setting device to programming-mode");
            ProgrammingMode();

            //How to read out: For every sector, read sequentially lines of 32 bytes each, several lines in one transfer
            int LinesToRead = 0;
            for (int i = 0; i < CustSectorSizes.Length; i++)
            {
                LinesToRead += CustSectorSizes[i];
            }
            LinesToRead = (int)Math.Ceiling((double)LinesToRead / 32);

            int ActiveAddress = 0;
            int PreparedLines = 0;
            int ReadFlashLinesInParallelMax = 20;
            List<SP49_InterfaceBoard_I2CFrame> AllI2CFrames = new List<SP49_InterfaceBoard_I2CFrame>();

            int cntCRCErrors = 0;
            bool ReadoutOk = true;
            string errorMsg = "";
            for (int i = 0; i < CustStartMTPAdresses.Length; i++)
            {
                while (ActiveAddress < CustSectorSizes[i])
                {
                    //Steer the user-updated
                    if (worker != null) worker.ReportProgress(5 + (int)(PreparedLines * 100.0 / LinesToRead), "Reading line " + PreparedLines + " of " + LinesToRead);
                    AllI2CFrames.Clear();
                    for (int j = 0; j < ReadFlashLinesInParallelMax; j++)
                    {
                        //Prepare read-command in one I2CFrame to have as many in one transfer for performance
                        if (ActiveAddress >= CustSectorSizes[i])
                        {
                            break;
                        }
                        List<byte> btBuffer = new List<byte>();
                        btBuffer.Add(0xA2);
                        btBuffer.Add((byte)(((CustStartMTPAdresses[i] + ActiveAddress) / 256)));
                        btBuffer.Add((byte)(((CustStartMTPAdresses[i] + ActiveAddress)) % 256));
                        ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                        btBuffer.Add((byte)(crc / 256));
                        btBuffer.Add((byte)(crc % 256));
                        AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 20));
                        AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 34, null, 1));
                        PreparedLines += 1;
                        ActiveAddress += 32;
                    }

                    //Execute readout-command
                    SP49_InterfaceBoard_I2CFrame[] I2CArray = AllI2CFrames.ToArray();
                    SP49_InterfaceBoard_StatusValue status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CArray, 0x36, 10000);
                    if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        ReadoutOk = false;
                        errorMsg = "Could not send read flash-line commands: " + status.ToString();
                    }

                    //Check data
                    if (ReadoutOk)
                    {
                        for (int j = 0; j < (I2CArray.Length / 2); j++)
                        {
                            //Check CRCs
                            ushort expectedCRC = (ushort)(I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 2] * 256 + I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 1]);
                            ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, I2CArray[j * 2 + 1].TransmitBuffer, I2CArray[j * 2 + 1].TransmitBuffer.Length - 2);
                            if (expectedCRC != calcCRC)
                            {
                                ReadoutOk = false;
                                errorMsg = "CRC-mismatch after reading flash line from sensor!";
                            }

                            if (ReadoutOk)
                            {
                                for (int k = 0; k < 32; k++)
                                {
                                    uploadedCodeFlash.AddDataIncCRC(CustStartMTPAdresses[i] + ActiveAddress - (I2CArray.Length / 2) * 32 + j * 32 + k, I2CArray[j * 2 + 1].TransmitBuffer[k], false);
                                }
                            }

                        }
                    }
                    if (!ReadoutOk)
                    {
                        ReadoutOk = true;
                        cntCRCErrors++;
                        ActiveAddress -= (I2CArray.Length / 2) * 32;
                        PreparedLines -= (I2CArray.Length / 2);
                        if (cntCRCErrors == 10)
                        {
                            throw new Exception(errorMsg);
                        }
                    }
                    else
                    {
                        cntCRCErrors = 0;
                    }
                }
                ActiveAddress = 0;
            }

            //Read already done, how about the lock status?
            bool[] LockCodeFlashSectors = new bool[CustSectorSizes.Length];
            for (int i = 0; i < LockCodeFlashSectors.Length; i++)
            {
                LockCodeFlashSectors[i] = true;
            }

            bool LockedStatus = false;
            //Is one adress aa?
            for (int i = 0; i < uploadedCodeFlash.DataPairs.Count; i++)
            {
                // With a single sector, LockedStatus turns true at the first byte other than 0xFF.
                // _LockedStatus is therefore true only when the whole sector read as 0xFF.
                if (uploadedCodeFlash.DataPairs[i][1] != 0xFF)
                {
                    //Tell lock for correct sector
                    int belongsTosector = -1;
                    for (int j = 0; j < CustStartMTPAdresses.Length; j++)
                    {
                        if (uploadedCodeFlash.DataPairs[i][0] >= CustStartMTPAdresses[j] && uploadedCodeFlash.DataPairs[i][0] < (CustStartMTPAdresses[j] + (CustSectorSizes[j] + 1)))
                        {
                            belongsTosector = j;
                        }
                    }

                    LockCodeFlashSectors[belongsTosector] = false;

                    LockedStatus = true;
                    for (int j = 0; j < LockCodeFlashSectors.Length; j++)
                    {
                        if (LockCodeFlashSectors[j] == true)
                        {
                            LockedStatus = false;
                            break;
                        }
                    }

                    if (LockedStatus == true)
                    {
                        break;
                    }
                }
            }
            uploadedCodeFlash._LockedStatus = !LockedStatus;
            uploadedCodeFlash._LockedStatusByte = 0xFF;

            uploadedCodeFlash.RemoveSectorEndZeros();

            if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
            NormalMode();

            //Handover and close
            return uploadedCodeFlash;
        }

        /// <summary>
        /// Connects, resets into normal mode and disconnects. If the reset throws, the disconnect
        /// is skipped.
        /// </summary>
        public override void SetNormalMode()
        {
            ConnectToSP49Board(false);
            NormalMode();
            DisconnectFromSIBBoard();
        }

        /// <summary>
        /// Reads the BRIRARA config sector, 0xB000 with size 0x3FF in both layouts, through the
        /// programming-mode 0xA2 read, although the sector is written in test mode. 1023 / 32
        /// rounds up to 32 lines, 0xB000 to 0xB3FF, read as batches of 20 and 12 lines.
        /// </summary>
        public override HexFileInterpreter ReadoutBRIRARAConfigFlash(System.ComponentModel.BackgroundWorker worker)
        {
            int[] CustStartMTPAdresses = null;
            int[] CustSectorSizes = null;
            if (_SelectedStartadresses == 0xB800 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13"|| _SelectedSiliconVersion == "C14"))
            {
                CustStartMTPAdresses = new int[] { 
                    0xB000, //BRIRARAConfig
                }; //in decimal: 45056
                CustSectorSizes = new int[] { 
                    0x03FF, //BRIRARAConfig
                };  //in decimal: 1023
            }
            else if (_SelectedStartadresses == 0xC000 && (_SelectedSiliconVersion == "C11" || _SelectedSiliconVersion == "C13" || _SelectedSiliconVersion == "C14"))
            {
                CustStartMTPAdresses = new int[] { 
                    0xB000, //BRIRARAConfig
                }; //in decimal: 45056
                CustSectorSizes = new int[] { 
                    0x03FF, //BRIRARAConfig
                };  //in decimal: 1023
            }
            else
            {
                throw new Exception("Invalid Code startaddress or silicon version selected!");
            }

            //Prepare for readout
            HexFileInterpreter uploadedCodeFlash = new HexFileInterpreter(CustStartMTPAdresses, CustSectorSizes, 0x69);

            ConnectToSP49Board(false);
            if (worker != null) worker.ReportProgress(5, "Setting device to programming-mode");
            ProgrammingMode();

            //How to read out: For every sector, read sequentially lines of 32 bytes each, several lines in one transfer
            int LinesToRead = 0;
            for (int i = 0; i < CustSectorSizes.Length; i++)
            {
                LinesToRead += CustSectorSizes[i];
            }
            LinesToRead = (int)Math.Ceiling((double)LinesToRead / 32);

            int ActiveAddress = 0;
            int PreparedLines = 0;
            int ReadFlashLinesInParallelMax = 20;
            List<SP49_InterfaceBoard_I2CFrame> AllI2CFrames = new List<SP49_InterfaceBoard_I2CFrame>();

            int cntCRCErrors = 0;
            bool ReadoutOk = true;
            string errorMsg = "";
            for (int i = 0; i < CustStartMTPAdresses.Length; i++)
            {
                while (ActiveAddress < CustSectorSizes[i])
                {
                    //Steer the user-updated
                    if (worker != null) worker.ReportProgress(5 + (int)(PreparedLines * 100.0 / LinesToRead), "Reading line " + PreparedLines + " of " + LinesToRead);
                    AllI2CFrames.Clear();
                    for (int j = 0; j < ReadFlashLinesInParallelMax; j++)
                    {
                        //Prepare read-command in one I2CFrame to have as many in one transfer for performance
                        if (ActiveAddress >= CustSectorSizes[i])
                        {
                            break;
                        }
                        List<byte> btBuffer = new List<byte>();
                        btBuffer.Add(0xA2);
                        btBuffer.Add((byte)(((CustStartMTPAdresses[i] + ActiveAddress) / 256)));
                        btBuffer.Add((byte)(((CustStartMTPAdresses[i] + ActiveAddress)) % 256));
                        ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                        btBuffer.Add((byte)(crc / 256));
                        btBuffer.Add((byte)(crc % 256));
                        AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 20));
                        AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 34, null, 1));
                        PreparedLines += 1;
                        ActiveAddress += 32;
                    }

                    //Execute readout-command
                    SP49_InterfaceBoard_I2CFrame[] I2CArray = AllI2CFrames.ToArray();
                    SP49_InterfaceBoard_StatusValue status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CArray, 0x36, 10000);
                    if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                    {
                        ReadoutOk = false;
                        errorMsg = "Could not send read flash-line commands: " + status.ToString();
                    }

                    //Check data
                    for (int j = 0; j < (I2CArray.Length / 2); j++)
                    {
                        //Check CRCs
                        ushort expectedCRC = (ushort)(I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 2] * 256 + I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 1]);
                        ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, I2CArray[j * 2 + 1].TransmitBuffer, I2CArray[j * 2 + 1].TransmitBuffer.Length - 2);
                        if (expectedCRC != calcCRC)
                        {
                            ReadoutOk = false;
                            errorMsg = "CRC-mismatch after reading flash line from sensor!";
                        }

                        if (ReadoutOk)
                        {
                            for (int k = 0; k < 32; k++)
                            {
                                uploadedCodeFlash.AddDataIncCRC(CustStartMTPAdresses[i] + ActiveAddress - (I2CArray.Length / 2) * 32 + j * 32 + k, I2CArray[j * 2 + 1].TransmitBuffer[k], false);
                            }
                        }

                    }
                    if (!ReadoutOk)
                    {
                        ReadoutOk = true;
                        cntCRCErrors++;
                        ActiveAddress -= (I2CArray.Length / 2) * 32;
                        PreparedLines -= (I2CArray.Length / 2);
                        if (cntCRCErrors == 10)
                        {
                            throw new Exception(errorMsg);
                        }
                    }
                    else
                    {
                        cntCRCErrors = 0;
                    }
                }
                ActiveAddress = 0;
            }

            //Read already done, how about the lock status?
            //Calc Lock-Value to check next
            bool[] LockCodeFlashSectors = new bool[CustSectorSizes.Length];
            for (int i = 0; i < LockCodeFlashSectors.Length; i++)
            {
                LockCodeFlashSectors[i] = true;
            }

            //Is one adress aa?
            bool LockedStatus = false;
            for (int i = 0; i < uploadedCodeFlash.DataPairs.Count; i++)
            {
                // Same single-sector lock rule as the User Config readout: any byte other than
                // 0xFF in 0xB000 to 0xB3FF makes _LockedStatus false.
                if (uploadedCodeFlash.DataPairs[i][1] != 0xFF)
                {
                    //Tell lock for correct sector
                    int belongsTosector = -1;
                    for (int j = 0; j < CustStartMTPAdresses.Length; j++)
                    {
                        if (uploadedCodeFlash.DataPairs[i][0] >= CustStartMTPAdresses[j] && uploadedCodeFlash.DataPairs[i][0] < (CustStartMTPAdresses[j] + (CustSectorSizes[j] + 1)))
                        {
                            belongsTosector = j;
                        }
                    }

                    LockCodeFlashSectors[belongsTosector] = false;

                    LockedStatus = true;
                    for (int j = 0; j < LockCodeFlashSectors.Length; j++)
                    {
                        if (LockCodeFlashSectors[j] == true)
                        {
                            LockedStatus = false;
                            break;
                        }
                    }

                    if (LockedStatus == true)
                    {
                        break;
                    }
                }
            }
            uploadedCodeFlash._LockedStatus = !LockedStatus;
            uploadedCodeFlash._LockedStatusByte = 0xFF;

            uploadedCodeFlash.RemoveSectorEndZeros();

            if (worker != null) worker.ReportProgress(98, "Setting to normal mode");
            NormalMode();

            //Handover and close
            return uploadedCodeFlash;
        }

        /// <summary>
        /// Returns count bytes starting at any address. It reads whole 32-byte lines in programming
        /// mode and cuts the requested window out of them. Any transport or CRC error throws at
        /// once with no retry, and the method neither disconnects nor switches to normal mode.
        /// </summary>
        public override byte[] ReadFlashData(int adress, int count)
        {
            List<SP49_InterfaceBoard_I2CFrame> AllI2CFrames = new List<SP49_InterfaceBoard_I2CFrame>();
            // Rounds down to the line start: 0xC045 becomes 0xC040, with offset 5.
            int ActiveAddress = (adress / 32) * 32;

            //Start with sensor connection
            ConnectToSP49Board(false);

            //Enter programming mode
            ProgrammingMode();

            // The lines needed must cover the offset plus the count: offset 5 with count 10 needs
            // 1 line, and offset 30 with count 4 needs 2. A count of 0 needs none, so only the
            // connection and mode entry happen and an empty array is returned.
            int LinesToRead = (int)Math.Ceiling((double)((adress % 32) + count) / 32);
            byte[] tmpReadoutCodeFlash = new byte[LinesToRead * 32];

            int PreparedLines = 0;

            while (PreparedLines < LinesToRead)
            {
                // Ten lines per transfer, using the same request and 34-byte read as the readout
                // methods.
                int ReadFlashLinesInParallelMax = 10;
                AllI2CFrames.Clear();
                for (int j = 0; j < ReadFlashLinesInParallelMax; j++)
                {
                    //Prepare read-command in one I2CFrame to have as many in one transfer for performance
                    if (PreparedLines + j >= LinesToRead)
                    {
                        break;
                    }
                    List<byte> btBuffer = new List<byte>();
                    btBuffer.Add(0xA2);
                    // Address of line PreparedLines + j, counted from the aligned start.
                    btBuffer.Add((byte)((ActiveAddress + (PreparedLines * 32) + (j * 32)) / 256));
                    btBuffer.Add((byte)((ActiveAddress + (PreparedLines * 32) + (j * 32)) & 0xFF));
                    ushort crc = SIBMessage.crc16_ccitt(0xffff, btBuffer.ToArray(), btBuffer.Count);
                    btBuffer.Add((byte)(crc / 256));
                    btBuffer.Add((byte)(crc % 256));
                    AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(false, 00, btBuffer.ToArray(), 20));
                    AllI2CFrames.Add(new SP49_InterfaceBoard_I2CFrame(true, 34, null, 1));
                }

                //Execute readout-command
                SP49_InterfaceBoard_I2CFrame[] I2CArray = AllI2CFrames.ToArray();
                SP49_InterfaceBoard_StatusValue status = SP49IFBoard.I2C_TransferI2CFrames(ref I2CArray, 0x36, 10000);
                if (status != SP49_InterfaceBoard_StatusValue.SiBoard_IPC_Success)
                {
                    throw new Exception("Could not send read flash-line commands: " + status.ToString());
                }

                //Check data
                for (int j = 0; j < (I2CArray.Length / 2); j++)
                {
                    //Check CRCs
                    ushort expectedCRC = (ushort)(I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 2] * 256 + I2CArray[j * 2 + 1].TransmitBuffer[I2CArray[j * 2 + 1].TransmitBuffer.Length - 1]);
                    ushort calcCRC = SIBMessage.crc16_ccitt(0xffff, I2CArray[j * 2 + 1].TransmitBuffer, I2CArray[j * 2 + 1].TransmitBuffer.Length - 2);
                    if (expectedCRC != calcCRC)
                    {
                        throw new Exception("CRC-mismatch after reading flash line from sensor!");
                    }

                    // Length - 2 is 32 for a 34-byte reply, so each line fills its own 32-byte
                    // slot in the buffer.
                    for (int k = 0; k < I2CArray[j * 2 + 1].TransmitBuffer.Length - 2; k++)
                    {
                        tmpReadoutCodeFlash[(PreparedLines + j) * 32 + k] = I2CArray[j * 2 + 1].TransmitBuffer[k];
                    }

                }
                // Advances by the number of lines actually queued, which is fewer than ten only in
                // the last batch.
                PreparedLines += I2CArray.Length / 2;
            }

            byte[] arrayToGive = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // Skips the offset into the first line: with 0xC045 and count 10, buffer bytes 5
                // to 14 are returned.
                arrayToGive[i] = tmpReadoutCodeFlash[(adress % 32) + i];
            }

            return arrayToGive;
        }
    }
}
