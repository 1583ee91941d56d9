/*
 * Drives one two-channel USB board through the D2XX library: port A runs a JTAG programmer for the
 * FPGA and its PROM, and port B carries command frames and unsolicited event frames. A caller must
 * Open the board, which acquires both port handles and leaves status NotInitialized, and then
 * Reset it. Reset reads the board, firmware and EEPROM data, enumerates subboards, reconciles FPGA
 * and firmware versions with what the subboards require, and initializes them before status
 * becomes Ok. Commands go through Execute, which either sends frames at once with the board
 * timeout or queues them into a Transaction. Hardware events and status changes fan out to
 * connected subboards, then to local .NET handlers, then asynchronously to remote listeners keyed
 * by remoting URI. Shared state is guarded by the re-entrant lockObj, so nested locked calls from
 * the same thread don't deadlock.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IxviTec.Client;
using IxviTec.Client.Eeprom;
using IxviTec.Client.Event;
using IxviTec.Server.Communication;
using IxviTec.Server.Commands;
using IxviTec.Server.Jtag;
using IxviTec.Server.Loader;
using IxviTec.Server.Scripting;
using IxviTec.Server.Util;


namespace IxviTec.Server
{ 
/// <summary>
/// Remotable, COM-visible board object with no generated class interface, exposed as IMasterBoard.
/// InitializeLifetimeService registers the nested sponsor that keeps its remoting lease alive, and
/// Close or Dispose release the two port handles.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[Guid("0490E147-F2D2-4909-A4B8-3533D2F264D0")]
public class MasterBoard:MarshalByRefObject, IMasterBoard, IDisposable{

	/// <summary>
	/// Enumeration record for the device. It supplies the serial number used to open both ports and
	/// the description string that selects masterBoardType.
	/// </summary>
	private Ft2232Device ft2232Device;
	/// <summary>
	/// Fixed at construction. Uwlink boards take separate paths in Open, in the firmware and FPGA
	/// updates, and when reading subboard EEPROMs.
	/// </summary>
	private MasterBoardType masterBoardType;
	/// <summary>
	/// Last version info read from the board. It is set to FirmwareContent.Empty whenever a read
	/// fails after reprogramming or during Reset, so stale versions are not kept.
	/// </summary>
	private FirmwareContent firmwareContent;
	/// <summary>
	/// The board's EEPROM data. This instance is never replaced; it is only refreshed in place
	/// through UpdateFromTemplate.
	/// </summary>
	private EepromContent eepromContent;
	/// <summary>
	/// Set in Reset from GetBoardIdCommand. The board's own EEPROM info read and EEPROM writes are
	/// addressed with it.
	/// </summary>
	private string boardId;
	/// <summary>
	/// DeviceBase objects for the attached subboards, in enumeration order. BOARDn script IDs index
	/// into this order.
	/// </summary>
	private IList connectedSubboards;

	/// <summary>
	/// Change this only through Set_Status so that subboards, handlers and listeners are all
	/// notified.
	/// </summary>
	private MasterBoardStatus status;
	/// <summary>
	/// Guards the subboard list, the firmware and EEPROM content and the multi-step sequences. It
	/// is exposed as SyncRoot.
	/// </summary>
	private readonly object lockObj;
	/// <summary>
	/// Timeout in milliseconds for direct queries; -1 means infinite. It is copied into each
	/// subboard when that subboard is created.
	/// </summary>
	private int timeout;
	/// <summary>
	/// When set, Reset skips the bit 5 pulse and CheckAndUpdateBoards skips the regular FPGA and
	/// firmware update. The programming paths also send StartProgramCommand(0xE010) afterwards.
	/// </summary>
	private bool isDebugModeEnabled;
	/// <summary>
	/// True between a successful Open and Close. CheckClosedOrDisposed tests this before hardware
	/// calls.
	/// </summary>
	private bool isOpen;
	/// <summary>
	/// Set at the end of Dispose. Once it is true, the lease sponsor stops renewing.
	/// </summary>
	private bool disposed;
	/// <summary>
	/// Port A wrapper, created in Open and disposed in Close. Open and Reset also use it to drive
	/// single port bits directly.
	/// </summary>
	private FtdiJtag ftdiJtag;
	/// <summary>
	/// Performs the JTAG work over ftdiJtag: reading the scan chain, programming the FPGA and PROM,
	/// and checking the DONE pin.
	/// </summary>
	private JtagProgrammer jtagProgrammer;
	/// <summary>
	/// Port B frame channel. The internal events this class relays come from it.
	/// </summary>
	private SibUsbCommunication sibUsbCommunication;
	/// <summary>
	/// Remote listeners keyed by remoting object URI, so registering the same listener twice keeps
	/// one entry. Access is locked on its own SyncRoot, independent of lockObj.
	/// </summary>
	private IDictionary listeners;
	/// <summary>
	/// Turns script text into ScriptingCommand objects for ExecuteCommandSequence.
	/// </summary>
	private CommandParser scriptParser;
	/// <summary>
	/// Runs the script commands that resolve to this board rather than to a subboard.
	/// </summary>
	private CommandEngine scriptEngine;

	//************************ EVENT DELEGATES ************************//

	 public event ErrorFrameReceivedDelegate ErrorFrameReceived;
	 /// <summary>
	 /// Raised after every subboard except the new one has been notified. Remote listeners receive
	 /// the same call later on the thread pool.
	 /// </summary>
	 public event SubboardChangedDelegate SubboardConnected;
	 public event SubboardChangedDelegate SubboardDisconnected;
	 public event PushButtonChangedDelegate PushButtonUp;
	 public event PushButtonChangedDelegate PushButtonDown;
	 public event GpioPinChangedDelegate GpioPinValueChanged;
	 public event VadjErrorFlagChangedDelegate VadjErrorFlagUp;
	 public event VadjErrorFlagChangedDelegate VadjErrorFlagDown;
	 public event UnknownEventReceivedDelegate UnknownEventOccurred;
	 /// <summary>
	 /// Raised on every Set_Status call, even when the value has not changed.
	 /// </summary>
	 public event EventHandler MasterBoardStatusChanged;
	 public event VoltageChangedDelegate VoltageChanged;



	//************************ PRIVATE CLASSES ************************//

	class MasterBoardSponsor:ISponsor{
		/// <summary>
		/// The creation time is the reference point for Renewal's 30-minute window.
		/// </summary>
		public MasterBoardSponsor(MasterBoard masterBoard){
			this.masterBoard = masterBoard;
			lastCallTime = DateTime.Now;
		}

		/// <summary>
		/// Called by the remoting lease manager when the lease runs out. It renews for the lease's
		/// initial time while fewer than 30 minutes have passed since lastCallTime and the board
		/// isn't disposed; returning TimeSpan.Zero lets the lease end. Example: after 10 minutes
		/// the lease is renewed; after 31 minutes it expires.
		/// </summary>
		public TimeSpan Renewal(ILease lease){ 
			TimeSpan difference = DateTime.Now - lastCallTime;
			if(difference.TotalMinutes < 30 && !masterBoard.disposed){
				return lease.InitialLeaseTime;
			}
			return TimeSpan.Zero;
		}

		private MasterBoard masterBoard;
		private DateTime lastCallTime;
	}



	//************************ CONSTRUCTORS ****************************//

	internal MasterBoard(Ft2232Device ft2232Device){
		this.ft2232Device = ft2232Device;

		// Maps the device description to a board type. Any unlisted description yields Unknown,
		// which behaves like a non-Uwlink board wherever the code tests only for Uwlink.
		switch (ft2232Device.Description)
		{
			case "TDK5150 Interface Board V1.0":
				masterBoardType = MasterBoardType.Tdk;
				break;
			case "SIB V2.0":
				masterBoardType = MasterBoardType.Sib;
				break;
			case "DAS JTAG over USB Uwlink":
				masterBoardType = MasterBoardType.Uwlink;
				break; 
			default:
				masterBoardType = MasterBoardType.Unknown;
				break;
		}
		
		// The object starts closed, with empty firmware info and no subboards. Open and then Reset
		// must follow before the board is usable.
		firmwareContent           = FirmwareContent.Empty;
		eepromContent             = new EepromContent();
		boardId                   = "";
		connectedSubboards        = new ArrayList();
		timeout                   = SibConfiguration.MasterBoardTimeout;
		isDebugModeEnabled        = false;
		status                    = MasterBoardStatus.NotInitialized;
		lockObj                   = new object();
		listeners                 = new Hashtable();
		scriptParser              = new CommandParser();
		scriptEngine              = new CommandEngine(this);
	}





	//******************* PUBLIC GENERAL FUNCTIONS *********************//

	//<command name="Close" summary="Closes the MasterBoard.">
	//<parameter name="Syntax" value="Close" />
	//</command>
	[CommandScripting("Close")]
	public void Close() {
		// A second Close returns at once. Otherwise it disposes port A, removes every handler Open
		// attached (each -= must match a += in Open), disposes port B, detaches the plugin events,
		// disposes the subboards and reports Closed.
		if (isOpen) {
			ftdiJtag.Dispose();
			sibUsbCommunication.SubboardConnected    -= new SibUsbCommunication.InternalSubboardChangedDelegate(SibUsbCommunication_SubboardConnected);
			sibUsbCommunication.SubboardDisconnected -= new SibUsbCommunication.InternalSubboardChangedDelegate(SibUsbCommunication_SubboardDisconnected);
			sibUsbCommunication.PushButtonUp         -= new SibUsbCommunication.InternalPushButtonStatusChangedDelegate(SibUsbCommunication_PushButtonUp);
			sibUsbCommunication.PushButtonDown       -= new SibUsbCommunication.InternalPushButtonStatusChangedDelegate(SibUsbCommunication_PushButtonDown);
			sibUsbCommunication.VadjErrorFlagUp      -= new SibUsbCommunication.InternalVadjStatusChangedDelegate(SibUsbCommunication_VadjErrorFlagUp);
			sibUsbCommunication.VadjErrorFlagDown    -= new SibUsbCommunication.InternalVadjStatusChangedDelegate(SibUsbCommunication_VadjErrorFlagDown);
			sibUsbCommunication.GpioPinValueChanged  -= new SibUsbCommunication.InternalGpioPinValueChangedDelegate(SibUsbCommunication_GpioPinValueChanged);
			sibUsbCommunication.UnknownMasterBoardEventOccurred -= new SibUsbCommunication.InternalUnknownMasterBoardEventDelegate(SibUsbCommunication_UnknownMasterBoardEventOccurred);
			sibUsbCommunication.ErrorFrameReceived   -= new SibUsbCommunication.InternalErrorFrameReceivedDelegate(SibUsbCommunication_ErrorFrameReceived);
			sibUsbCommunication.Dispose();
			DeviceLoader.Instance.PluginsLoaded      -= new EventHandler(OnDeviceLoader_PluginsLoaded);
			DeviceLoader.Instance.PluginsUnloading   -= new EventHandler(OnDeviceLoader_PluginsUnloading);
			// Disposes all subboards, firing SubboardDisconnected for each, before the status goes
			// to Closed.
			CloseSubboards();
			Set_Status(MasterBoardStatus.Closed);
			isOpen = false;
		}
	}

	//<command name="Open" summary="Open the MasterBoard.">
	//<parameter name="Syntax" value="Open" />
	//</command>
	[CommandScripting("Open")]
	public void Open() {
		// Opens channels A and B by the serial number plus a suffix; serial "ABC" opens "ABCA" and
		// "ABCB". If B fails, A is closed before the exception is thrown, so no raw handle stays
		// open.
		if (!isOpen) {
			FTD2XXNative.FT_STATUS stat;
			IntPtr handleA;
			stat = FTD2XXNative.FT_OpenEx(SerialNumber+"A", FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_SERIAL_NUMBER, out handleA);
			if (stat != FTD2XXNative.FT_STATUS.FT_OK)  {               
				throw new IxviTecException(string.Format("Unable to open port A; return code: {0}.", stat));
			}
			IntPtr handleB;
			stat = FTD2XXNative.FT_OpenEx(SerialNumber+"B", FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_SERIAL_NUMBER, out handleB);
			if (stat != FTD2XXNative.FT_STATUS.FT_OK) {
				FTD2XXNative.FT_Close(handleA);
				throw new IxviTecException(string.Format("Unable to open port B; return code: {0}.", stat));
			}
			// Any failure while wrapping the handles closes both raw handles and rethrows. The
			// plugin events and isOpen are set only after this block succeeds.
			try {
				ftdiJtag = new FtdiJtag(handleA);
				jtagProgrammer = new JtagProgrammer(ftdiJtag);

				// Uwlink boards run port B as a serial link at 19200 baud with RTS/CTS flow
				// control. Bit 9 of port A (0x0200) is made an output and driven high before the
				// frame channel is created.
				if(masterBoardType == MasterBoardType.Uwlink){
					FTD2XXNative.FT_SetBaudRate(handleB, 19200);
					FTD2XXNative.FT_SetDataCharacteristics(handleB, 8, 1, 0);
					FTD2XXNative.FT_SetFlowControl(handleB, FTD2XXNative.FT_FlowControl.FT_FLOW_RTS_CTS, 0, 0);
					//set bit 9 as output and drive it high
					jtagProgrammer.FtdiJtag.PortDirection |= 0x0200; 
					jtagProgrammer.FtdiJtag.PortValue |= 0x0200;

				}
				// The second argument is true for every board type except Uwlink. These
				// subscriptions must stay in step with the removals in Close.
				sibUsbCommunication = new SibUsbCommunication(handleB, (masterBoardType!=MasterBoardType.Uwlink));
				sibUsbCommunication.SubboardConnected    += new SibUsbCommunication.InternalSubboardChangedDelegate(SibUsbCommunication_SubboardConnected);
				sibUsbCommunication.SubboardDisconnected += new SibUsbCommunication.InternalSubboardChangedDelegate(SibUsbCommunication_SubboardDisconnected);
				sibUsbCommunication.PushButtonUp         += new SibUsbCommunication.InternalPushButtonStatusChangedDelegate(SibUsbCommunication_PushButtonUp);
				sibUsbCommunication.PushButtonDown       += new SibUsbCommunication.InternalPushButtonStatusChangedDelegate(SibUsbCommunication_PushButtonDown);
				sibUsbCommunication.VadjErrorFlagUp      += new SibUsbCommunication.InternalVadjStatusChangedDelegate(SibUsbCommunication_VadjErrorFlagUp);
				sibUsbCommunication.VadjErrorFlagDown    += new SibUsbCommunication.InternalVadjStatusChangedDelegate(SibUsbCommunication_VadjErrorFlagDown);
				sibUsbCommunication.GpioPinValueChanged  += new SibUsbCommunication.InternalGpioPinValueChangedDelegate(SibUsbCommunication_GpioPinValueChanged);
				sibUsbCommunication.UnknownMasterBoardEventOccurred += new SibUsbCommunication.InternalUnknownMasterBoardEventDelegate(SibUsbCommunication_UnknownMasterBoardEventOccurred);
				sibUsbCommunication.ErrorFrameReceived   += new SibUsbCommunication.InternalErrorFrameReceivedDelegate(SibUsbCommunication_ErrorFrameReceived);
			} 
			catch(Exception e) {
				FTD2XXNative.FT_Close(handleA);
				FTD2XXNative.FT_Close(handleB);
				throw e;
			}
			// A plugin load triggers an asynchronous Reset. Plugin unloading closes and drops all
			// subboard instances.
			DeviceLoader.Instance.PluginsLoaded    += new EventHandler(OnDeviceLoader_PluginsLoaded);
			DeviceLoader.Instance.PluginsUnloading += new EventHandler(OnDeviceLoader_PluginsUnloading);
			isOpen = true;
			// Open stops at NotInitialized. Reset is the step that reads the board data and brings
			// the status to Ok.
			Set_Status(MasterBoardStatus.NotInitialized);
		}
	}




	//********************* PUBLIC PROPERTIES ************************//

	public bool IsOpen {
		get { return isOpen; }
	}

	/// <summary>
	/// The same object as the internal lock, so callers can group several calls under the lock the
	/// board itself uses.
	/// </summary>
	public object SyncRoot {
		get { return lockObj; }
	}

	public int Timeout {
		get {return timeout;}
		set {
			// Requires an open board. Accepts 0 or more, or -1 for infinite; for example, -5
			// throws. This setter doesn't update existing subboards, which got their value in
			// CreateSubboard.
			CheckClosedOrDisposed();
			if ( value < 0 && value != -1 ) {
				throw new ArgumentOutOfRangeException("value", value, "The value is negative, and is not equal to Infinite.");
			}
			timeout = value;
		}
	}

	/// <summary>
	/// Read by each Reset, update check and programming call, so a change applies from the next
	/// such call.
	/// </summary>
	public bool IsDebugModeEnabled {
		get {return isDebugModeEnabled;}
		set {isDebugModeEnabled = value;}
	}

	public MasterBoardType MasterBoardType {
		get {return masterBoardType;}
	}

	public MasterBoardStatus Status {
		get {return status;}
	}
 
	internal void Set_Status(MasterBoardStatus value) {
		status = value;
		FireMasterBoardStatusChanged(this, EventArgs.Empty);
	}




	//********************* PUBLIC BUNCH OF INFORMATION ************************//


	IDevice[] IMasterBoard.GetConnectedSubboards() {
		// Copies under the lock, so callers get a snapshot array that later connects and
		// disconnects don't change.
		IDevice[] devices;
		lock(lockObj){
			devices = new IDevice[connectedSubboards.Count];
			connectedSubboards.CopyTo(devices,0);
		}
		return devices;
	}

	/// <summary>
	/// Typed variant of the same locked snapshot copy.
	/// </summary>
	public DeviceBase[] GetConnectedSubboards() {
		DeviceBase[] devices;
		lock(lockObj){
			devices = new DeviceBase[connectedSubboards.Count];
			connectedSubboards.CopyTo(devices,0);
		}
		return devices;
	}

	/// <summary>
	/// Commands given this transaction are queued by Execute instead of sent; the transaction sends
	/// them later.
	/// </summary>
	public ITransaction CreateTransaction() {
		return new Transaction(this);
	}













	//*********************** PUBLIC DLL INFORMATION ************************//

	public long Flags {
		// Pass-through values from the enumeration record; they work even while the board is
		// closed.
		get { return ft2232Device.Flags; }
	}

	public D2xxType Type {
		get {return ft2232Device.Type;}
	}

	public int VendorId {
		get {return ft2232Device.VendorId;}
	}

	public int ProductId {
		get {return ft2232Device.ProductId;}
	}

	public string SerialNumber {
		get {return ft2232Device.SerialNumber;}
	}

	public string Description {
		get {return ft2232Device.Description;}
	}

	public long LocationIdPortA {
		get {return ft2232Device.LocationIdPortA;}
	}

	public long LocationIdPortB {
		get {return ft2232Device.LocationIdPortB;}
	}




	//*********************** PUBLIC WINDOWS HANDLE ************************//

	public IntPtr HandlePortA {
		// Valid only after Open has created the port objects.
		get {
			return ftdiJtag.Handle;
		}
	}

	public IntPtr HandlePortB {
		get {
			return sibUsbCommunication.Handle;
		}
	}





	//***************** PUBLIC FIRMWARE/FPGA FUNCTIONS **********************//

	public int FirmwareVersion {
		get {
			// Read under the lock because Reset, FPGA programming and firmware starts replace
			// firmwareContent while holding it.
			lock (lockObj) {
				return firmwareContent.FirmwareVersion;
			}
		}
	}

	public int FpgaVersion {
		get {
			lock (lockObj) {
				return firmwareContent.FpgaVersion;
			}
		}
	}

	public string[] SupportedProducts {
		get {
			lock (lockObj) {
				// Returns a copy, so callers can't change the stored list.
				string[] retArray = new string[firmwareContent.SupportedProducts.Count];
				firmwareContent.SupportedProducts.CopyTo(retArray, 0);
				return retArray;
			}
		}
	}

	public int BootloaderVersion {
		get {
			lock (lockObj) {
				return firmwareContent.BootLoaderVersion;
			}
		}
	}

	public int BaseFirmwareVersion {
		get {
			lock (lockObj) {
				return firmwareContent.BaseFirmwareVersion;
			}
		}
	}





	//************************** LISTENER *****************************//

	void IMasterBoard.AddListener( MasterBoardListener listener ) {
		lock (listeners.SyncRoot) {
			// Keyed by remoting URI, so adding the same remote object again overwrites its entry
			// instead of duplicating it.
			listeners[RemotingServices.GetObjectUri((MarshalByRefObject)listener)] = listener;
		}
	}

	void IMasterBoard.RemoveListener( MasterBoardListener listener ) {
		lock (listeners.SyncRoot) {
			// Removes by the same URI key. Hashtable.Remove ignores a key that isn't present.
			listeners.Remove(RemotingServices.GetObjectUri((MarshalByRefObject)listener));
		}
	}






	//*************************** PUBLIC RESET FUNCTION ************************//

	public void ResetAsync(){
		// Runs Reset on a thread-pool thread and returns at once. Progress is reported through
		// status events.
		ThreadPool.QueueUserWorkItem(new WaitCallback(ResetMasterBoardDelegate));
	}

	private void ResetMasterBoardDelegate(object state){
		Reset();
	}

	//<command name="Reset" summary="Reset the board">
	//<parameter name="Syntax" value="Reset" />
	//</command>
	[CommandScripting("Reset")]
	public void Reset() {
		// Requires an open board. The whole sequence holds lockObj, so events and other locked
		// calls wait until reinitialization ends; Ok is set only after the lock is released.
		CheckClosedOrDisposed();
		lock (lockObj) {
			Set_Status(MasterBoardStatus.Initializing);
			// Existing subboards are disposed, each raising SubboardDisconnected, and the list is
			// emptied before re-enumeration.
			CloseSubboards();
			

			//initialize master board and subboards
			try {
				// If the FPGA DONE pin is low, the built-in default bitstream is loaded first. The
				// subboard list is empty at this point, so the InitializeSubboards call inside
				// ProgramFpga has nothing to do.
				if (jtagProgrammer.IsDonePinSet() == false)
				{
					ProgramFpga(IxviTecResources.DefaultFpgaConfig, false);
				}

				// Outside debug mode, bit 5 of port A is made an output, driven low and then
				// switched back to an input, which leaves the line undriven.
				if (isDebugModeEnabled == false) {
					// drive bit 5 low, then release it
					ftdiJtag.PortDirection |= 0x0020;
					ftdiJtag.PortValue &= ~0x0020;
					ftdiJtag.PortDirection &= ~0x0020;
				}
				// The board ID is read first because the EEPROM info read below is addressed with
				// it. The EEPROM template is then merged into the existing eepromContent object.
				boardId          =  (string)Execute(new GetBoardIdCommand());
				firmwareContent  = (FirmwareContent)Execute(new GetFirmwareInfoCommand());
				eepromContent.UpdateFromTemplate( (EepromContent)Execute(new GetSubboardInfoCommand(boardId)) );

				//VADJ1
				if (eepromContent.VoltageSources.FindById(1) == null) {
					// Fallback definitions for the two adjustable voltage sources when the EEPROM
					// lacks them. The 1200 and 3600 arguments match the millivolt range SetVoltage
					// accepts.
					VoltageSourceEntry voltageSourceEntry = new VoltageSourceEntry(1, "VADJ1", 90, 1, 1200, 3600, 9);
					eepromContent.VoltageSources.Add(voltageSourceEntry);
				}

				//VADJ2
				if (eepromContent.VoltageSources.FindById(2) == null) {
					VoltageSourceEntry voltageSourceEntry = new VoltageSourceEntry(2, "VADJ2", 88, 1, 1200, 3600, 9);
					eepromContent.VoltageSources.Add(voltageSourceEntry);
				}

				//DIP Switch 0
				if (eepromContent.PushButtons.FindById(0) == null) {
					// Fallback entries for button IDs 0 to 5 (two DIP switches and four push
					// buttons), so the button event handlers can resolve these IDs.
					PushButtonEntry entry = new PushButtonEntry(0, "DIP Switch 0", ActiveLevel.High);
					eepromContent.PushButtons.Add(entry);
				}

				//DIP Switch 1
				if (eepromContent.PushButtons.FindById(1) == null) {
					PushButtonEntry entry = new PushButtonEntry(1, "DIP Switch 1", ActiveLevel.High);
					eepromContent.PushButtons.Add(entry);
				}

				//Push Button 0
				if (eepromContent.PushButtons.FindById(2) == null) {
					PushButtonEntry entry = new PushButtonEntry(2, "Push Button 0", ActiveLevel.High);
					eepromContent.PushButtons.Add(entry);
				}

				//Push Button 1
				if (eepromContent.PushButtons.FindById(3) == null) {
					PushButtonEntry entry = new PushButtonEntry(3, "Push Button 1", ActiveLevel.High);
					eepromContent.PushButtons.Add(entry);
				}

				//Push Button 2
				if (eepromContent.PushButtons.FindById(4) == null) {
					PushButtonEntry entry = new PushButtonEntry(4, "Push Button 2", ActiveLevel.High);
					eepromContent.PushButtons.Add(entry);
				}

				//Push Button 3
				if (eepromContent.PushButtons.FindById(5) == null) {
					PushButtonEntry entry = new PushButtonEntry(5, "Push Button 3", ActiveLevel.High);
					eepromContent.PushButtons.Add(entry);
				}

				// Each ID the board reports becomes a DeviceBase through CreateSubboard. Any
				// failure in this block leads to the NotResponding branch.
				foreach (string subboardId in (string[])Execute(new GetSubboardIdsCommand())) {
					DeviceBase subboard = CreateSubboard(subboardId);
					connectedSubboards.Add(subboard);
				}
			} catch{
				// A read or enumeration failure empties the firmware info and EEPROM content,
				// drops any subboards created so far and leaves the status NotResponding. Ok is
				// not reached on this path.
				firmwareContent = FirmwareContent.Empty;
				eepromContent.UpdateFromTemplate(new EepromContent());
				connectedSubboards.Clear();
				Set_Status(MasterBoardStatus.NotResponding);
				return;
			}
			try {
				// Version reconciliation and subboard initialization form a separate stage. A
				// failure here keeps the enumerated subboards but ends in
				// DeviceInitializationFailed, and no SubboardConnected events are fired.
				CheckAndUpdateBoards();
				InitializeSubboards();
				if (isDebugModeEnabled) {
					Execute(new StartProgramCommand(0xE010));
				}
			} catch {
				Set_Status(MasterBoardStatus.DeviceInitializationFailed);
				return;
			}
			// Connected events are raised only after every subboard has initialized, one per
			// subboard, and each fan-out skips the subboard it announces.
			foreach (DeviceBase subboard in connectedSubboards) {
				FireSubboardConnected(this, new SubboardChangedEventArgs(subboard));
			}
		}
		Set_Status(MasterBoardStatus.Ok);
	}









	//************************ PRIVATE UPDATE FUNCTIONS **********************//

	private bool CheckAndUpdateBoards() {
		// Returns true when an FPGA or firmware load was performed, which tells callers to
		// reinitialize all subboards. With no subboards connected, nothing is checked.
		lock (lockObj) {
			int requiredFpgaVersion;
			int requiredFirmwareVersion;
			bool boardUpdated = false;

			if( connectedSubboards.Count > 0 ) {
				// Throws if the subboards disagree on the upper byte of the FPGA or firmware
				// version. The exception reaches Reset or the connect handler, which then report
				// DeviceInitializationFailed.
				CheckSubboardCompatibility(out requiredFpgaVersion, out requiredFirmwareVersion);
				// The EEPROM DoNotUpdate flag blocks all updates, with one exception: Uwlink
				// boards may still change firmware after the user confirms in a message box. The
				// FPGA is not touched on this branch.
				if( eepromContent.DoNotUpdate ){
					if( MasterBoardType == MasterBoardType.Uwlink ){ //if do not update and Uwlink -> update downgrade of firmware allowed!
						if (UpdateFirmwareConfiguration(requiredFpgaVersion, requiredFirmwareVersion, true))
							boardUpdated = true;
					}
				}else if( isDebugModeEnabled == false ) {
					// Regular path, skipped in debug mode. The FPGA step runs first; because
					// ProgramFpga re-reads firmwareContent, the firmware step then compares
					// against the freshly loaded FPGA version.
					if (UpdateFpgaConfiguration(requiredFpgaVersion))
						boardUpdated = true;
					if (UpdateFirmwareConfiguration(requiredFpgaVersion, requiredFirmwareVersion))
						boardUpdated = true;
				}
			}
			return boardUpdated;
		}
	}

	/// <summary>
	/// Non-interactive overload used on the regular update path.
	/// </summary>
	private bool UpdateFirmwareConfiguration(int neededFpgaVersion, int neededFirmwareVersion) {
		return UpdateFirmwareConfiguration( neededFpgaVersion, neededFirmwareVersion, false );
	}

	/// <summary>
	/// Chooses between the best plugin firmware and the best firmware stored in the EEPROM. With
	/// ask set, a message box asks before plugin firmware is loaded in the no-EEPROM-entry case,
	/// and a No answer returns false.
	/// </summary>
	private bool UpdateFirmwareConfiguration(int neededFpgaVersion, int neededFirmwareVersion, bool ask) {
		lock (lockObj) {
			DeviceBase subboard;
			EepromFirmwareEntry entry;
			bool boardUpdated = false;

			subboard = FindSubboardWithBestFirmwareVersion(neededFpgaVersion, neededFirmwareVersion);
			entry = FindEepromFirmwareEntry(neededFpgaVersion, neededFirmwareVersion);

			// Cases: with no EEPROM entry, plugin firmware is loaded if a subboard offers one.
			// With only an EEPROM entry, that entry is started unless the running firmware is
			// newer. With both, the newer one is used, and a tie goes to the EEPROM copy. Example:
			// running 0x0203, entry 0x0205, subboard 0x0207 loads the plugin firmware.
			if( entry == null ) {
				if( subboard != null ) {
					if(ask && MessageBox.Show("A flag in the EEPROM doesn't allow an update.\nDo you want to update anyway?", "Firmware update problem", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No){
						return boardUpdated;
					}
					LoadFirmwareFromDevicePlugin(subboard);
					boardUpdated = true;
				}
			} else {
				if( subboard == null ) {
					// Example: running 0x0206 with entry 0x0205 starts nothing and returns false,
					// while running 0x0205 restarts the EEPROM copy.
					if( firmwareContent.FirmwareVersion <= entry.FirmwareVersion ) {
						StartFirmwareFromEeprom(entry);
						boardUpdated = true;
					}
				} else {
					if( subboard.FirmwareVersion > entry.FirmwareVersion ) {
						LoadFirmwareFromDevicePlugin(subboard);
					} else {
						StartFirmwareFromEeprom(entry);
					}
					boardUpdated = true;
				}
			}
			return boardUpdated;
		}
	}

	/// <summary>
	/// Thin wrapper. StartFirmwareProgram checks that the entry is in the stored list and throws
	/// otherwise.
	/// </summary>
	private void StartFirmwareFromEeprom(EepromFirmwareEntry entry) {
		StartFirmwareProgram(entry);
	}

	/// <summary>
	/// Asks the subboard's plugin for a firmware image for this board type, and treats a null image
	/// as an error. Uwlink boards are flashed through the external loader; other boards through
	/// StartProgramCommand.
	/// </summary>
	private void LoadFirmwareFromDevicePlugin(DeviceBase subboard) {
		byte[] firmwareProgram;
		try {
			firmwareProgram = subboard.GetFirmwareProgram(masterBoardType);
		} 
		catch{
			throw;
		}
		if( firmwareProgram == null ) {
			throw new IxviTecException("Device plugin returned null as firmware program.");
		}
		if( masterBoardType == MasterBoardType.Uwlink ){
			ProgramAndStartFirmwareUwlink(firmwareProgram);
		}else{
			ProgramAndStartFirmware(firmwareProgram);
		}
	}

	/// <summary>
	/// Uwlink boards are never programmed here and always get false. Otherwise the plugin bitstream
	/// is loaded when FindSubboardWithBestFpgaVersion picks a subboard; ProgramFpga then re-reads
	/// the firmware info and reinitializes the subboards.
	/// </summary>
	private bool UpdateFpgaConfiguration(int neededFpgaVersion) {
		lock (lockObj) {
			DeviceBase subboard;
			byte[] fpgaConfig;
			bool boardUpdated = false;

			if( masterBoardType != MasterBoardType.Uwlink ){
				subboard = FindSubboardWithBestFpgaVersion(neededFpgaVersion);

				if( subboard == null ) {
					boardUpdated = false;
				} else {
					try {
						fpgaConfig = subboard.GetFpgaProgram(masterBoardType);
					} catch{
						throw;
					}
					if( fpgaConfig == null ) {
						throw new IxviTecException("Device plugin returned null as FPGA program.");
					}
					ProgramFpga(fpgaConfig, false);
					boardUpdated = true;
				}
			} 
			return boardUpdated;
		}
	}

	/// <summary>
	/// Picks the stored EEPROM firmware with the highest version whose upper byte equals the needed
	/// one. Example: stored 0x0102, 0x0105 and 0x0201 with needed 0x0103 gives 0x0105. Returns null
	/// when nothing matches.
	/// </summary>
	private EepromFirmwareEntry FindEepromFirmwareEntry(int neededFpgaVersion, int neededFirmwareVersion) {
		lock (lockObj) {
			EepromFirmwareEntry bestEntry = null;
			int highestFirmwareVersion = -1;

			foreach (EepromFirmwareEntry entry in eepromContent.StoredFirmwareVersions) {
				if( (entry.FirmwareVersion & 0xFF00) == (neededFirmwareVersion & 0xFF00) ) {
					if( entry.FirmwareVersion > highestFirmwareVersion ) {
						bestEntry = entry;
						highestFirmwareVersion = entry.FirmwareVersion;
					}
				}
			}

			return bestEntry;
		}
	}

	/// <summary>
	/// Returns the subboard offering the highest FPGA version with the needed upper byte, skipping
	/// subboards that report -1. Returns null when the running FPGA has the same upper byte and is
	/// at least as new. Example: needed 0x0300, candidates 0x0302 and 0x0305, running 0x0304 gives
	/// the 0x0305 subboard; running 0x0306 gives null.
	/// </summary>
	private DeviceBase FindSubboardWithBestFpgaVersion(int neededFpgaVersion) {
		lock (lockObj) {
			DeviceBase bestSubboard = null;

			foreach (DeviceBase subboard in connectedSubboards) {
				if (subboard.FpgaVersion != -1 && (subboard.FpgaVersion & 0xFF00) == (neededFpgaVersion & 0xFF00)) {
					if (bestSubboard == null || subboard.FpgaVersion > bestSubboard.FpgaVersion) {
						bestSubboard = subboard;
					}
				}
			}

			if ((firmwareContent.FpgaVersion & 0xFF00) == (neededFpgaVersion & 0xFF00) && bestSubboard != null && firmwareContent.FpgaVersion >= bestSubboard.FpgaVersion) {
				bestSubboard = null;
			}

			return bestSubboard;
		}
	}

	/// <summary>
	/// Works like the FPGA search, but a subboard must match both the needed FPGA and the needed
	/// firmware upper bytes. If the running versions also match, the update is cancelled when the
	/// running firmware is at least as new; on Uwlink only an exact version match cancels it.
	/// </summary>
	private DeviceBase FindSubboardWithBestFirmwareVersion(int neededFpgaVersion, int neededFirmwareVersion) {
		lock (lockObj) {
			DeviceBase bestSubboard = null;

			foreach (DeviceBase subboard in connectedSubboards) {
				if( subboard.FirmwareVersion != -1 && (subboard.FpgaVersion & 0xFF00) == (neededFpgaVersion & 0xFF00) && (subboard.FirmwareVersion & 0xFF00) == (neededFirmwareVersion & 0xFF00) ) {
					if( bestSubboard == null || subboard.FirmwareVersion > bestSubboard.FirmwareVersion ) {
						bestSubboard = subboard;
					}
				}
			}

			if((firmwareContent.FpgaVersion & 0xFF00) == (neededFpgaVersion & 0xFF00) && (firmwareContent.FirmwareVersion & 0xFF00) == (neededFirmwareVersion & 0xFF00))
			{
				if( masterBoardType == MasterBoardType.Uwlink ){
					if( bestSubboard != null && firmwareContent.FirmwareVersion == bestSubboard.FirmwareVersion ){ //updates also if master firmware has a lower firmware version than the sib so we can upgrade and downgrade
						bestSubboard = null;
					}
				}else if( bestSubboard != null && firmwareContent.FirmwareVersion >= bestSubboard.FirmwareVersion ) {
						bestSubboard = null;
				}
			}

			return bestSubboard;
		}
	}

	/// <summary>
	/// The required versions come from the first subboard reporting something other than -1, and
	/// any later value with a different upper byte throws. Example: FPGA versions 0x0102, -1 and
	/// 0x0108 give 0x0102, and adding 0x0201 would throw. Both results stay -1 when no subboard
	/// reports a value.
	/// </summary>
	private void CheckSubboardCompatibility(out int neededFpgaVersion, out int neededFirmwareVersion) {
		lock (lockObj) {
			neededFpgaVersion = -1;
			neededFirmwareVersion = -1;

			foreach (DeviceBase subboard in connectedSubboards) {
				string id = subboard.BoardId;
				int firmwareVersion = subboard.FirmwareVersion;
				int fpgaVersion = subboard.FpgaVersion;

				if (neededFpgaVersion == -1) {
					neededFpgaVersion = fpgaVersion;
				} else if (fpgaVersion != -1 && (neededFpgaVersion & 0xFF00) != (fpgaVersion & 0xFF00)) {
					throw new IxviTecException("Required Subboard FPGA versions are not compatible.");
				}

				if (neededFirmwareVersion == -1) {
					neededFirmwareVersion = firmwareVersion;
				} else if (firmwareVersion != -1 && (neededFirmwareVersion & 0xFF00) != (firmwareVersion & 0xFF00)) {
					throw new IxviTecException("Required Subboard firmware versions are not compatible.");
				}
			}
		}
	}



	//************************ PRIVATE SUBBOARD FUNCTIONS **********************//

	private EepromContent getSubboardEepromContent(string subboardId){
		// Reads a subboard EEPROM with the standard command. If that read fails, non-Uwlink boards
		// get null, while Uwlink boards retry with the I²C/SPI command and let that command's
		// exception propagate.
		EepromContent eepromContent;
		try{
			eepromContent = (EepromContent)Execute(new GetSubboardInfoCommand(subboardId));
		}catch{
			eepromContent = null;
			if( masterBoardType == MasterBoardType.Uwlink ){ //Uwlink supports I²C and SPI
				 eepromContent = (EepromContent)Execute(new GetSubboardInfoI2CorSPICommand(subboardId));
			}else{
				return eepromContent;
			}			
		}
		// A Uwlink read that succeeded but left BoardTypeMajor empty is retried with the I²C/SPI
		// command. If the retry throws, the first result is kept.
		if(	masterBoardType == MasterBoardType.Uwlink && eepromContent.BoardTypeMajor.Length == 0 ){ //try again to read the SPI eeprom with I²C
			try{
				eepromContent = (EepromContent)Execute(new GetSubboardInfoI2CorSPICommand(subboardId));
			}catch{
				return eepromContent;
			}			
		}
		return eepromContent;
	}

	/// <summary>
	/// Builds a subboard in this order: EEPROM data, then its port (a failure there propagates),
	/// then a plugin instance chosen by BoardTypeMajor. DefaultDevice is used when no plugin
	/// instance is returned.
	/// </summary>
	private DeviceBase CreateSubboard(string subboardId) {
		EepromContent eepromContent = getSubboardEepromContent(subboardId);
		MasterBoardPort masterBoardPort;
		try{
			masterBoardPort = (MasterBoardPort)Execute(new GetSubboardPortCommand(subboardId));
		}catch{
			throw;
		}
		DeviceBase subboard = DeviceLoader.Instance.CreateInstance(eepromContent.BoardTypeMajor);
		if( subboard == null ) {
			subboard = new DefaultDevice();
		}
		// Initialize is not called here. The caller adds the object to connectedSubboards and
		// initializes it later.
		subboard.Set_ConnectedTo(this);
		subboard.Set_MasterBoardPort(masterBoardPort);
		subboard.Set_EepromContent(eepromContent);
		subboard.BoardId = subboardId;
		// Copies the board's current timeout. Later changes to Timeout don't reach this subboard.
		subboard.Timeout = timeout;
		return subboard;
	}

	/// <summary>
	/// Initializes the subboards in list order under the lock. The first exception stops the loop
	/// and propagates, leaving the later subboards uninitialized.
	/// </summary>
	private void InitializeSubboards() {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				InitializeSubboard(subboard);
			}
		}
	}

	private void InitializeSubboard(DeviceBase subboard) {
		try {
			subboard.Initialize();
		} catch {
			throw;
		}
	}

	/// <summary>
	/// Each subboard is closed with removeFromList false and the list is cleared once afterwards,
	/// because removing items from the ArrayList during foreach would invalidate the enumerator.
	/// </summary>
	private void CloseSubboards() {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				CloseSubboard(subboard, false);
			}
			connectedSubboards.Clear();
		}
	}

	private void CloseSubboard(DeviceBase subboard, bool removeFromList) {
		lock (lockObj) {
			// Exceptions from Dispose are swallowed, so one throwing subboard doesn't stop the
			// remaining close steps.
			try{
				((IDisposable)subboard).Dispose();
			}catch{
			}
			if(removeFromList)
				connectedSubboards.Remove(subboard);
		}
		// The event is raised after this method's lock is released. Subboards still in the list
		// are told about the disconnect.
		FireSubboardDisconnected(this, new SubboardChangedEventArgs(subboard));
	}



	//********************* EVENT HANDLER ************************//

	private void OnDeviceLoader_PluginsLoaded(object sender, EventArgs args) {
		// Reinitializes the board with the newly loaded plugins on a thread-pool thread.
		ResetAsync();
	}

	private void OnDeviceLoader_PluginsUnloading(object sender, EventArgs args) {
		CloseSubboards();
	}

	/// <summary>
	/// Handles a subboard announced on port B, ignoring an already known ID. Otherwise the status
	/// goes to Reconfiguring and the subboard is created, added and reconciled. A creation failure
	/// ends in NotResponding; an update or initialization failure ends in
	/// DeviceInitializationFailed.
	/// </summary>
	private void SibUsbCommunication_SubboardConnected(object sender, SibUsbCommunication.InternalSubboardEventArgs args) {
		DeviceBase subboard;
		lock (lockObj) {
			subboard = FindSubboard(args.BoardId);

			if( subboard != null ) {
				return;
			}
			Set_Status(MasterBoardStatus.Reconfiguring);
			// create subboard instance
			try {
				subboard = CreateSubboard(args.BoardId);
				connectedSubboards.Add(subboard);
			} catch{
				Set_Status(MasterBoardStatus.NotResponding);
				return;
			}
			// check board compatibility and update to newest firmwares
			try {
				// If an FPGA or firmware load happened, every subboard is reinitialized. Otherwise
				// only the new subboard is initialized.
				if( CheckAndUpdateBoards() == true ){
					InitializeSubboards();
					if( isDebugModeEnabled ) {
						Execute(new StartProgramCommand(0xE010));
					}
				}else{
					InitializeSubboard(subboard);
				}
			} catch {
				Set_Status(MasterBoardStatus.DeviceInitializationFailed);
				return;
			}
		}
		// Status and the connected event are raised outside the lock. The fan-out tells every
		// other subboard about the new one.
		Set_Status(MasterBoardStatus.Ok);
		FireSubboardConnected(this, new SubboardChangedEventArgs(subboard));
	}

	/// <summary>
	/// Saves the current status, shows Reconfiguring while the matching subboard is closed, then
	/// restores the saved status. An unknown ID still produces a status-changed notification
	/// carrying the saved value.
	/// </summary>
	private void SibUsbCommunication_SubboardDisconnected(object sender, SibUsbCommunication.InternalSubboardEventArgs args) { 
		MasterBoardStatus saveStatus;
		lock (lockObj) {
			saveStatus = Status;
			DeviceBase subboard = FindSubboard(args.BoardId);

			if( subboard != null ) {
				Set_Status(MasterBoardStatus.Reconfiguring);
				CloseSubboard(subboard, true);
			}
		}
		Set_Status(saveStatus);
	}

	/// <summary>
	/// Compares IDs with ==, which is ordinal and case-sensitive. Returns the first match or null.
	/// </summary>
	private DeviceBase FindSubboard(string boardId) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				if (subboard.BoardId == boardId) {
					return subboard;
				}
			}
			return null;
		}
	}

	private void SibUsbCommunication_PushButtonUp(object sender, SibUsbCommunication.InternalPushButtonEventArgs args) {
		lock (lockObj) {
			// Looks the button ID up in the board EEPROM; IDs without an entry are dropped
			// silently.
			PushButtonEntry pushButtonEntry = eepromContent.PushButtons.FindById(args.PushButtonId);
			if (pushButtonEntry == null) {
				return;
			}
			FirePushButtonUp(this, new PushButtonEventArgs(pushButtonEntry));
		}
	}

	private void SibUsbCommunication_PushButtonDown(object sender, SibUsbCommunication.InternalPushButtonEventArgs args) {
		lock (lockObj) {
			PushButtonEntry pushButtonEntry = eepromContent.PushButtons.FindById(args.PushButtonId);
			if (pushButtonEntry == null) {
				return;
			}
			FirePushButtonDown(this, new PushButtonEventArgs(pushButtonEntry));
		}
	}

	private void SibUsbCommunication_VadjErrorFlagUp(object sender, SibUsbCommunication.InternalVadjEventArgs args) {
		lock (lockObj) {
			// Same lookup for voltage sources. Reset adds IDs 1 and 2 when they are missing.
			VoltageSourceEntry voltageSourceEntry = eepromContent.VoltageSources.FindById(args.VadjId);
			if (voltageSourceEntry == null) {
				return;
			}
			FireVadjErrorFlagUp(this, new VoltageSourceEventArgs(voltageSourceEntry));
		}
	}

	private void SibUsbCommunication_VadjErrorFlagDown(object sender, SibUsbCommunication.InternalVadjEventArgs args) {
		lock (lockObj) {
			VoltageSourceEntry voltageSourceEntry = eepromContent.VoltageSources.FindById(args.VadjId);
			if (voltageSourceEntry == null) {
				return;
			}
			FireVadjErrorFlagDown(this, new VoltageSourceEventArgs(voltageSourceEntry));
		}
	}

	private void SibUsbCommunication_GpioPinValueChanged(object sender, SibUsbCommunication.InternalGpioPinEventArgs args) { 
		// GPIO changes need no EEPROM lookup and are forwarded directly.
		FireGpioPinValueChanged(this, new IOPinEventArgs(args.Port, args.PortValue));
	}

	private void SibUsbCommunication_UnknownMasterBoardEventOccurred(object sender, SibUsbCommunication.InternalUnknownMasterBoardEventArgs args) {
		// Wraps the command code and frame data of an event frame that the port B layer did not
		// map to a known event.
		FireUnknownEvent(this, new UnknownMasterBoardEventArgs(args.CommandCode, args.GetFrameData()));
	}

	private void SibUsbCommunication_ErrorFrameReceived(object sender, SibUsbCommunication.InternalErrorFrameEventArgs args) {
		// Reports the request frame the board rejected: its command code, frame number, payload
		// and the error code.
		FireErrorFrameReceived(this, new ErrorFrameEventArgs(args.ErroneousRequest.CommandCode, args.ErroneousRequest.FrameNumber, args.ErroneousRequest.GetData(), args.ErrorCode));
	}

	/// <summary>
	/// The same three-step pattern runs in every Fire method. First subboards are notified under
	/// the lock with their exceptions swallowed, then the local handlers, then remote listener
	/// calls are queued. Here the subboard being announced is skipped by reference comparison.
	/// </summary>
	private void FireSubboardConnected(object sender, SubboardChangedEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				if ( (object)subboard != args.Subboard ) {
					try {
						subboard.OnSubboardConnected(args);
					} catch {}
				}
			}
		}
		// Copying the event field first means an unsubscribe on another thread between the check
		// and the call can't leave a null delegate to invoke.
		SubboardChangedDelegate handlers = SubboardConnected;
		if (handlers != null) {
			handlers(sender, args);
		}
		// The string names the listener method that is bound for each remote listener, so it must
		// match that method's name.
		CreateAndQueueEventDelegate(typeof(SubboardChangedDelegate), "FireSubboardConnected", sender, args);
	}

	private void FireSubboardDisconnected(object sender, SubboardChangedEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				if ( (object)subboard != args.Subboard ) {
					try {
						subboard.OnSubboardDisconnected(args);
					} catch {}
				}
			}
		}
		SubboardChangedDelegate handlers = SubboardDisconnected;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(SubboardChangedDelegate), "FireSubboardDisconnected", sender, args);
	}

	private void FireMasterBoardStatusChanged(object sender, EventArgs args) {
		lock (lockObj) {
			// Status changes reach every subboard; none is filtered out by sender.
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnMasterBoardStatusChanged(args);
				} catch {}
			}
		}
		EventHandler handlers = MasterBoardStatusChanged;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(EventHandler), "FireMasterBoardStatusChanged", sender, args);
	}

	private void FirePushButtonUp(object sender, PushButtonEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnPushButtonUp(args);
				} catch {}
			}
		}
		PushButtonChangedDelegate handlers = PushButtonUp;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(PushButtonChangedDelegate), "FirePushButtonUp", sender, args);
	}

	private void FirePushButtonDown(object sender, PushButtonEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnPushButtonDown(args);
				} catch {}
			}
		}
		PushButtonChangedDelegate handlers = PushButtonDown;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(PushButtonChangedDelegate), "FirePushButtonDown", sender, args);
	}

	private void FireVadjErrorFlagUp(object sender, VoltageSourceEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnVadjErrorFlagUp(args);
				} catch {}
			}
		}
		VadjErrorFlagChangedDelegate handlers = VadjErrorFlagUp;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(VadjErrorFlagChangedDelegate), "FireVadjErrorFlagUp", sender, args);
	}

	private void FireVadjErrorFlagDown(object sender, VoltageSourceEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnVadjErrorFlagDown(args);
				} catch {}
			}
		}
		VadjErrorFlagChangedDelegate handlers = VadjErrorFlagDown;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(VadjErrorFlagChangedDelegate), "FireVadjErrorFlagDown", sender, args);
	}

	private void FireGpioPinValueChanged(object sender, IOPinEventArgs args) { 
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					// Subboards get this through GpioPinValueChanged rather than through an
					// On-prefixed method.
					subboard.GpioPinValueChanged(args);
				} catch {}
			}
		}
		GpioPinChangedDelegate handlers = GpioPinValueChanged;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(GpioPinChangedDelegate), "FireGpioPinValueChanged", sender, args);
	}

	private void FireUnknownEvent(object sender, UnknownMasterBoardEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnUnknownEventOccurred(args);
				} catch {}
			}
		}
		UnknownEventReceivedDelegate handlers = UnknownEventOccurred;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(UnknownEventReceivedDelegate), "FireUnknownEventOccurred", sender, args);
	}

	private void FireErrorFrameReceived(object sender, ErrorFrameEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnErrorFrameReceived(args);
				} catch {}
			}
		}
		ErrorFrameReceivedDelegate handlers = ErrorFrameReceived;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(ErrorFrameReceivedDelegate), "FireErrorFrameReceived", sender, args);
	}

	/// <summary>
	/// Raised by SetVoltage and SetVoltageSourceEnabled after the hardware write.
	/// </summary>
	private void FireVoltageChanged(object sender, VoltageChangedEventArgs args) {
		lock (lockObj) {
			foreach (DeviceBase subboard in connectedSubboards) {
				try {
					subboard.OnVoltageChanged(args);
				} catch {}
			}
		}
		VoltageChangedDelegate handlers = VoltageChanged;
		if (handlers != null) {
			handlers(sender, args);
		}
		CreateAndQueueEventDelegate(typeof(VoltageChangedDelegate), "FireVoltageChanged", sender, args);
	}

	/// <summary>
	/// For each remote listener, binds a delegate of the given type to the listener method named by
	/// method and queues it on the thread pool with the sender and args. This way a slow or
	/// unreachable client doesn't block the caller. Errors while queueing are ignored.
	/// </summary>
	private void CreateAndQueueEventDelegate(Type type, string method, object sender, EventArgs args) {
		WaitCallback notifyListenerCallback = new WaitCallback(NotifyClientCallback);
		lock (listeners.SyncRoot) {
			foreach (DictionaryEntry entry in listeners) {
				// With throwOnBindFailure false, a failed bind returns null instead of throwing.
				Delegate handler = Delegate.CreateDelegate(type, entry.Value, method, false);
				// The listener itself travels in EventData, so a failing call can be traced back
				// to its URI.
				EventData data = new EventData(sender, (MarshalByRefObject)entry.Value, handler, args);
				try {
					ThreadPool.QueueUserWorkItem(notifyListenerCallback, data);
				} catch {}
			}
		}
	}

	/// <summary>
	/// Runs on a thread-pool thread. Any exception from the remote call unregisters that listener
	/// by its URI, so it receives no further events.
	/// </summary>
	private void NotifyClientCallback(object state) {
		EventData data = (EventData)state;

		try {
			data.Handler.DynamicInvoke(new object[2] { data.Sender, data.Args });
		} catch {
			//remove listener
			lock (listeners.SyncRoot) {
				listeners.Remove(RemotingServices.GetObjectUri(data.Target));
			}
		}
	}



	//***************************** EEPROM EXPORTS ***********************//

	public void WriteEepromTags(EepromContent value) {
		// Writes the content to the EEPROM and then adopts it as the board's in-memory EEPROM
		// data.
		WriteEepromTags(value, true);
	}


	/// <summary>
	/// Requires an open board and non-null content. The content is encoded as TLV and written from
	/// offset 0 of the EEPROM addressed by the board's own ID.
	/// </summary>
	private void WriteEepromTags(EepromContent value, bool replaceEepromContent) {
		CheckClosedOrDisposed();
		
		if (value == null) {
			throw new ArgumentNullException("value");
		}

		byte[] data   = TlvUtility.Encode(value);
		try{
			Execute(new EepromWriteCommand(boardId, 0, data, 0, data.Length));
		}catch{
			throw;
		}
		// The in-memory copy changes only after the write has succeeded, so a failed write leaves
		// it as it was.
		if (replaceEepromContent) {
			eepromContent.UpdateFromTemplate(value);
		}
	}

	/// <summary>
	/// Hands out only the read-only wrapper; changes go through WriteEepromTags.
	/// </summary>
	public EepromContent EepromContent {
		get{
			return eepromContent.ReadOnlyWrapper;
		}
	}





	//***************************** FPGA EXPORTS ***********************//

	public void ProgramFpga(byte[] bitFileContent, bool programProm) {
		// The three public overloads differ only in where the BitFile comes from. Each requires an
		// open board, programs under the lock, starts the program in debug mode, then
		// reinitializes the current subboards.
		CheckClosedOrDisposed();

		if (bitFileContent == null) {
			throw new ArgumentNullException("bitFileContent");
		}

		BitFile bitFile;
		try {
			bitFile = new BitFile( bitFileContent );
		} catch{
			throw;
		}
		ProgramFpga(bitFile, programProm);
		if ( isDebugModeEnabled ) {
			Execute(new StartProgramCommand(0xE010));
		}
		InitializeSubboards();
	}

	public void ProgramFpga(string bitFilePath, bool programProm) {
		CheckClosedOrDisposed();

		if (bitFilePath == null) {
			throw new ArgumentNullException("bitFilePath");
		}

		BitFile bitFile;
		try {
			bitFile = new BitFile( bitFilePath );
		} catch{
			throw;
		}
		ProgramFpga(bitFile, programProm);
		if ( isDebugModeEnabled ) {
			Execute(new StartProgramCommand(0xE010));
		}
		InitializeSubboards();
	}

	public void ProgramFpga(Stream bitFileStream, bool programProm) {
		CheckClosedOrDisposed();

		if (bitFileStream == null) {
			throw new ArgumentNullException("bitFileStream");
		}

		BitFile bitFile;
		try {
			bitFile = new BitFile( bitFileStream );
		} catch{
			throw;
		}
		ProgramFpga(bitFile, programProm);
		if ( isDebugModeEnabled ) {
			Execute(new StartProgramCommand(0xE010));
		}
		InitializeSubboards();
	}

	/// <summary>
	/// Reads the JTAG scan chain first, then either erases and programs the PROM or loads the FPGA
	/// directly. Success is judged by the DONE pin, and a low pin throws.
	/// </summary>
	private void ProgramFpga(BitFile bitFile, bool programProm) {
		lock (lockObj) {
			try{
				jtagProgrammer.GetScanChain();

				if( programProm ) {
					jtagProgrammer.EraseXcs();
					jtagProgrammer.ProgramXcs(bitFile);
				} else {
					jtagProgrammer.ProgramXc3s(bitFile);
				}
			}catch{
				throw;
			}
			if( jtagProgrammer.IsDonePinSet() == false ) {
				throw new IxviTecException("Failed to program FPGA.");
			}

			// After a 50 ms pause the firmware info is re-read. If that read fails,
			// firmwareContent becomes Empty and the exception is rethrown.
			Thread.Sleep(50);

			try {
				firmwareContent = (FirmwareContent)Execute(new GetFirmwareInfoCommand());
			} catch{
				firmwareContent = FirmwareContent.Empty;
				throw;
			}
		}
	}





	//***************************** FIRMWARE EXPORTS ***********************//

	public void StartFirmwareProgram(EepromFirmwareEntry entry) {
		// Checks the open state and null inside the lock. The entry must be an element of the
		// board's stored firmware list; otherwise ArgumentException is thrown.
		lock ( lockObj ) {
			CheckClosedOrDisposed();

			if (entry == null) {
				throw new ArgumentNullException("entry");
			}
			if ( !eepromContent.StoredFirmwareVersions.Contains(entry) ) {
				throw new ArgumentException("This firmware version is not stored in the Master Board EEPROM.", "entry");
			}

			StartFirmwareProgramAt(entry.StartAddress);
		}
	}

	/// <summary>
	/// Sends the start-from-EEPROM command for the address and re-reads the firmware info. If that
	/// read fails, firmwareContent becomes Empty before the exception is rethrown.
	/// </summary>
	private void StartFirmwareProgramAt(int eepromAddress) {
		lock ( lockObj ) {
			Execute(new StartEepromProgramCommand(eepromAddress));
			try {
				firmwareContent = (FirmwareContent)Execute(new GetFirmwareInfoCommand());
			} catch{
				firmwareContent = FirmwareContent.Empty;
				throw;
			}
		}
	}

	/// <summary>
	/// Uwlink firmware path: the image is handed to an external loader program, so the board is
	/// closed while the loader runs and reopened afterwards. Close disposes the subboards, so they
	/// are recreated at the end from the IDs the board reports. Afterwards the status is the
	/// NotInitialized set by Open.
	/// </summary>
	public void ProgramAndStartFirmwareUwlink(byte[] hexFileContent) {		
		CheckClosedOrDisposed();
		if (hexFileContent == null) {
			throw new ArgumentNullException("hexFileContent");
		}

		// GetTempFileName creates an empty file, which is why opening it with FileMode.Open
		// succeeds.
		string tempFile = Path.GetTempFileName();
		Process cmdProc = new Process();
		
		try{
			BinaryWriter bw = new BinaryWriter(new FileStream(tempFile, FileMode.Open));
			bw.Write(hexFileContent);
			bw.Close();
			
			// Close releases both port handles and disposes the subboards before the external
			// process starts.
			this.Close();
			string file = Application.StartupPath;
			string args;			
			args = "-dl \"" + tempFile + "\" -ptc 1 -M 0 -nm -DEV 12";			

			// Any previous cmdline.txt is deleted, so a log found afterwards belongs to this run.
			if(File.Exists(file + "\\cmdline.txt"))
				File.Delete(file + "\\cmdline.txt");
    		
			// The loader executable must be in the application's startup folder and runs with that
			// folder as its working directory. WaitForExit blocks until it ends.
			cmdProc.StartInfo.FileName = "\"" + file + "\\XC800_FLOAD.exe\"";
			cmdProc.StartInfo.Arguments = args;
			cmdProc.StartInfo.UseShellExecute = true;
			cmdProc.StartInfo.RedirectStandardError = false;
			cmdProc.StartInfo.RedirectStandardInput = false;
			cmdProc.StartInfo.RedirectStandardOutput = false; 
			cmdProc.StartInfo.CreateNoWindow = false; 
 
			cmdProc.StartInfo.WorkingDirectory = file;
			cmdProc.Start();
			cmdProc.WaitForExit();
			cmdProc.Close();

			File.Delete(tempFile);
			if(File.Exists(file + "\\cmdline.txt")){ 
				string log = File.ReadAllText(file + "\\cmdline.txt");
				if (log.Contains("Download is successful")){
				}
				else if (log.Contains("Download and verification are successful")){
				}
			}
			// A 50 ms pause comes before the ports are reopened.
			Thread.Sleep(50);
			this.Open();
	
		}catch{
			// On any failure the temp file is deleted and a reopen is tried if the board is still
			// closed, ignoring that reopen's own errors. The original exception is then rethrown.
			cmdProc.Close();
			File.Delete(tempFile); 
			try { if (!isOpen) this.Open(); } catch {}
			throw;
		}
		Thread.Sleep(50);

		try {
			// The firmware info is re-read after reopening; a failure sets it to Empty.
			firmwareContent = (FirmwareContent)Execute(new GetFirmwareInfoCommand());
		} catch	{
			firmwareContent = FirmwareContent.Empty;
			throw;
		}
		// on success create and initialize subboards
		try {
			// A subboard is recreated for each reported ID and appended to the list that Close
			// emptied.
			foreach (string subboardId in (string[])Execute(new GetSubboardIdsCommand()))
				{
					 DeviceBase subboard = CreateSubboard(subboardId);
					 connectedSubboards.Add(subboard);
				}
		} catch {
			throw;
		}
	}

	/// <summary>
	/// Same flow for a hex file already on disk, so no temp file is involved.
	/// </summary>
	public void ProgramAndStartFirmwareUwlink(string hexFile){
		CheckClosedOrDisposed();
		Process cmdProc = new Process();
		
		try{
			this.Close();
			string file = Application.StartupPath;
			string args;			
			// Quotes are stripped from the path so it stays one quoted argument, and a null path
			// becomes an empty argument.
			args = "-dl \"" + (hexFile ?? "").Replace("\"", "") + "\" -ptc 1 -M 0 -nm -DEV 12";			

			if(File.Exists(file + "\\cmdline.txt"))
				File.Delete(file + "\\cmdline.txt");
    		
			cmdProc.StartInfo.FileName = "\"" + file + "\\XC800_FLOAD.exe\"";
			cmdProc.StartInfo.Arguments = args;
			cmdProc.StartInfo.UseShellExecute = true;
			cmdProc.StartInfo.RedirectStandardError = false;
			cmdProc.StartInfo.RedirectStandardInput = false;
			cmdProc.StartInfo.RedirectStandardOutput = false; 
			cmdProc.StartInfo.CreateNoWindow = false; 
 
			cmdProc.StartInfo.WorkingDirectory = file;
			cmdProc.Start();
			cmdProc.WaitForExit();
			cmdProc.Close();

			if(File.Exists(file + "\\cmdline.txt")){ 
				string log = File.ReadAllText(file + "\\cmdline.txt");
				if (log.Contains("Download is successful")){
				}
				else if (log.Contains("Download and verification are successful")){
				}
			}
			Thread.Sleep(50);
			this.Open();
	
		}catch{
			cmdProc.Close();
			throw;
		}
		Thread.Sleep(50);

		try {
			firmwareContent = (FirmwareContent)Execute(new GetFirmwareInfoCommand());
		} catch	{
			firmwareContent = FirmwareContent.Empty;
			throw;
		}
		// on success create and initialize subboards
		try {
			foreach (string subboardId in (string[])Execute(new GetSubboardIdsCommand()))
				{
					 DeviceBase subboard = CreateSubboard(subboardId);
					 connectedSubboards.Add(subboard);
				}
		} catch {
			throw;
		}
	}

	/// <summary>
	/// Parses the bytes as Intel HEX, then hands them to the shared programming routine; the path
	/// and stream overloads below do the same.
	/// </summary>
	public void ProgramAndStartFirmware(byte[] hexFileContent) {
		CheckClosedOrDisposed();

		if (hexFileContent == null) {
			throw new ArgumentNullException("hexFileContent");
		}

		IntelHexFile firmwareHexFile;
		try {
			firmwareHexFile = new IntelHexFile(hexFileContent);
		} catch{
			throw;
		}
		ProgramAndStartFirmware(firmwareHexFile);
	}

	public void ProgramAndStartFirmware(string hexFilePath) {
		CheckClosedOrDisposed();

		if (hexFilePath == null) {
			throw new ArgumentNullException("hexFilePath");
		}
		
		IntelHexFile firmwareHexFile;
		try {
			
			firmwareHexFile = new IntelHexFile(hexFilePath);
		} catch{
			throw;
		}
		ProgramAndStartFirmware(firmwareHexFile);
	}

	public void ProgramAndStartFirmware(Stream hexFileStream) {
		CheckClosedOrDisposed();

		if (hexFileStream == null) {
			throw new ArgumentNullException("hexFileStream");
		}

		IntelHexFile firmwareHexFile;
		try {
			firmwareHexFile = new IntelHexFile(hexFileStream);
		} catch{
			throw;
		}
		ProgramAndStartFirmware(firmwareHexFile);
	}

	/// <summary>
	/// Sends the parsed image in one StartProgramCommand, then waits 50 ms, re-reads the firmware
	/// info and reinitializes the subboards, all under the lock.
	/// </summary>
	private void ProgramAndStartFirmware(IntelHexFile hexFile) {
		lock (lockObj) {
			try{
				MemoryStream ms = hexFile.GetInternalBuffer();
				// The payload is the image with two zero bytes in front; for example, a 1000-byte
				// image gives a 1002-byte payload. Only ms.Length bytes are copied, because
				// GetBuffer can return a backing array longer than the stream.
				byte[] data = new byte[ms.Length + 2];
				data[0] = 0x00;
				data[1] = 0x00;
				Buffer.BlockCopy(ms.GetBuffer(), 0, data, 2, data.Length-2);
				// Passing null sends the command directly rather than through a transaction.
				Execute(new StartProgramCommand(0xE016, data), null);
				
			} catch{
				throw;
			}

			Thread.Sleep(50);

			try {
				firmwareContent = (FirmwareContent)Execute(new GetFirmwareInfoCommand());
			} catch{
				firmwareContent = FirmwareContent.Empty;
				throw;
			}
			InitializeSubboards();
		}
	}







	//************************* CommandScripting ************************//

	public string ExecuteCommandSequence(string commandSequence) { 
		// The null check comes before the open check, so a null sequence throws
		// ArgumentNullException even on a closed board.
		if (commandSequence == null) {
			throw new ArgumentNullException("commandSequence");
		}

		CheckClosedOrDisposed();

		IList commands;
		try {
			commands = scriptParser.ParseCommandSequence(commandSequence);
		} catch{
			throw;
		}
		try {
			// With several commands, each handler queues its command into one shared transaction,
			// and the whole sequence is sent at once with the board timeout. Results are formatted
			// with the matching command's format specifier and joined with ';'; two results give
			// "r1;r2". Matching by index requires one result per command, in order.
			if (commands.Count > 1) {
				ITransaction transaction = CreateTransaction();
				foreach (ScriptingCommand command in commands) { 
					ExecuteCommand(command, transaction);
				}
				// execute the whole command sequence within one transaction
				IList resultList = transaction.Execute(Timeout);
				StringBuilder strBuilder = new StringBuilder();
				for (int i = 0; i < resultList.Count; i++) {
					strBuilder.Append(CommandEngine.FormatReturnValue(resultList[i], ((ScriptingCommand)commands[i]).FormatSpecifier));     
					if (i < (resultList.Count - 1)) {
						strBuilder.Append(";");
					}
				}
				return strBuilder.ToString();
			}
			// A single command runs immediately, without a transaction.
			return ExecuteCommand((ScriptingCommand)commands[0], null);
		} catch {
			throw;
		}
	}

	private string ExecuteCommand(ScriptingCommand command, ITransaction transaction) {
		// Dispatches to this board's script engine or to the subboard that claimed the command.
		object handler = FindCommandHandler(command, transaction != null);
		if (handler is MasterBoard) {
			return scriptEngine.ExecuteCommand(command, transaction);
		}
		DeviceBase subboard = (DeviceBase)handler;
		return subboard.ExecuteScriptCommand(command, transaction);
	}

	/// <summary>
	/// Resolves the upper-cased board ID. Empty: this board if its engine handles the command, else
	/// the first subboard that does. "BOARD": this board. "BOARDn": connectedSubboards[n] by list
	/// position, so BOARD1 is the second subboard. A match with this board's EEPROM BoardId: this
	/// board. Otherwise: the first subboard whose EEPROM BoardId or BoardTypeMajor matches. No
	/// match throws SibScriptingException.
	/// </summary>
	private object FindCommandHandler(ScriptingCommand cmd, bool needsTransaction) {
		object commandHandler = null;
		lock (lockObj) {
			String id = cmd.BoardId.ToUpper();

			if (id.Length == 0) {
				if (scriptEngine.HandlesCommand(cmd, needsTransaction)) {
					commandHandler = this;
				} else {
					foreach (DeviceBase subboard in connectedSubboards) {
						if (subboard.HandlesScriptCommand(cmd, needsTransaction)) {
							commandHandler = subboard;
							break;
						}
					}
				}
				if (commandHandler == null) {
					throw new SibScriptingException("No command handler found.");
				}
			} else if (String.Compare(id, "BOARD", true, CultureInfo.InvariantCulture) == 0) {
				commandHandler = this;
			} else if (id.StartsWith("BOARD")) {
				try {
					// Any ID starting with BOARD is treated as an index. A non-numeric suffix or
					// an out-of-range index ends in SibScriptingException; the name checks below
					// are never tried.
					commandHandler = connectedSubboards[int.Parse(id.Remove(0, 5))];
				} catch {
					throw new SibScriptingException("Failed to obtain subboard.");
				}
			} else if (String.Compare(eepromContent.BoardId, id, true, CultureInfo.InvariantCulture) == 0) {
				commandHandler = this;
			} else {
				foreach (DeviceBase subboard in connectedSubboards) {
					if (String.Compare(subboard.EepromContent.BoardId, id, true, CultureInfo.InvariantCulture) == 0) {
						commandHandler = subboard;
						break;
					}
					if (String.Compare(subboard.EepromContent.BoardTypeMajor, id, true, CultureInfo.InvariantCulture) == 0) {
						commandHandler = subboard;
						break;
					}
				}
				if (commandHandler == null) {
					throw new SibScriptingException("Specified command handler found.");
				}
			}
			return commandHandler;
		}
	}

	/// <summary>
	/// Obsolete wrappers that forward to SetVoltageSourceEnabled with true or false.
	/// </summary>
	[CommandScripting("Voltage:Enable")]
	[Obsolete("Use SetVoltageSourceEnabled instead.")]
	public void EnableVoltageSource(int voltageSourceId) {
		SetVoltageSourceEnabled(voltageSourceId, true);
	}

	[Obsolete("Use SetVoltageSourceEnabled instead.")]
	public void EnableVoltageSource(VoltageSourceEntry voltageSource) {
		SetVoltageSourceEnabled(voltageSource, true);
	}

	[CommandScripting("Voltage:Disable")]
	[Obsolete("Use SetVoltageSourceEnabled instead.")]
	public void DisableVoltageSource(int voltageSourceId) {
		SetVoltageSourceEnabled(voltageSourceId, false);
	}

	[Obsolete("Use SetVoltageSourceEnabled instead.")]
	public void DisableVoltageSource(VoltageSourceEntry voltageSource) {
		SetVoltageSourceEnabled(voltageSource, false);
	}

	/// <summary>
	/// The entry overloads accept only entries from this board's EEPROM voltage list, then delegate
	/// by ID.
	/// </summary>
	public bool IsVoltageSourceEnabled(VoltageSourceEntry voltageSource) {
		if (voltageSource == null) {
			throw new ArgumentNullException("voltageSource");
		}
		if (! eepromContent.VoltageSources.Contains(voltageSource)) {
			throw new ArgumentException("Unknown voltage source", "voltageSource");
		}
		return IsVoltageSourceEnabled(voltageSource.Id);
	}

	[CommandScripting("Voltage:IsEnabled")]
	public bool IsVoltageSourceEnabled(int voltageSourceId) {
		// Only IDs 1 and 2 exist. Source n is enabled when bit n-1 of port F is set; for IDs 1 and
		// 2 that bit's value equals the ID, so ID 2 tests mask 2.
		if (voltageSourceId < 1 || voltageSourceId > 2) {
			throw new ArgumentOutOfRangeException("voltageSourceId", voltageSourceId, "Invalid voltage source ID.");
		}
		CheckClosedOrDisposed();
		return (GpioRead(GpioPort.PortF) & voltageSourceId) == voltageSourceId;
	}

	public void SetVoltageSourceEnabled(VoltageSourceEntry voltageSource, bool value) {
		if (voltageSource == null) {
			throw new ArgumentNullException("voltageSource");
		}
		if (!eepromContent.VoltageSources.Contains(voltageSource)) {
			throw new ArgumentException("Unknown voltage source", "voltageSource");
		}
		SetVoltageSourceEnabled(voltageSource.Id, value);
	}

	[CommandScripting("Voltage:SetEnabled")]
	public void SetVoltageSourceEnabled(int voltageSourceId, bool value) {
		if (voltageSourceId < 1 || voltageSourceId > 2) {
			throw new ArgumentOutOfRangeException("voltageSourceId", voltageSourceId, "Invalid voltage source ID.");
		}
		CheckClosedOrDisposed();
		// Only the source's own bit is written: the mask is the ID and the value is 1 << (ID - 1)
		// or 0. Enabling ID 2 writes mask 2 and value 2; disabling writes mask 2 and value 0.
		GpioWrite(GpioPort.PortF, voltageSourceId, ((value?1:0) << (voltageSourceId - 1)));
		// The change event uses 0xFFFF for enabled and 0 for disabled, the same sentinels
		// SetVoltage accepts.
		VoltageSourceEntry entry = eepromContent.VoltageSources.FindById(voltageSourceId);
		if (entry != null) {
			FireVoltageChanged(this, new VoltageChangedEventArgs(entry, value ? 0xFFFF : 0));
		}
	}

	public int GetVoltage(VoltageSourceEntry voltageSource) {
		if (voltageSource == null) {
			throw new ArgumentNullException("voltageSource");
		}
		if (!eepromContent.VoltageSources.Contains(voltageSource)) {
			throw new ArgumentException("Unknown voltage source", "voltageSource");
		}
		return GetVoltage(voltageSource.Id);
	}

	[CommandScripting("Voltage:Get")]
	public int GetVoltage(int voltageSourceId) {
		if (voltageSourceId < 1 || voltageSourceId > 2) {
			throw new ArgumentOutOfRangeException("voltageSourceId", voltageSourceId, "Invalid voltage source ID.");
		}
		CheckClosedOrDisposed();
		// Requires an open board and returns the value GetVoltageMetaCommand reports for this
		// source.
		return (int)Execute(new GetVoltageMetaCommand(voltageSourceId));
	}

	public void SetVoltage(VoltageSourceEntry voltageSource, int value) {
		if (voltageSource == null) {
			throw new ArgumentNullException("voltageSource");
		}
		if (!eepromContent.VoltageSources.Contains(voltageSource)) {
			throw new ArgumentException("Unknown voltage source", "voltageSource");
		}
		SetVoltage(voltageSource.Id, value);
	}

	[CommandScripting("Voltage:Set")]
	public void SetVoltage(int voltageSourceId, int value) {
		if (voltageSourceId < 1 || voltageSourceId > 2) {
			throw new ArgumentOutOfRangeException("voltageSourceId", voltageSourceId, "Invalid voltage source ID.");
		}
		// Accepts 1200 to 3600, or the sentinels 0 and 0xFFFF; for example, 1000 and 4000 throw. 0
		// disables the source and 0xFFFF enables it, and neither sends a new level.
		if ((value < 1200 || value > 3600) && (value != 0 && value != 0xFFFF)) {
			throw new ArgumentOutOfRangeException("value", value, "Voltage must be between 1200 and 3600 mV.");
		}
		CheckClosedOrDisposed();
		if (value == 0) {
			SetVoltageSourceEnabled(voltageSourceId, false);
		} else if (value == 0xFFFF) {
			SetVoltageSourceEnabled(voltageSourceId, true);
		} else {
			// Sets the level first and then enables the output bit, so a successful set also
			// switches the source on. The event carries the millivolt value.
			Execute(new SetVoltageMetaCommand(voltageSourceId, value));
			GpioWrite(GpioPort.PortF, voltageSourceId, (1 << (voltageSourceId - 1)));
			VoltageSourceEntry entry = eepromContent.VoltageSources.FindById(voltageSourceId);
			if (entry != null) {
				FireVoltageChanged(this, new VoltageChangedEventArgs(entry, value));
			}
		}
	}

	/// <summary>
	/// Board-side sleep through SleepCommand. The transaction overload queues it like any other
	/// command.
	/// </summary>
	[CommandScripting("Sleep")]
	public void Sleep(int duration) {
		if (duration < 0) {
			throw new ArgumentOutOfRangeException("duration", duration, "Value cannot be negative.");
		}
		CheckClosedOrDisposed();
		Execute(new SleepCommand(duration));
	}

	[CommandScripting("Sleep")]
	public void Sleep(int duration, ITransaction transaction) {
		if (duration < 0) {
			throw new ArgumentOutOfRangeException("duration", duration, "Value cannot be negative.");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new SleepCommand(duration), transaction);
	}

	/// <summary>
	/// The direct overload returns the board's microcontroller time as a TimeSpan. The transaction
	/// overload only queues the command, and the result comes back from the transaction.
	/// </summary>
	public TimeSpan GetµcSystemTime() {
		CheckClosedOrDisposed();
		return (TimeSpan)Execute(new GetµcSystemTimeCommand());
	}

	public void GetµcSystemTime(ITransaction transaction) {
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GetµcSystemTimeCommand(), transaction);
	}

	[CommandScripting("GPIO:Direction:Read")]
	public int GpioDirectionRead(GpioPort port) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		// Ports X, Y and Z are refused for the board itself, and undefined enum values throw
		// InvalidEnumArgumentException. The same checks open every GPIO method below.
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		CheckClosedOrDisposed();
		return (int)Execute(new GpioDirectionReadCommand(port));
	}

	/// <summary>
	/// The transaction overloads validate the same arguments, then queue the command and return
	/// nothing; the value arrives in the transaction's result list.
	/// </summary>
	[CommandScripting("GPIO:Direction:Read")]
	public void GpioDirectionRead(GpioPort port, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioDirectionReadCommand(port), transaction);
	}

	[CommandScripting("GPIO:Direction:Write")]
	public void GpioDirectionWrite(GpioPort port, int mask, int value) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		// Mask and value are limited to 16 bits, 0 to 0xFFFF.
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (value < 0 || value > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO value.", "value");
		}
		CheckClosedOrDisposed();
		Execute(new GpioDirectionWriteCommand(port, mask, value));
	}

	[CommandScripting("GPIO:Direction:Write")]
	public void GpioDirectionWrite(GpioPort port, int mask, int value, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (value < 0 || value > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO value.", "value");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioDirectionWriteCommand(port, mask, value), transaction);
	}

	[CommandScripting("GPIO:Read")]
	public int GpioRead(GpioPort port) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		CheckClosedOrDisposed();
		return (int)Execute(new GpioReadCommand(port)); 
	}

	[CommandScripting("GPIO:Read")]
	public void GpioRead(GpioPort port, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioReadCommand(port), transaction);
	}

	/// <summary>
	/// Sampled read: the baud rate must be 1 to 1,000,000 and the count non-negative. The samples
	/// come back from the meta command as a short array.
	/// </summary>
	[CommandScripting("GPIO:Read")]
	public short[] GpioRead(GpioPort port, int baudrate, int count) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 1000000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (count < 0) {
			throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
		}
		CheckClosedOrDisposed();
		return (short[])Execute(new GpioReadMetaCommand(port, baudrate, count));
	}

	[CommandScripting("GPIO:Read")]
	public void GpioRead(GpioPort port, int baudrate, int count, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 1000000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (count < 0) {
			throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioReadMetaCommand(port, baudrate, count), transaction);
	}

	[CommandScripting("GPIO:Write")]
	public void GpioWrite(GpioPort port, int mask, int value) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (value < 0 || value > 0xFFFF) {
			throw new ArgumentException("Invalid value.", "value");
		}
		CheckClosedOrDisposed();
		Execute(new GpioWriteCommand(port, mask, value));
	}

	[CommandScripting("GPIO:Write")]
	public void GpioWrite(GpioPort port, int mask, int value, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (value < 0 || value > 0xFFFF) {
			throw new ArgumentException("Invalid value.", "value");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioWriteCommand(port, mask, value), transaction);
	}

	/// <summary>
	/// The array-only overloads cover the whole array, with offset 0 and count equal to its length.
	/// </summary>
	[CommandScripting("GPIO:Write")]
	public void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite) {
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		GpioWrite(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length);
	}

	public void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 1000000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		if (offset < 0) {
			throw new ArgumentException("offset is negative.", "offset");
		}
		if (count < 0) {
			throw new ArgumentException("Count is negative.", "count");
		}
		// offset + count must fit in the array. With length 10, offset 4 and count 6 pass, but
		// count 7 throws.
		if (dataToWrite.Length < offset + count) {
			throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
		}
		CheckClosedOrDisposed();
		Execute(new GpioWriteMetaCommand(port, baudrate, mask, dataToWrite, offset, count));
	}

	[CommandScripting("GPIO:Write")]
	public void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, ITransaction transaction) {
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		GpioWrite(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length, transaction);
	}

	public void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 1000000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		if (offset < 0) {
			throw new ArgumentException("offset is negative.", "offset");
		}
		if (count < 0) {
			throw new ArgumentException("Count is negative.", "count");
		}
		if (dataToWrite.Length < offset + count) {
			throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioWriteMetaCommand(port, baudrate, mask, dataToWrite, offset, count), transaction);
	}

	/// <summary>
	/// Write-and-read variant with the same validation as the buffered GpioWrite; it returns the
	/// samples from the query meta command.
	/// </summary>
	[CommandScripting("GPIO:Query")]
	public short[] GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite) {
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		return GpioQuery(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length);
	}

	public short[] GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 1000000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		if (offset < 0) {
			throw new ArgumentException("offset is negative.", "offset");
		}
		if (count < 0) {
			throw new ArgumentException("Count is negative.", "count");
		}
		if (dataToWrite.Length < offset + count) {
			throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
		}
		CheckClosedOrDisposed();
		return (short[])Execute(new GpioQueryMetaCommand(port, baudrate, mask, dataToWrite, offset, count));
	}  

	[CommandScripting("GPIO:Query")]
	public void GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, ITransaction transaction) {
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		GpioQuery(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length, transaction);
	}

	public void GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 1000000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (dataToWrite == null) {
			throw new ArgumentNullException("dataToWrite");
		}
		if (offset < 0) {
			throw new ArgumentException("offset is negative.", "offset");
		}
		if (count < 0) {
			throw new ArgumentException("Count is negative.", "count");
		}
		if (dataToWrite.Length < offset + count) {
			throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioQueryMetaCommand(port, baudrate, mask, dataToWrite, offset, count), transaction);
	}

	[CommandScripting("GPIO:Pulse")]
	public void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		// The pulse baud rate is capped at 500,000, half the limit of the other timed GPIO calls.
		if (baudrate <= 0 || baudrate > 500000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (cycleCount < 0) {
			throw new ArgumentException("Cyclecount is negative.", "cycleCount");
		}
		CheckClosedOrDisposed();
		Execute(new GpioPulseMetaCommand(port, baudrate, mask, cycleCount));
	}

	[CommandScripting("GPIO:Pulse")]
	public void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (baudrate <= 0 || baudrate > 500000) {
			throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (cycleCount < 0) {
			throw new ArgumentException("Cyclecount is negative.", "cycleCount");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioPulseMetaCommand(port, baudrate, mask, cycleCount), transaction);
	}

	/// <summary>
	/// Validates the port and the 16-bit mask like the other GPIO calls, then sends or queues
	/// GpioSetEventMaskCommand.
	/// </summary>
	[CommandScripting("GPIO:EventMask:Set")]
	public void GpioSetEventMask(GpioPort port, int mask) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		CheckClosedOrDisposed();
		Execute(new GpioSetEventMaskCommand(port, mask));
	}

	[CommandScripting("GPIO:EventMask:Set")]
	public void GpioSetEventMask(GpioPort port, int mask, ITransaction transaction) {
		if (!Enum.IsDefined(typeof(GpioPort), port)) {
			throw new InvalidEnumArgumentException("port", (int)(port), typeof(GpioPort));
		}
		if (port == GpioPort.X || port == GpioPort.Y || port == GpioPort.Z) {
			throw new ArgumentException("Port X - Z can only be used in conjunction with subboards.", "port");
		}
		if (mask < 0 || mask > 0xFFFF) {
			throw new ArgumentException("Invalid GPIO mask.", "mask");
		}
		if (transaction == null) {
			throw new ArgumentNullException("transaction");
		}
		CheckClosedOrDisposed();
		Execute(new GpioSetEventMaskCommand(port, mask), transaction);
	}





	//*********** INTERNAL COMMAND EXECUTION
	internal object Execute(Command cmd) {
		return Execute(cmd, null);
	}

	/// <summary>
	/// Central command path: the command builds its request frames. Without a transaction the
	/// frames are sent at once with the board timeout and the command turns the responses into its
	/// result; with one, the command is queued and null is returned.
	/// </summary>
	internal object Execute(Command cmd, ITransaction transaction) {
		IList frames = cmd.GenerateRequestFrames();
		if ( transaction == null ) {
			IList responseFrames = Query(frames, timeout);
			return cmd.HandleResponseFrames(responseFrames);
		} else {
			((Transaction)transaction).Enqueue(cmd);
			return null;
		}
	}










	//*************************** SPECIAL SERIAL COMMUNICATION (SibUsbCommunication)**************************//

	internal ResponseFrame Query(RequestFrame request) {
		// Frame-level pass-throughs to port B, each requiring an open board.
		CheckClosedOrDisposed();
		return sibUsbCommunication.Query(request);
	}

	internal ResponseFrame Query(RequestFrame request, int timeout) {
		CheckClosedOrDisposed();
		return sibUsbCommunication.Query(request, timeout);
	}

	internal ResponseFrame Query(RequestFrame request, TimeSpan timeout) {
		CheckClosedOrDisposed();
		return sibUsbCommunication.Query(request, timeout);
	}

	internal IList Query(IList frames) {
		CheckClosedOrDisposed();
		return sibUsbCommunication.Query(frames);
	}

	internal IList Query(IList frames, int timeout) {
		CheckClosedOrDisposed();
		return sibUsbCommunication.Query(frames, timeout);
	}

	internal IList Query(IList frames, TimeSpan timeout) {
		CheckClosedOrDisposed();
		return sibUsbCommunication.Query(frames, timeout);
	}
 





	public bool Disposed {
		get { return disposed; }
	}

	/// <summary>
	/// The explicit Dispose also suppresses finalization after cleanup.
	/// </summary>
	void IDisposable.Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Closes the ports and subboards, drops all remote listeners and marks the object disposed.
	/// The explicit Dispose and the finalizer both run these same steps.
	/// </summary>
	private void Dispose( bool disposing ) {
		//dispose subcomponents
		Close();
		listeners.Clear();
		disposed = true;
	}

	~MasterBoard() {
		Dispose( false );
	}

	/// <summary>
	/// Tests only isOpen. Dispose runs Close, so a disposed board also fails this check.
	/// </summary>
	private void CheckClosedOrDisposed() {
		if ( !isOpen ) {
			throw new InvalidOperationException("Open the MasterBoard first.");
		}
	}




	//************ LIFETIME SERVICE *******************//

	public sealed override object InitializeLifetimeService(){
		ILease lease = (ILease)base.InitializeLifetimeService();
		// The sponsor decides in Renewal whether the lease is renewed.
		lease.Register(new MasterBoardSponsor(this));
		return lease; 
	}
}
}
