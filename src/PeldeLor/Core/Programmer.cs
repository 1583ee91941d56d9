/*
 * Coordinates the main window and the programming hardware. The public Request methods are called
 * from the GUI. Each one checks that no other job is running and, for some jobs, that the active
 * board driver is of an accepted type. It then stores its arguments in fields, sets
 * CurrentWorkerTask and starts the single BackgroundWorker. Worker_DoWork switches on that task,
 * runs the matching private method against _ProgMainboard and pushes status text and results into
 * MainGUI. Worker_RunWorkerCompleted reports errors or completion and resets the task to None. A
 * search fills FoundMainBoards, and a GUI selection triggers a board-information readout that
 * replaces _ProgMainboard with a driver chosen from the mainboard kind and subboard IDs; the
 * runtime type of that driver then decides which later requests are accepted.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace PeldeLor.Core
{
    /// <summary>
    /// Only one instance exists, reached through GetInstance. InitGUI must be called on it before
    /// any request, because most methods outside the worker handlers dereference _GuiInstance and
    /// _ProgMainboard without a null check.
    /// </summary>
    class Programmer
    {
        /// <summary>
        /// Created lazily by GetInstance. The private constructor keeps other code from building a
        /// second coordinator with its own worker.
        /// </summary>
        static Programmer _Instance;
        /// <summary>
        /// Set by InitGUI. Every status line, progress value, dialog and result passes through this
        /// window object.
        /// </summary>
        MainGUI _GuiInstance;

        /// <summary>
        /// The one background worker shared by every long job. Worker.IsBusy is the test each
        /// Request method makes before starting another job, since RunWorkerAsync cannot start a
        /// second run while one is active.
        /// </summary>
        BackgroundWorker Worker;
        /// <summary>
        /// Chosen by a Request method right before RunWorkerAsync. Both DoWork and
        /// RunWorkerCompleted read it to know which job to run and which completion message to
        /// show. It is reset to None when a job finishes.
        /// </summary>
        WorkerTask CurrentWorkerTask;

        /// <summary>
        /// Boards returned by the last search. The selection handler matches the serial number
        /// picked in the GUI against these entries.
        /// </summary>
        Mainboard[] FoundMainBoards;
        /// <summary>
        /// The entry from FoundMainBoards that the user picked. Its concrete type (UWLinkDevice,
        /// SP49BoardDevice or SP4xProgBoardDevice) selects how board information is read and which
        /// driver is built.
        /// </summary>
        Mainboard SelectedMainBoard;

        /// <summary>
        /// The active driver. After each search it is a plain ProgrammerMainboard. The board
        /// readout replaces it with a subboard-specific subclass, and the type checks in the
        /// Request methods and the tab handler rely on which subclass it became.
        /// </summary>
        ProgrammerMainboard _ProgMainboard;
        /// <summary>
        /// Index 0 holds the mainboard's information and index 1 the subboard's. The subboard ID at
        /// index 1 is reused when board information is written back.
        /// </summary>
        BoardInfo[] _BoardInfos;
        /// <summary>
        /// Captured by a Request method for the worker thread, because RunWorkerAsync is started
        /// without an argument. It stays stable while the job runs because no new job can start
        /// while the worker is busy.
        /// </summary>
        string _FileToProgram;

        /// <summary>
        /// Option nodes from the GUI's tree, shared by sensor-ID readout, hex programming and
        /// configuration writing.
        /// </summary>
        TreeNode[] _ProgrammingOptions;

        /// <summary>
        /// Result of the most recent flash readout. RequestFlashStorage writes it to a file and
        /// then clears it, so each readout can be saved once.
        /// </summary>
        HexFileInterpreter _ReadoutFlash;


        /// <summary>
        /// Jobs the worker can run. None marks the idle state between jobs and has no case in
        /// DoWork or in the completion switch, so starting the worker with it ends in the
        /// unknown-task messages.
        /// </summary>
        enum WorkerTask
        {
            FindMainboards,
            /// <summary>
            /// Started by the mainboard selection in the input handler rather than by a public
            /// Request method.
            /// </summary>
            ReadMainBoardInfos,
            ReadSensorID,
            ProgramHexFile,
            None,
            ReadoutUserCodeFlash,
            ReadoutUserConfigSectorFlash,
            ReadoutBRIRARAConfigFlash,
            ReadoutBootFlash,
            ReadA,
            ReadP,
            ReadT,
            ReadV,
            ReadV_TM,
            ReadT_TM,
            /// <summary>
            /// Started by RequestBRIRARAConfigProgramming. It shares _FileToProgram and
            /// _ProgrammingOptions with ProgramHexFile.
            /// </summary>
            WriteBRIRARAConfig,
            DiagRCOsc,
            CheckExtCaps
        };

        /// <summary>
        /// Wires the three worker events once for the lifetime of the singleton. Progress reporting
        /// must be enabled because the task methods call ReportProgress, which throws
        /// InvalidOperationException when WorkerReportsProgress is false.
        /// </summary>
        private Programmer()
        {
            Worker = new BackgroundWorker();
            Worker.WorkerSupportsCancellation = true;
            Worker.WorkerReportsProgress = true;

            Worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            Worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
        }

        /// <summary>
        /// Creates the coordinator on the first call and returns the same object on every later
        /// call.
        /// </summary>
        public static Programmer GetInstance()
        {
            if (_Instance == null) _Instance = new Programmer();
            return _Instance;
        }

        /// <summary>
        /// Binds the coordinator to the main window and starts the first mainboard search. The
        /// InputChanged subscription is made last, so GUI input events reach this class only after
        /// that search has been started.
        /// </summary>
        public void InitGUI(MainGUI GuiInstance)
        {
            _GuiInstance = GuiInstance;
            // The process check that follows may ask the user to close other tools. The spin loop
            // after it waits for the worker to go idle, because RunWorkerAsync throws
            // InvalidOperationException on a busy worker.
            _GuiInstance.OpenTab("BoardSelectionMenuItem", true);

            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            //Start initial search for mainboards
            while (Worker.IsBusy) ;
            CurrentWorkerTask = WorkerTask.FindMainboards;
            Worker.RunWorkerAsync();

            // From here on every board selection, subboard-info edit, tab change and combo-box
            // change is routed to _GuiInstance_InputChanged.
            _GuiInstance.InputChanged += new System.EventHandler<InputChangedEventArgs>(_GuiInstance_InputChanged);
        }

        /// <summary>
        /// Restarts the board search. Unlike InitGUI it refuses with a dialog instead of waiting
        /// when the worker is busy.
        /// </summary>
        public void RequestMainboardListUpdate()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            CurrentWorkerTask = WorkerTask.FindMainboards;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Stores the option nodes before starting, because the worker reads them from
        /// _ProgrammingOptions. The driver's byte array comes back as e.Result and is split into
        /// sensor ID and product code by the completion handler.
        /// </summary>
        public void RequestSensorID(TreeNode[] OptionNodes)
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _ProgrammingOptions = OptionNodes;

            CurrentWorkerTask = WorkerTask.ReadSensorID;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Accepted only while _ProgMainboard is one of six driver subclasses. After a search, or
        /// when no known subboard was recognised, it is a plain ProgrammerMainboard, and the
        /// request ends with a two-second status message instead of a dialog.
        /// </summary>
        public void RequestFileProgramming(string file, TreeNode[] ProgrammingOptions)
        {
            if (_ProgMainboard is SP49CMSISDAPBoard || _ProgMainboard is SP40CMSISDAPBoard || _ProgMainboard is SP40SIBBoard || _ProgMainboard is SP37SIBBoard || _ProgMainboard is SP37SIBFpgaBoard || _ProgMainboard is SP4xProgBoard)
            {
                if (Worker.IsBusy)
                {
                    _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Both fields are written only after the busy check, so a refused request cannot
                // overwrite the arguments of the job still running.
                _FileToProgram = file;
                _ProgrammingOptions = ProgrammingOptions;

                CurrentWorkerTask = WorkerTask.ProgramHexFile;
                Worker.RunWorkerAsync();
            }
            else { _GuiInstance.SetStatus("Invalid Subboard connected!", 2000); }
        }

        /// <summary>
        /// Follows the same pattern as RequestFileProgramming, but accepts only SP49CMSISDAPBoard,
        /// SP37SIBBoard and SP37SIBFpgaBoard. The worker then calls the driver's
        /// ProgramHexFile_BRIRARAConfig.
        /// </summary>
        public void RequestBRIRARAConfigProgramming(string file, TreeNode[] ProgrammingOptions)
        {
            if (_ProgMainboard is SP49CMSISDAPBoard || _ProgMainboard is SP49CMSISDAPBoard || _ProgMainboard is SP37SIBBoard || _ProgMainboard is SP37SIBFpgaBoard)
            {
                if (Worker.IsBusy)
                {
                    _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                _FileToProgram = file;
                _ProgrammingOptions = ProgrammingOptions;

                CurrentWorkerTask = WorkerTask.WriteBRIRARAConfig;
                Worker.RunWorkerAsync();
            }
            else { _GuiInstance.SetStatus("Invalid Subboard connected!", 2000); }
        }

        /// <summary>
        /// Accepts five driver types. SP37SIBFpgaBoard can be programmed but is not in this list,
        /// so a code-flash readout on it ends with the status message.
        /// </summary>
        public void RequestCustomerCodeFlashReadout()
        {
            if (_ProgMainboard is SP49CMSISDAPBoard || _ProgMainboard is SP40CMSISDAPBoard || _ProgMainboard is SP40SIBBoard || _ProgMainboard is SP37SIBBoard || _ProgMainboard is SP4xProgBoard)
            {
                if (Worker.IsBusy)
                {
                    _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                CurrentWorkerTask = WorkerTask.ReadoutUserCodeFlash;
                Worker.RunWorkerAsync();
            }
            else { _GuiInstance.SetStatus("Invalid Subboard connected!", 2000); }
        }

        /// <summary>
        /// Uses the same driver list as the code-flash readout. The result lands in _ReadoutFlash
        /// and is offered to the GUI on completion.
        /// </summary>
        public void RequestUserConfigSectorFlashReadout()
        {
            if (_ProgMainboard is SP49CMSISDAPBoard || _ProgMainboard is SP40CMSISDAPBoard || _ProgMainboard is SP40SIBBoard || _ProgMainboard is SP37SIBBoard || _ProgMainboard is SP4xProgBoard)
            {
                if (Worker.IsBusy)
                {
                    _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                CurrentWorkerTask = WorkerTask.ReadoutUserConfigSectorFlash;
                Worker.RunWorkerAsync();
            }
            else { _GuiInstance.SetStatus("Invalid Subboard connected!", 2000); }
        }

        /// <summary>
        /// Unlike the code and user-config readouts, there is no driver-type check here. Any
        /// current _ProgMainboard is asked to read, and an exception surfaces as e.Error in the
        /// completion handler.
        /// </summary>
        public void RequestBRIRARAConfigFlashReadout()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadoutBRIRARAConfigFlash;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Like the BRIRARA readout, this has no driver-type check; only the busy test guards it.
        /// </summary>
        public void RequestBootFlashReadout()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadoutBootFlash;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. Each string from GenerateHexString becomes
        /// one line of the file. Afterwards the readout is dropped and OfferReadoutFlash(null)
        /// tells the GUI nothing is left to save, so a second call reports that no content has been
        /// read out.
        /// </summary>
        public void RequestFlashStorage(String path)
        {
            if (_ReadoutFlash == null)
            {
                _GuiInstance.SetStatus("No flash-content is readout yet!", 2000);
                return;
            }

            String[] HexStringToStore = _ReadoutFlash.GenerateHexString();
            // StreamWriter(path) creates the file, or overwrites it if it already exists.
            StreamWriter Writer = new StreamWriter(path);

            for (int i = 0; i != HexStringToStore.Length; i++)
            {
                Writer.WriteLine(HexStringToStore[i]);
            }

            Writer.Close();
            // Clearing both the field and the GUI's copy after saving makes the readout one-shot;
            // saving again needs a new readout.
            _ReadoutFlash = null;
            _GuiInstance.OfferReadoutFlash(_ReadoutFlash);

            _GuiInstance.SetStatus("Flash content saved", 1000);
            _GuiInstance.SetProgress(100);
        }

        /// <summary>
        /// Calls the driver directly on the calling thread rather than through the worker, but
        /// still refuses while a worker job runs, so the two never drive the board at once. Errors
        /// are caught here because no completion handler exists to report them.
        /// </summary>
        public void RequestSetNormalMode()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                _ProgMainboard.SetNormalMode();
                _GuiInstance.SetStatus("Device set to Normal-Mode", 1000);
                _GuiInstance.SetProgress(100);
            }
            catch (Exception ex)
            {
                _GuiInstance.ShowMessage("Operation ended with error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _GuiInstance.SetStatus("Operation ended with an error", 2000);
                _GuiInstance.SetProgress(100);
            }
        }

        /// <summary>
        /// Synchronous like RequestSetNormalMode. For SP37SIBFpgaBoard the PP2 instruction dialog
        /// is shown before SetShippingState is called. Other drivers go straight to the call.
        /// </summary>
        public void RequestSetShippingState(TreeNode[] options)
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                if (_ProgMainboard is SP37SIBFpgaBoard)
                {
                    _GuiInstance.ShowMessage("Pull PP2 now down to GND in order to make this command work", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                _ProgMainboard.SetShippingState(options);
                _GuiInstance.SetStatus("Device set to shipping state", 1000);
                _GuiInstance.SetProgress(100);
            }
            catch (Exception ex)
            {
                _GuiInstance.ShowMessage("Operation ended with error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _GuiInstance.SetStatus("Operation ended with an error", 2000);
                _GuiInstance.SetProgress(100);
            }
        }

        /// <summary>
        /// ReadA, ReadP, ReadT, ReadV, their TM variants, DiagRCOsc and CheckExtCaps carry no
        /// arguments and no driver check. Each only sets the task and starts the worker; the
        /// private method of the same name does the work.
        /// </summary>
        public void RequestReadA()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadA;
            Worker.RunWorkerAsync();
        }

        public void RequestReadP()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadP;
            Worker.RunWorkerAsync();
        }

        public void RequestReadT()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadT;
            Worker.RunWorkerAsync();
        }

        public void RequestReadV()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadV;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// The values from this check are passed to OfferDiagResults with selector 0 by the private
        /// DiagRCOsc method.
        /// </summary>
        public void RequestDiagRCOsc()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.DiagRCOsc;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// The values from this check are passed to OfferDiagResults with selector 1 by the private
        /// CheckExtCap method.
        /// </summary>
        public void RequestCheckExtCaps()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.CheckExtCaps;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Follows the same pattern as RequestReadV. The worker calls the driver's ReadV_TM and
        /// labels the values mV_TM.
        /// </summary>
        public void RequestReadV_TM()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

    
          CurrentWorkerTask = WorkerTask.ReadV_TM;
          Worker.RunWorkerAsync();
        }

        public void RequestReadT_TM()
        {
            if (Worker.IsBusy)
            {
                _GuiInstance.ShowMessage("There is currently another task running. Please wait for it to complete!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CurrentWorkerTask = WorkerTask.ReadT_TM;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. It closes the previous driver, starts again from a plain
        /// ProgrammerMainboard, blanks every board-dependent part of the GUI and lets the driver
        /// enumerate attached mainboards. Progress moves through 5, 10 and 90, and the completion
        /// handler sets 100 and hands FoundMainBoards to the GUI. With a null worker no progress is
        /// reported.
        /// </summary>
        private void FindMainBoards(BackgroundWorker worker = null)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            //Close Mainboard if open
            if(_ProgMainboard != null) _ProgMainboard.Close(true);

            //Add new Mainboard instance
            _ProgMainboard = new ProgrammerMainboard();

            //Erase all informations from old subboards
            _GuiInstance.OfferSiliconVersions(null);
            // Clearing silicon versions, start addresses, board information, advanced features and
            // the selected device keeps the GUI from offering options for a board that may no
            // longer be attached.
            _GuiInstance.OfferStartAdresses(null);
            _GuiInstance.OfferBoardInformation(null, false);
            _GuiInstance.OfferAdvancedFeatures(null);
            _GuiInstance.OfferSelectedDevice(null);
            _GuiInstance.SetProgStatus("", SystemColors.GradientActiveCaption, Color.Black, false);

            if (worker != null) worker.ReportProgress(5);

            if (worker != null) worker.ReportProgress(10);

            //Find SIBs
            _ProgMainboard.FindDevices();
            // FoundMainBoards keeps the array returned by this FindDevices call. It reaches
            // OfferMainboards only if the job completes without error.
            FoundMainBoards = _ProgMainboard.FindDevices();

            if (worker != null) worker.ReportProgress(90);
        }

        /// <summary>
        /// Runs on the worker thread in two stages. First it connects a fresh ProgrammerMainboard
        /// to SelectedMainBoard, reads mainboard and subboard IDs with their board information, and
        /// stores them in _BoardInfos. Then it compares those IDs against known combinations and
        /// replaces _ProgMainboard with the matching driver, offering that driver's device name,
        /// silicon versions and start addresses to the GUI. The returned array becomes e.Result and
        /// is shown by OfferBoardInformation on completion.
        /// </summary>
        private BoardInfo[] ReadoutMainBoardInfo(BackgroundWorker worker = null)
        {
            // Index 0 is the mainboard and index 1 the subboard throughout. The matching code
            // further down reads _BoardInfos by these indexes.
            String[] SIBboardIDs = new String[2];
            BoardInfo[] Infos = new BoardInfo[2];

            //Close Mainboard if open
            _ProgMainboard.Close(true);
            _ProgMainboard = null;
            // The connect calls in the branches below go to this new, unopened instance rather
            // than to the one just closed.
            _ProgMainboard = new ProgrammerMainboard();
            // The three branches differ in how the mainboard entry is completed. The UW-link
            // branch keeps what the BoardInfo constructor built from the read data. The SP49 and
            // SP4x branches overwrite Producer, BoardSerialNumber and FirmwareVersion from the
            // device object in SelectedMainBoard.
            if (SelectedMainBoard is UWLinkDevice)
            {
                _ProgMainboard.ConnectToMainBoard((UWLinkDevice)SelectedMainBoard, true);
                _GuiInstance.SetProgress(30);


                // The mainboard ID is read before the subboard ID. Each ID is then used to fetch
                // that board's information record, and firmware information is attached only to
                // the mainboard entry.
                SIBboardIDs[0] = _ProgMainboard.ReadMainboardID();
                SIBboardIDs[1] = _ProgMainboard.ReadSubboardID();

                _GuiInstance.SetProgress(50);

                Infos[0] = new BoardInfo(SIBboardIDs[0], _ProgMainboard.ReadBoardInfo(SIBboardIDs[0]), _ProgMainboard.ReadFirmwareInfo());
                Infos[1] = new BoardInfo(SIBboardIDs[1], _ProgMainboard.ReadBoardInfo(SIBboardIDs[1]), null);

                _GuiInstance.SetProgress(90);

                // Only non-FPGA UW links are disconnected here. WriteBoardInfo uses the same
                // distinction when it skips ConnectToSIBBoard for SP37SIBFpgaBoard.
                if (!((UWLinkDevice)SelectedMainBoard).IsFpgaBased)
                    _ProgMainboard.DisconnectFromSIBBoard();

                _BoardInfos = Infos;
            }
            else if (SelectedMainBoard is SP49BoardDevice)
            {
                _ProgMainboard.ConnectToMainBoard((SP49BoardDevice)SelectedMainBoard, true);
                _GuiInstance.SetProgress(30);


                SIBboardIDs[0] = _ProgMainboard.ReadMainboardID();
                SIBboardIDs[1] = _ProgMainboard.ReadSubboardID();

                _GuiInstance.SetProgress(50);

                Infos[0] = new BoardInfo(SIBboardIDs[0], _ProgMainboard.ReadBoardInfo(SIBboardIDs[0]), _ProgMainboard.ReadFirmwareInfo());
                Infos[1] = new BoardInfo(SIBboardIDs[1], _ProgMainboard.ReadBoardInfo(SIBboardIDs[1]), null);
                Infos[0].Producer = "Pelrebex";
                // The serial number is formatted as 16 upper-case hex digits, the same format the
                // selection handler compares against. For example, 0x1A2B becomes
                // 0000000000001A2B.
                Infos[0].BoardSerialNumber = ((SP49BoardDevice)SelectedMainBoard).Descriptor.SerialNumber.ToString("X16");
                // The firmware string is split at its first dot into major and minor text. Without
                // a dot both parts stay empty.
                String SP49FWVersion = ((SP49BoardDevice)SelectedMainBoard).Descriptor.FWVersion;
                String SP49FWMajor = "";
                if (SP49FWVersion.IndexOf('.') >= 0) SP49FWMajor = SP49FWVersion.Substring(0, SP49FWVersion.IndexOf('.'));
                String SP49FWMinor = "";
                if (SP49FWVersion.IndexOf('.') >= 0) SP49FWMinor = SP49FWVersion.Substring(SP49FWVersion.IndexOf('.') + 1);
                UInt16 FWVer = 0xFFFF;
                // Packs the version into one UInt16 with the major number in the high byte and the
                // minor number in the low byte. For example, 3.7 gives 3 << 8 = 0x0300, then
                // 0x0300 | 7 = 0x0307. If the minor text does not parse, as in 4.1.2, the value
                // keeps only the major byte, 0x0400.
                if (UInt16.TryParse(SP49FWMajor, out FWVer))
                {
                    FWVer <<= 8;
                    UInt16 MinorTmp = 255;
                    if (UInt16.TryParse(SP49FWMinor, out MinorTmp))
                    {
                        // The mask clears the low byte before the minor number is OR-ed in, so the
                        // minor value lands in bits 0 to 7.
                        FWVer &= 0xFF00;
                        FWVer |= MinorTmp;
                    }
                }
                Infos[0].FirmwareVersion = FWVer;

                _GuiInstance.SetProgress(90);

                _ProgMainboard.DisconnectFromSIBBoard();

                _BoardInfos = Infos;
            }
            else if(SelectedMainBoard is SP4xProgBoardDevice)
            {
                // This branch has no firmware string to parse, so FirmwareVersion is set to
                // 0xFFFF. The serial number is BoardSN as the device object reports it.
                _ProgMainboard.ConnectToMainBoard((SP4xProgBoardDevice)SelectedMainBoard, true);
                _GuiInstance.SetProgress(30);


                SIBboardIDs[0] = _ProgMainboard.ReadMainboardID();
                SIBboardIDs[1] = _ProgMainboard.ReadSubboardID();

                _GuiInstance.SetProgress(50);

                Infos[0] = new BoardInfo(SIBboardIDs[0], _ProgMainboard.ReadBoardInfo(SIBboardIDs[0]), _ProgMainboard.ReadFirmwareInfo());
                Infos[1] = new BoardInfo(SIBboardIDs[1], _ProgMainboard.ReadBoardInfo(SIBboardIDs[1]), null);
                Infos[0].Producer = "Pelrebex";
                Infos[0].BoardSerialNumber = ((SP4xProgBoardDevice)SelectedMainBoard).BoardSN;
                UInt16 FWVer = 0xFFFF;
                Infos[0].FirmwareVersion = FWVer;

                _GuiInstance.SetProgress(90);

                _ProgMainboard.DisconnectFromSIBBoard();

                _BoardInfos = Infos;
            }

            //Give diffreent progamming-options depending on found mainboard's subboard
            if (SelectedMainBoard is UWLinkDevice && _BoardInfos.Length == 2 && _BoardInfos[0].ID == "IFXUWLNK" && _BoardInfos[1].ID == "SP400000" && _BoardInfos[1].BoardTypeMajor == "SP40UW")
            {
                // This case matches a UW link reporting mainboard ID IFXUWLNK with subboard
                // SP400000 of type SP40UW. The generic driver is closed and replaced by
                // SP40SIBBoard, and flash is then read through the new driver to learn the device
                // type.
                _ProgMainboard.Close(true);
                _ProgMainboard = null;
                _ProgMainboard = new SP40SIBBoard((UWLinkDevice)SelectedMainBoard);

                //Asking for device type, because this is not supported in dasboard-interface
                byte[] DeviceType = null;
                // The two bytes at 0xB060 are combined with the first byte high. Bytes 0x0C, 0x13
                // give 12 * 256 + 19 = 3091, which is 0xC13, the value tested for C13; 3092 is
                // 0xC14. If the read throws, the zero-filled array yields 0, which matches no
                // branch and leads to the driver's full lists.
                try
                {
                    DeviceType = _ProgMainboard.ReadFlashData(0xB060, 2);
                }
                catch
                {
                    DeviceType = new byte[4];
                }

                if (DeviceType[1] + DeviceType[0] * 256 == 3091)//C13
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C13" });
                    // The two bytes at 0xB086 are combined with the first byte high and compared
                    // with two start addresses. Bytes 0xC0, 0x00 give 0xC000 and narrow the offer
                    // to that single address; 0xB800 works the same way. Any other value offers
                    // the driver's complete Startadresses list.
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    UInt32 Tmp = (UInt32)DataTmp[0] * 256 + (UInt32)DataTmp[1];
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else if (DeviceType[1] + DeviceType[0] * 256 == 3092)//C14
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C14" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    UInt32 Tmp = (UInt32)DataTmp[0] * 256 + (UInt32)DataTmp[1];
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else if (DeviceType[1] + DeviceType[0] * 256 == 3089)//C11
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C11" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    // In the C11 branch the bytes are combined the other way round, with the
                    // second byte high. Here bytes 0x00, 0xC0 give 0xC000.
                    UInt32 Tmp = (UInt32)DataTmp[0] + (UInt32)DataTmp[1] * 256;
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else
                {
                    // An unrecognised device type offers every silicon version and start address
                    // the driver knows, leaving the choice to the user.
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                    _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
            }
            else if (SelectedMainBoard is UWLinkDevice && _BoardInfos.Length == 2 && _BoardInfos[0].ID == "IFXUWLNK" && _BoardInfos[1].ID.Contains("SP37000") && _BoardInfos[1].BoardTypeMajor == "SP37UW")
            {
                // A UW link whose subboard ID contains SP37000 with type SP37UW gets SP37SIBBoard.
                // No flash is read here, so the driver's full silicon-version and start-address
                // lists are offered.
                _ProgMainboard.Close(true);
                _ProgMainboard = null;
                _ProgMainboard = new SP37SIBBoard((UWLinkDevice)SelectedMainBoard);
                _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
            }
            else if (SelectedMainBoard is UWLinkDevice && _BoardInfos.Length == 2 && _BoardInfos[0].Description == "SIB 2.0 Master Board" && _BoardInfos[1].BoardTypeMajor == "SP3x")
            {
                // The SIB 2.0 case is matched by the mainboard's Description rather than its ID.
                // The old driver is closed with false and then passed into the SP37SIBFpgaBoard
                // constructor, so the reference must still be set at this point, unlike in the
                // UW-link branches that null it first.
                _ProgMainboard.Close(false);
                _ProgMainboard = new SP37SIBFpgaBoard((UWLinkDevice)SelectedMainBoard, _ProgMainboard);
                _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
            }
            else if (SelectedMainBoard is SP49BoardDevice && _BoardInfos.Length == 2 && _BoardInfos[0].ID == "CMSIS-DAP" && (_BoardInfos[1].ID == "SP40" ||_BoardInfos[1].ID == "SP41" || _BoardInfos[1].ID =="SP47"))
            {
                // An SP49 device with a CMSIS-DAP mainboard and an SP40, SP41 or SP47 subboard
                // gets SP40CMSISDAPBoard. Device type and start address are decoded as in the SP40
                // UW-link branch, without the C11 case.
                _ProgMainboard.Close(false);
                _ProgMainboard = new SP40CMSISDAPBoard((SP49BoardDevice)SelectedMainBoard);

                //Asking for device type, because this is not supported in dasboard-interface
                byte[] DeviceType = null;
                try
                {
                    DeviceType = _ProgMainboard.ReadFlashData(0xB060, 2);
                }
                catch
                {
                    DeviceType = new byte[4];
                }

                if (DeviceType[1] + DeviceType[0] * 256 == 3091)//C13
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C13" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    UInt32 Tmp = (UInt32)DataTmp[0] * 256 + (UInt32)DataTmp[1];
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else if (DeviceType[1] + DeviceType[0] * 256 == 3092)//C14
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C14" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    UInt32 Tmp = (UInt32)DataTmp[0] * 256 + (UInt32)DataTmp[1];
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                    _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
            }
            else if (SelectedMainBoard is SP49BoardDevice && _BoardInfos.Length == 2 && _BoardInfos[0].ID == "CMSIS-DAP" && _BoardInfos[1].ID == "SP49")
            {
                // An SP49 subboard on a CMSIS-DAP mainboard gets SP49CMSISDAPBoard. Device type
                // and code address are read at offsets 0x40 and 0x3C5 from the 0x10000000 base.
                _ProgMainboard.Close(false);
                _ProgMainboard = new SP49CMSISDAPBoard((SP49BoardDevice)SelectedMainBoard);

                //Asking for device type, because this is not supported in dasboard-interface
                byte[] DeviceType = null;
                try
                {
                    DeviceType = _ProgMainboard.ReadFlashData(0x10000000 + 0x40, 2);
                }
                catch
                {
                    DeviceType = new byte[4];
                }

                // 2577 is 0xA11 and 2578 is 0xA12, with the bytes combined first byte high as
                // above. A failed read gives 0 and reaches the fallback branch.
                if (DeviceType[1] + DeviceType[0] * 256 == 2577)//A11
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "A11" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0x10000000 + 0x3C5, 1);
                    // Only the low four bits of the byte at 0x3C5 count, each step worth 1024
                    // bytes. For example, byte 0x22 gives 2 * 1024 = 0x800 and address 0x10000800,
                    // the only value that narrows the offer to one address; any other value gives
                    // the driver's full list.
                    UInt32 Tmp = (UInt32)0x10000000 + (((UInt32)DataTmp[0]) & 0x000F) * 1024;
                    if (Tmp == 0x10000000 + 0x800) _GuiInstance.OfferStartAdresses(new uint[] { Tmp });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else if (DeviceType[1] + DeviceType[0] * 256 == 2578)//A12
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "A12" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0x10000000 + 0x3C5, 1);
                    UInt32 Tmp = (UInt32)0x10000000 + (((UInt32)DataTmp[0]) & 0x000F) * 1024;
                    if (Tmp == 0x10000000 + 0x800) _GuiInstance.OfferStartAdresses(new uint[] { Tmp });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                    _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
            }
            else if (SelectedMainBoard is SP4xProgBoardDevice && _BoardInfos.Length == 2 && _BoardInfos[0].ID != "" && (_BoardInfos[1].ID == "SP40" || _BoardInfos[1].ID == "SP41" || _BoardInfos[1].ID == "SP47"))
            {
                // SP4x programming boards accept the same subboard IDs as the CMSIS-DAP SP40 case.
                // Here the device-type constants are written in hex, 0xC13 and 0xC14, which equal
                // the 3091 and 3092 used above.
                _ProgMainboard.Close(false);
                _ProgMainboard = new SP4xProgBoard((SP4xProgBoardDevice)SelectedMainBoard);

                //Asking for device type, because this is not supported in dasboard-interface
                byte[] DeviceType = null;
                try
                {
                    DeviceType = _ProgMainboard.ReadFlashData(0xB060, 2);
                }
                catch
                {
                    DeviceType = new byte[4];
                }

                if (DeviceType[1] + DeviceType[0] * 256 == 0xC13)//C13
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C13" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    UInt32 Tmp = (UInt32)DataTmp[0] * 256 + (UInt32)DataTmp[1];
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else if (DeviceType[1] + DeviceType[0] * 256 == 0xC14)//C14
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(new String[] { "C14" });
                    byte[] DataTmp = _ProgMainboard.ReadFlashData(0xB086, 2);
                    UInt32 Tmp = (UInt32)DataTmp[0] * 256 + (UInt32)DataTmp[1];
                    if (Tmp == 0xC000) _GuiInstance.OfferStartAdresses(new uint[] { 0xC000 });
                    else if (Tmp == 0xB800) _GuiInstance.OfferStartAdresses(new uint[] { 0xB800 });
                    else _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
                else
                {
                    _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                    _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                    _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
                }
            }
            else if (SelectedMainBoard is SP49BoardDevice)
            {
                // Any SP49 device that matched none of the combinations above still gets
                // SP49CMSISDAPBoard. The jumper hint appears only when the mainboard reported
                // CMSIS-DAP, which by the earlier branches means the subboard ID was not SP40,
                // SP41, SP47 or SP49.
                if (SelectedMainBoard is SP49BoardDevice && _BoardInfos.Length == 2 && _BoardInfos[0].ID == "CMSIS-DAP")
                {
                    _GuiInstance.ShowMessage("Detected SP49 development-board, but no sensor could be detected.\rPlease make sure that the jumper on\r     'CON_SCL/Tx' is set to 'SCL>PP0'\rand the jumper on\r     'CON_SDA/Rx' is set to 'SDA>PP1'", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                _ProgMainboard.Close(false);
                _ProgMainboard = new SP49CMSISDAPBoard((SP49BoardDevice)SelectedMainBoard);
                _GuiInstance.OfferSelectedDevice(_ProgMainboard.GetDeviceName());
                _GuiInstance.OfferSiliconVersions(_ProgMainboard.SiliconVersions);
                _GuiInstance.OfferStartAdresses(_ProgMainboard.Startadresses);
            }
            // This runs for every outcome, including when no branch matched and _ProgMainboard is
            // still a plain ProgrammerMainboard. The advanced page in the tab handler refuses to
            // open when this feature list is null or empty.
            _GuiInstance.OfferAdvancedFeatures(_ProgMainboard.SupportedAdvancedFeatures);
            _GuiInstance.SetProgStatus("", SystemColors.GradientActiveCaption, Color.Black, false);

            // Returns the local array. For the three recognised mainboard kinds it is the same
            // object stored in _BoardInfos.
            return Infos;
        }

        /// <summary>
        /// The driver returns one byte array. The completion handler, not this method, splits it
        /// into sensor ID and product code according to the driver type.
        /// </summary>
        private byte[] ReadSensorID(TreeNode[] options, BackgroundWorker worker = null)
        {
            _GuiInstance.SetProgress(20, true);

            //Receive chips ID
            return _ProgMainboard.ReadSensorID(options);
        }

        /// <summary>
        /// Called synchronously from the input handler rather than the worker. Only UW-link
        /// mainboards are written; for other mainboard kinds the progress bar just moves from 50 to
        /// 100.
        /// </summary>
        private void WriteBoardInfo(String BoardID, BoardInfo Info)
        {
            _GuiInstance.SetProgress(50, true);

            if (SelectedMainBoard is UWLinkDevice)
            {
                //If subboard is not FPGA-based, it will be already connected
                if(!(_ProgMainboard is SP37SIBFpgaBoard)) _ProgMainboard.ConnectToSIBBoard(false);
                // The raw record and the edited BoardInfo are both handed to the driver, keyed by
                // the subboard ID from the last readout.
                _ProgMainboard.WriteBoardInfo(_BoardInfos[1].ID, Info.BoardInfoRaw,Info);
                _ProgMainboard.DisconnectFromSIBBoard();
            }

            _GuiInstance.SetProgress(100, true);
        }

        /// <summary>
        /// Runs on the worker thread; the driver reports progress through worker. The success
        /// status is set only if ProgramHexFile returns normally. An exception leaves this method
        /// and arrives in the completion handler as e.Error, which sets the red failure status
        /// instead.
        /// </summary>
        private void ProgramHexFile(String file, TreeNode[] options, BackgroundWorker worker)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            _ProgMainboard.ProgramHexFile(file, options, worker);

            // The text says Verification when any option node whose text contains verify, in any
            // letter case, is checked, for example a checked node titled Verify after write. With
            // null options the text is Programming successful.
            bool Verify = false;
            if (options != null)
            {
                for (int i = 0; i != options.Length; i++)
                {
                    if (options[i].Text.ToLower().Contains("verify") && options[i].Checked) Verify = true;
                }
            }
            if (Verify) _GuiInstance.SetProgStatus("Verification successful", Color.SeaGreen, Color.White, true);
            else _GuiInstance.SetProgStatus("Programming successful", Color.SeaGreen, Color.White, true);
        }

        /// <summary>
        /// Follows the same flow as ProgramHexFile, but uses the driver's configuration-writing
        /// method and a fixed success text.
        /// </summary>
        private void BRIRARAConfigProgramming(String file, TreeNode[] options, BackgroundWorker worker)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            _ProgMainboard.ProgramHexFile_BRIRARAConfig(file, options, worker);

            _GuiInstance.SetProgStatus("Writing IFC-Config successful", Color.SeaGreen, Color.White, true);
        }

        /// <summary>
        /// Clears the GUI's readout first, so stale content is not offered for saving while the new
        /// read runs. The completion handler offers the new content. The locked warning prints the
        /// filler byte as two hex digits, for example 0xFF as FF.
        /// </summary>
        private void ReadoutCustomerCodeFlash(BackgroundWorker worker)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            _GuiInstance.OfferReadoutFlash(null);
            _ReadoutFlash = _ProgMainboard.ReadoutCustomerCodeFlash(worker);
            if (_ReadoutFlash._LockedStatus)
            {
                _GuiInstance.ShowMessage("Attention! At least one sector of the device is locked, so all bytes in such a sector have the value 0x" + _ReadoutFlash._LockedStatusByte.ToString("X2") + "!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }

        /// <summary>
        /// Follows the same flow as the code-flash readout, using the driver's boot-flash read.
        /// </summary>
        private void ReadoutBootFlash(BackgroundWorker worker)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            _GuiInstance.OfferReadoutFlash(null);
            _ReadoutFlash = _ProgMainboard.ReadoutBootFlash(worker);
            if (_ReadoutFlash._LockedStatus)
            {
                _GuiInstance.ShowMessage("Attention! At least one sector of the device is locked, so all bytes in such a sector have the value 0x" + _ReadoutFlash._LockedStatusByte.ToString("X2") + "!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }

        /// <summary>
        /// Follows the same flow as the code-flash readout, using the driver's user-configuration
        /// read.
        /// </summary>
        private void ReadoutUserConfigSectorFlash(BackgroundWorker worker)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            _GuiInstance.OfferReadoutFlash(null);
            _ReadoutFlash = _ProgMainboard.ReadoutUserConfigSectorFlash(worker);
            if (_ReadoutFlash._LockedStatus)
            {
                _GuiInstance.ShowMessage("Attention! At least one sector of the device is locked, so all bytes in such a sector have the value 0x" + _ReadoutFlash._LockedStatusByte.ToString("X2") + "!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }

        /// <summary>
        /// Follows the same flow as the other readouts, except that the warning speaks of a single
        /// sector.
        /// </summary>
        private void ReadoutBRIRARAConfigFlash(BackgroundWorker worker)
        {
            //Check whether SIB-Server or UDAS are started
            CheckDisturbingProcesses();

            _GuiInstance.OfferReadoutFlash(null);
            _ReadoutFlash = _ProgMainboard.ReadoutBRIRARAConfigFlash(worker);
            if (_ReadoutFlash._LockedStatus)
            {
                _GuiInstance.ShowMessage("Attention! The sector of the device seems to be locked, so all bytes in such a sector have the value 0x" + _ReadoutFlash._LockedStatusByte.ToString("X2") + "!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }

        /// <summary>
        /// The measurement helpers run on the worker thread and pass the driver's integer results
        /// straight to the GUI with a unit label. The completion handler then only updates status
        /// and progress.
        /// </summary>
        private void ReadA(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.ReadA(worker);
            _GuiInstance.OfferMeasurementResults(Result, "g");
        }

        private void ReadP(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.ReadP(worker);
            _GuiInstance.OfferMeasurementResults(Result, "kPa");
        }

        private void ReadT(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.ReadT(worker);
            _GuiInstance.OfferMeasurementResults(Result, "°C");
        }

        private void ReadV(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.ReadV(worker);
            _GuiInstance.OfferMeasurementResults(Result, "mV");
        }

        /// <summary>
        /// DiagRCOsc and CheckExtCap share OfferDiagResults and pass 0 and 1 to tell the GUI which
        /// check the values belong to.
        /// </summary>
        private void DiagRCOsc(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.DiagRCOsc(worker);
            _GuiInstance.OfferDiagResults(Result, 0);
        }

        private void CheckExtCap(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.CheckExtCaps(worker);
            _GuiInstance.OfferDiagResults(Result, 1);
        }

        /// <summary>
        /// The TM variants reuse OfferMeasurementResults with the labels mV_TM and °C_TM instead of
        /// the plain mV and °C.
        /// </summary>
        private void ReadV_TM(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.ReadV_TM(worker);
            _GuiInstance.OfferMeasurementResults(Result, "mV_TM");
        }

        private void ReadT_TM(BackgroundWorker worker)
        {
            _GuiInstance.SetProgress(20, true);
            Int32[] Result = _ProgMainboard.ReadT_TM(worker);
            _GuiInstance.OfferMeasurementResults(Result, "°C_TM");
        }

        #region EventHandlers

        /// <summary>
        /// Each case sets a status text, reports progress 0 and calls the task method. Anything
        /// that throws is captured by BackgroundWorker and delivered as e.Error to
        /// Worker_RunWorkerCompleted, so no case catches exceptions itself. Only ReadMainBoardInfos
        /// and ReadSensorID set e.Result.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This local Worker hides the field of the same name. It is the object that raised the
            // event, and the field's worker is the only one wired to this handler.
            BackgroundWorker Worker = sender as BackgroundWorker;

            switch (CurrentWorkerTask)
            {
                case WorkerTask.FindMainboards:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Seraching connected Mainboards...", 0);
                        Worker.ReportProgress(0);
                    }
                    FindMainBoards(Worker);
                    break;

                case WorkerTask.ReadMainBoardInfos:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Reading out Information from Mainboard...", 0);
                        Worker.ReportProgress(0);
                    }

                    e.Result = ReadoutMainBoardInfo(Worker);
                    break;

                case WorkerTask.ReadSensorID:
                    if (_GuiInstance != null) 
                    {
                        _GuiInstance.SetStatus("Reading out Sensor-ID...", 0);
                        Worker.ReportProgress(0);
                    }
                    // The byte array is stored as e.Result, and the completion handler tests it
                    // with is byte[] before slicing it.
                    e.Result = (object)ReadSensorID(_ProgrammingOptions, Worker);
                    break;

                case WorkerTask.ProgramHexFile:
                    if (_GuiInstance != null)
                    {
                        // The gray Programming status shown before the job is replaced by green
                        // success in ProgramHexFile, or by red failure in the completion handler.
                        _GuiInstance.SetProgStatus("Programming", Color.Gray, Color.Black, false);
                        _GuiInstance.SetStatus("Flashing Hex-File...", 0);
                        Worker.ReportProgress(0);
                    }
                    ProgramHexFile(_FileToProgram, _ProgrammingOptions, Worker);
                    break;

                case WorkerTask.ReadoutUserCodeFlash:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Reading out code from flash...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadoutCustomerCodeFlash(Worker);
                    break;

                case WorkerTask.ReadoutBootFlash:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Reading out boot sector...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadoutBootFlash(Worker);
                    break;

                case WorkerTask.ReadoutUserConfigSectorFlash:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Reading out user configuration from flash...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadoutUserConfigSectorFlash(Worker);
                    break;

                case WorkerTask.ReadoutBRIRARAConfigFlash:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Reading out BRIRARA-config flash...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadoutBRIRARAConfigFlash(Worker);
                    break;

                case WorkerTask.ReadA:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Measuring Acceleration...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadA(Worker);
                    break;

                case WorkerTask.ReadP:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Measuring Pressure...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadP(Worker);
                    break;

                case WorkerTask.ReadT:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Measuring Temperature...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadT(Worker);
                    break;

                case WorkerTask.ReadV:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Measuring Voltage...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadV(Worker);
                    break;

                case WorkerTask.DiagRCOsc:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Calling DiagRCOsc-check...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.DiagRCOsc(Worker);
                    break;

                case WorkerTask.CheckExtCaps:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Calling ExtCaps-check...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.CheckExtCap(Worker);
                    break;

                case WorkerTask.ReadV_TM:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Measuring Voltage (TM)...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadV_TM(Worker);
                    break;

                case WorkerTask.ReadT_TM:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Measuring Temperature (TM)...", 0);
                        Worker.ReportProgress(0);
                    }
                    this.ReadT_TM(Worker);
                    break;

                case WorkerTask.WriteBRIRARAConfig:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.SetStatus("Writing to BRIRARA-Config...", 0);
                        Worker.ReportProgress(0);
                    }
                    BRIRARAConfigProgramming(_FileToProgram, _ProgrammingOptions, Worker);
                    break;

                // Reached for None or any value without a case. The thread then ends normally, and
                // the completion handler's own default case shows a second message.
                default:
                    if (_GuiInstance != null)
                    {
                        _GuiInstance.ShowMessage("Error: Worker-Thread shall execute unknown task. Exiting Thread. Please report this!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies the task to tmpTask before resetting it to None; the copy selects the messages
        /// below. If the driver is still open, it is disconnected first, whichever way the job
        /// ended.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WorkerTask tmpTask = CurrentWorkerTask;

            CurrentWorkerTask = WorkerTask.None;

            //If someone aborts while mainboard is still connector, disconnect it
            if (_ProgMainboard != null)
                if (_ProgMainboard.IsOpen()) _ProgMainboard.DisconnectFromSIBBoard();

            // An error is checked before cancellation. Only hex programming gets the red status;
            // other tasks just show the dialog and reset progress.
            if (e.Error != null)
            {
                if (_GuiInstance != null)
                {
                    if (tmpTask == WorkerTask.ProgramHexFile) _GuiInstance.SetProgStatus("Programming not successful", Color.Red, Color.Black, true);
                    _GuiInstance.ShowMessage("Operation ended with error: " + e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _GuiInstance.SetStatus("Operation ended with an error", 2000);
                    _GuiInstance.SetProgress(100);
                }
            }
            else if (e.Cancelled)
            {
                if (_GuiInstance != null)
                {
                    if (tmpTask == WorkerTask.ProgramHexFile) _GuiInstance.SetProgStatus("Programming not successful", Color.Red, Color.Black, true);
                    _GuiInstance.SetStatus("Operation cancelled", 2000);
                    _GuiInstance.SetProgress(100);
                }
            }

            else
            {
                // On normal completion the measurement and diagnostic tasks already passed their
                // results to the GUI in DoWork, so here they only update status and progress. The
                // board search, board readout and flash readouts deliver their data at this point.
                switch (tmpTask)
                {
                    case WorkerTask.FindMainboards:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Mainboard-search completed", 1000);
                            _GuiInstance.SetProgress(100);
                            _GuiInstance.OfferMainboards(FoundMainBoards);
                        }
                        break;

                    case WorkerTask.ReadMainBoardInfos:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Read Board-Infos completed", 1000);
                            _GuiInstance.SetProgress(100);
                            _GuiInstance.OfferBoardInformation((BoardInfo[])e.Result, true);
                        }
                        break;

                    case WorkerTask.ReadoutUserCodeFlash:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Readout flash completed", 1000);
                            _GuiInstance.SetProgress(100);
                            _GuiInstance.OfferReadoutFlash(_ReadoutFlash);
                        }
                        break;

                    case WorkerTask.ReadoutUserConfigSectorFlash:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Readout flash completed", 1000);
                            _GuiInstance.SetProgress(100);
                            _GuiInstance.OfferReadoutFlash(_ReadoutFlash);
                        }
                        break;

                    case WorkerTask.ReadoutBRIRARAConfigFlash:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Readout BRIRARA-Config. sector completed", 1000);
                            _GuiInstance.SetProgress(100);
                            _GuiInstance.OfferReadoutFlash(_ReadoutFlash);
                        }
                        break;

                    case WorkerTask.ReadoutBootFlash:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Readout boot-sector completed", 1000);
                            _GuiInstance.SetProgress(100);
                            _GuiInstance.OfferReadoutFlash(_ReadoutFlash);
                        }
                        break;

                    case WorkerTask.ReadSensorID:
                        // For the SP40 family and SP49, bytes 0–3 are the sensor ID and bytes 4–5
                        // the product code. For example, {0x12, 0x34, 0x56, 0x78, 0xAB, 0xCD}
                        // gives ID 12 34 56 78 and product code AB CD. The SP37 drivers give one
                        // product-code byte at index 4, which goes into PID[1] with PID[0] set to
                        // 0.
                        if (_GuiInstance != null && e.Result is byte[])
                        {
                            _GuiInstance.SetStatus("Read Chip-ID completed", 1000);
                            _GuiInstance.SetProgress(100);
                            if (_ProgMainboard is SP40SIBBoard || _ProgMainboard is SP40CMSISDAPBoard || _ProgMainboard is SP4xProgBoard)
                            {
                                byte[] ID = new byte[4];
                                for (int i = 0; i != ID.Length; i++) ID[i] = ((byte[])e.Result)[i];
                                _GuiInstance.OfferSensorID(ID);

                                byte[] PID = new byte[2];
                                for (int i = 0; i != PID.Length; i++) PID[i] = ((byte[])e.Result)[i + 4];
                                _GuiInstance.OfferProductCode(PID);
                            }
                            else if (_ProgMainboard is SP49CMSISDAPBoard)
                            {
                                byte[] ID = new byte[4];
                                for (int i = 0; i != ID.Length; i++) ID[i] = ((byte[])e.Result)[i];
                                _GuiInstance.OfferSensorID(ID);

                                byte[] PID = new byte[2];
                                for (int i = 0; i != PID.Length; i++) PID[i] = ((byte[])e.Result)[i + 4];
                                _GuiInstance.OfferProductCode(PID);
                            }
                            else if (_ProgMainboard is SP37SIBFpgaBoard || _ProgMainboard is SP37SIBBoard)
                            {
                                byte[] ID = new byte[4];
                                for (int i = 0; i != ID.Length; i++) ID[i] = ((byte[])e.Result)[i];
                                _GuiInstance.OfferSensorID(ID);

                                byte[] PID = new byte[2];
                                PID[1] = ((byte[])e.Result)[4];
                                PID[0] = 0;
                                _GuiInstance.OfferProductCode(PID);
                            }
                        }
                        break;

                    case WorkerTask.ProgramHexFile:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Flashing Hex-File completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.WriteBRIRARAConfig:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Writing BRIRARA-Config completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.ReadA:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Measuring Acceleration completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.ReadP:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Measuring Pressure completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.ReadT:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Measuring Temperature completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.ReadV:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Measuring Voltage completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.DiagRCOsc:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("DiagRCOsc-check completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.CheckExtCaps:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Check external caps completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.ReadV_TM:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Measuring Voltage (TM) completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    case WorkerTask.ReadT_TM:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.SetStatus("Measuring Temperature (TM) completed", 1000);
                            _GuiInstance.SetProgress(100);
                        }
                        break;

                    default:
                        if (_GuiInstance != null)
                        {
                            _GuiInstance.ShowMessage("Error: Worker-Thread executed unknown task. Exiting Thread. Please report this!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                }
            }
            CurrentWorkerTask = WorkerTask.None;
        }

        /// <summary>
        /// A string passed as UserState with ReportProgress replaces the status text, with duration
        /// 0. Other UserState values only move the progress bar.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (_GuiInstance != null)
            {
                _GuiInstance.SetProgress(e.ProgressPercentage);
                if (e.UserState != null)
                {
                    if (e.UserState is string)
                        _GuiInstance.SetStatus((string)e.UserState, 0);
                }
            }
        }

        #endregion

        /// <summary>
        /// Looks for processes named SibServer and UDAS. For each name it asks the user whether to
        /// end the first match, waits up to 5000 ms after Kill and warns if the process is still
        /// alive. Declining leaves it running, and the calling job continues either way. It is
        /// called from InitGUI and at the start of the search, programming and readout jobs, the
        /// latter on the worker thread.
        /// </summary>
        private void CheckDisturbingProcesses()
        {
            Process[] RunningProcesses = Process.GetProcessesByName("SibServer");
            if (RunningProcesses.Length > 0)
            {
                if (_GuiInstance.ShowMessage("SIB-Server is running. This must be closed in order to make this application run properly. Do you want to close the SIB-Server now?"
                    , "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    RunningProcesses[0].Kill();
                    RunningProcesses[0].WaitForExit(5000);
                    if (!RunningProcesses[0].HasExited) _GuiInstance.ShowMessage("Could not close SIB-Server. Please close it manually!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            RunningProcesses = Process.GetProcessesByName("UDAS");
            if (RunningProcesses.Length > 0)
            {
                if (_GuiInstance.ShowMessage("UDAS is running. This must be closed in order to make this application run properly. Do you want to close the UDAS now?"
                    , "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    RunningProcesses[0].Kill();
                    RunningProcesses[0].WaitForExit(5000);
                    if (!RunningProcesses[0].HasExited) _GuiInstance.ShowMessage("Could not close UDAS. Please close it manually!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Dispatches GUI input by InputName, and each branch also checks the runtime type of
        /// InputValue. A known name with an unexpected value type falls through to the
        /// unknown-input error.
        /// </summary>
        private void _GuiInstance_InputChanged(object sender, InputChangedEventArgs e)
        {
            if (e.InputName == "UWLinkSelection" && e.InputValue is String)
            {
                //Find SIB
                SelectedMainBoard = null;
                // Looks up the chosen serial among FoundMainBoards using each board kind's own
                // format: SerialNumberMain for UW links, 16 hex digits of the descriptor serial
                // for SP49 devices, and BoardSN for SP4x boards. The first match wins.
                bool FoundSelectedBoard = false;
                for (int i = 0; i != FoundMainBoards.Length; i++)
                {
                    if (FoundMainBoards[i] is UWLinkDevice)
                    {
                        if (((UWLinkDevice)FoundMainBoards[i]).SerialNumberMain == ((string)e.InputValue))
                        {
                            FoundSelectedBoard = true;
                            SelectedMainBoard = FoundMainBoards[i];
                            break;
                        }
                    }
                    else if (FoundMainBoards[i] is SP49BoardDevice)
                    {
                        if (((SP49BoardDevice)FoundMainBoards[i]).Descriptor.SerialNumber.ToString("X16") == ((string)e.InputValue))
                        {
                            FoundSelectedBoard = true;
                            SelectedMainBoard = FoundMainBoards[i];
                            break;
                        }
                    }
                    else if (FoundMainBoards[i] is SP4xProgBoardDevice)
                    {
                        if (((SP4xProgBoardDevice)FoundMainBoards[i]).BoardSN == ((string)e.InputValue))
                        {
                            FoundSelectedBoard = true;
                            SelectedMainBoard = FoundMainBoards[i];
                            break;
                        }
                    }
                }

                // A selection that matches nothing leaves SelectedMainBoard null, which the tab
                // handler later reports as no mainboard selected.
                if (!FoundSelectedBoard)
                {
                    _GuiInstance.ShowMessage("Invalid Mainboard selected! Please report this!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The board stays remembered even if the readout is refused here, and
                // _ProgMainboard keeps its current driver until a readout runs.
                if (Worker.IsBusy)
                {
                    _GuiInstance.ShowMessage("Can not readout Mainboard's SIB-Infos, because another task is active!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Read SIB-Infos
                CurrentWorkerTask = WorkerTask.ReadMainBoardInfos;
                Worker.RunWorkerAsync();
            }
            else if (e.InputName == "SubboardInfos" && e.InputValue is BoardInfo)
            {
                // Writing board information runs synchronously in this handler. Refresh forces the
                // status and progress to paint before the blocking write starts.
                _GuiInstance.SetStatus("Writing Subboard Eeprom...", 0);
                _GuiInstance.SetProgress(50, true);
                _GuiInstance.Refresh();

                // The subboard ID from the last readout replaces whatever ID the edited info
                // carries, and DoNotUpdate is cleared before writing.
                BoardInfo TmpInfo = (BoardInfo)e.InputValue;
                TmpInfo.ID = _BoardInfos[1].ID;
                TmpInfo.DoNotUpdate = false;

                try
                {
                    WriteBoardInfo(_BoardInfos[1].ID, TmpInfo);
                    // e.Success reports the outcome back to the GUI that raised the event. Driver
                    // exceptions are shown as a warning instead of propagating.
                    e.Success = true;
                    _GuiInstance.SetStatus("Writing Subboard Eeprom successful", 2000);
                }
                catch (Exception ex)
                {
                    _GuiInstance.ShowMessage("Could not write Subboard Infos: " + ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Success = false;
                }
            }
            else if (e.InputName == "Tab" && e.InputValue is String)
            {
                // Entering the programming page needs a recognised driver with both a silicon
                // version and a code address chosen; an address of 0xFFFF counts as not chosen.
                // Otherwise a message explains why, and the selection tab is opened again.
                if (((string)e.InputValue) == "ProgrammingPage")
                {
                    if (_ProgMainboard is SP40SIBBoard || _ProgMainboard is SP37SIBBoard || _ProgMainboard is SP37SIBFpgaBoard
                        || _ProgMainboard is SP49CMSISDAPBoard || _ProgMainboard is SP40CMSISDAPBoard || _ProgMainboard is SP4xProgBoard)
                    {
                        if (_ProgMainboard._SelectedSiliconVersion == "" || _ProgMainboard._SelectedStartadresses == 0xFFFF)
                        {
                            if (_ProgMainboard._SelectedSiliconVersion == "")
                                _GuiInstance.ShowMessage("Please select a silicon version first!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else if (_ProgMainboard._SelectedStartadresses == 0xFFFF)
                                _GuiInstance.ShowMessage("Please select a code address first!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            _GuiInstance.OpenTab("BoardSelectionMenuItem", false);
                        }
                    }
                    else
                    {
                        // For an unrecognised driver, the message distinguishes four cases in
                        // order: no selection, a board readout still running, another job running,
                        // and an unsupported subboard.
                        if (SelectedMainBoard == null)
                        {
                            _GuiInstance.ShowMessage("Please select a Mainboard first!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (Worker.IsBusy && CurrentWorkerTask == WorkerTask.ReadMainBoardInfos)
                        {
                            _GuiInstance.ShowMessage("Please wait until readout of board information is completed!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (Worker.IsBusy)
                        {
                            _GuiInstance.ShowMessage("Please wait until current action is completed!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            _GuiInstance.ShowMessage("Invalid Subboard attached!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        _GuiInstance.OpenTab("BoardSelectionMenuItem", false);
                    }
                }
                else if (((string)e.InputValue) == "AdvancedPage")
                {
                    // The advanced page opens only when the driver offers at least one advanced
                    // feature. A refusal is explained with the same four-way message as the
                    // programming page.
                    if (_ProgMainboard.SupportedAdvancedFeatures == null || _ProgMainboard.SupportedAdvancedFeatures.Count <= 0)
                    {
                        if (SelectedMainBoard == null)
                        {
                            _GuiInstance.ShowMessage("Select a Mainboard first!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (Worker.IsBusy && CurrentWorkerTask == WorkerTask.ReadMainBoardInfos)
                        {
                            _GuiInstance.ShowMessage("Please wait until readout of board information is completed!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (Worker.IsBusy)
                        {
                            _GuiInstance.ShowMessage("Please wait until current action is completed!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            _GuiInstance.ShowMessage("No advanced features available for this device.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        _GuiInstance.OpenTab("BoardSelectionMenuItem", false);
                    }
                }
            }
            else if (e.InputName == "SiliconComboBox" && e.InputValue is String)
            {
                // Each combo-box change stores the choice on the driver and regenerates the option
                // tree and its rules, so the GUI always shows the tree for the current
                // silicon-version and address pair.
                _ProgMainboard._SelectedSiliconVersion = (string)e.InputValue;
                _GuiInstance.OfferOptionsTree(_ProgMainboard.GetOptionsTree(), _ProgMainboard.GetOptionsRules());
            }
            else if (e.InputName == "CodeAdressComboBox" && e.InputValue is UInt32)
            {
                _ProgMainboard._SelectedStartadresses = (UInt32)e.InputValue;
                _GuiInstance.OfferOptionsTree(_ProgMainboard.GetOptionsTree(), _ProgMainboard.GetOptionsRules());
            }

            else
            {
                // Unknown input names, and known names carrying an unexpected value type, end
                // here.
                _GuiInstance.ShowMessage("Unknown input changed: " + e.InputName + ". Please report this!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
