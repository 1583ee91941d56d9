using System;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Runtime.Remoting;
using IxviTec.Client;
using IxviTec.Client.Event;
using IxviTec.Server.Commands;
using IxviTec.Server.Util;
using Status = IxviTec.Server.Util.FTD2XXNative.FT_STATUS;

namespace IxviTec.Server
{
	#region MasterBoardManager class

	/// <summary>
	/// This is the root class for the SIB Server library.  Through an instance of the
	/// <code>MasterBoardManager</code> class all features of the library can be accessed.
	/// </summary>
	/// <remarks>
	///  <para>
	///  Because <code>MasterBoardManager</code> is a synchronous class, it has a method to return an array of <see cref="MasterBoard"/>
	///  instances available to the computer it is running on (<code>GetConnectedMasterBoards()</code>). It can also
	///  notify clients when a <see cref="MasterBoard"/> has been connected (<code>MasterBoardConnected</code>) or disconnected
	///  (<code>MasterBoardDisconnected</code>).
	///  </para>
	///  <para>
	///  The <code>MasterBoardManager</code> class dynamically detects newly connected hardware, and, at the client's request
	///  may automatically open and begin configuring the hardware for use.  If automatic detection of newly connected
	///  hardware is enabled, the <code>MasterBoardManager</code> class can notify the client when a new <see cref="MasterBoard"/>
	///  has been connected or disconnected.
	///  </para>
	///  <para>
	///  One caveat to the <code>MasterBoardManager</code> class is that automatic detection and notification of newly connected
	///  <see cref="MasterBoard"/>s only happens when the <code>MasterBoardManager</code> has a valid window
	///  handle.  
	///  </para>
	/// </remarks>
	/// <seealso cref="IxviTec.Server.MasterBoard"/>
	public sealed class MasterBoardManager : MarshalByRefObject, IMasterBoardManager, IDisposable
	{
		#region private fields
		
		/// <summary>
		/// Created by the static constructor, so the one instance exists as soon as the type is
		/// first touched; the private constructor keeps it the only one in the app domain.
		/// </summary>
		private static readonly MasterBoardManager instance;
		/// <summary>
		/// Guards connectedBoards and is handed out as SyncRoot, so client code holding it blocks
		/// device refreshes on the message thread.
		/// </summary>
		private readonly object lockObj = new object();
		private IList connectedBoards;
		private bool isMessageFilteringEnabled;
		private IntPtr windowHandle;
		private System.Windows.Forms.Form messageFilterForm;
		private MessageFilter messageFilter;
		/// <summary>
		/// Keyed by the remoting object URI, so adding the same listener twice replaces the entry
		/// instead of notifying it twice.
		/// </summary>
		private IDictionary listeners;
		private bool enabled;
		private bool autoOpen;
        
		private bool disposed;

		#endregion

		static MasterBoardManager()
		{
			instance = new MasterBoardManager();
		}

		private MasterBoardManager()
		{
			this.connectedBoards = new System.Collections.ArrayList();
			this.listeners = new System.Collections.Hashtable();
			this.windowHandle = IntPtr.Zero;

			this.messageFilter = new MessageFilter();
			// Device change messages only reach RefreshDeviceList while IsMessageFilteringEnabled
			// is true; the handler checks it on every message.
			this.messageFilter.DevicesChanged += new EventHandler(this.DeviceConfigurationChanged);

			this.autoOpen = SibConfiguration.AutoOpenMasterBoards;
		}

		#region MasterBoardManager events

		/// <summary>
		/// Occurs when an <see cref="MasterBoard"/> has been connected to the computer.
		/// </summary>
		public event MasterBoardChangedDelegate MasterBoardConnected;

		/// <summary>
		/// Occurs when an MasterBoard has been disconnected from the computer.
		/// </summary>
		public event MasterBoardChangedDelegate MasterBoardDisconnected;
		#endregion
        
		/// <summary>
		/// Represents the object that is used synchronize access requests to the server.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If a client's intention is to modify the properties of <b>SibServer</b>, 
		/// <see cref="MasterBoard"/> or <see cref="Transaction"/> instances created from this server
		/// , then client must acquire the <see cref="SyncRoot"/> through <code>Monitor.Enter</code> before
		/// changing the server's properties or calling methods of this server, <see cref="MasterBoard"/>
		/// instances or <see cref="Transaction"/> instances created from this server.  Once it 
		/// is determined that the client's modifications are complete, the client should call
		/// <code>Monitor.Exit</code> passing in <see cref="SyncRoot"/>.
		/// </para>
		/// </remarks>
		public object SyncRoot
		{
			get 
			{
				return this.lockObj;
			}
		}

		#region IMasterBoardManager Members

		void IMasterBoardManager.AddListener(MasterBoardManagerListener listener)
		{
			if (listener == null)
			{
				throw new System.ArgumentNullException("listener");
			}

			lock (this.listeners.SyncRoot)
			{
				this.listeners[RemotingServices.GetObjectUri(listener)] = listener;
			}
		}

		void IMasterBoardManager.RemoveListener(MasterBoardManagerListener listener)
		{
			if (listener == null)
			{
				throw new System.ArgumentNullException("listener");
			}

			lock (this.listeners.SyncRoot)
			{
				this.listeners.Remove(RemotingServices.GetObjectUri(listener));
			}
		}
		/// <summary>
		/// Provides an array of references to the master boards that are currently connected to the system.
		/// </summary>
		/// <returns>An array of references to the master boards connected to the system.</returns>
		IMasterBoard[] IMasterBoardManager.GetConnectedMasterBoards()
		{
			this.CheckDisposed();
			lock (this.lockObj)
			{
				IMasterBoard[] mbArray = new IMasterBoard[connectedBoards.Count];
				this.connectedBoards.CopyTo(mbArray, 0);

				return mbArray;
			}
		}

		#endregion
        
		/// <summary>
		/// Provides an array of references to the master boards that are currently connected to the system.
		/// </summary>
		/// <returns>An array of references to the master boards connected to the system.</returns>
		public MasterBoard[] GetConnectedMasterBoards()
		{
			this.CheckDisposed();
			lock (this.lockObj)
			{
				MasterBoard[] mbArray = new MasterBoard[connectedBoards.Count];

				this.connectedBoards.CopyTo(mbArray, 0);

				return mbArray;
			}
		}

		/// <summary>
		/// Provides a reference to a <code>MasterBoardManager</code> singleton instance.
		/// </summary>
		public static MasterBoardManager Instance
		{
			get
			{
				return MasterBoardManager.instance;
			}
		}

		/// <summary>
		/// Provides the version number of the SIB Server Library.
		/// </summary>
		public Version ServerVersion
		{
			get
			{
				return Assembly.GetAssembly(typeof(MasterBoardManager)).GetName().Version;
			}
		}

		/// <summary>
		/// Reports all the FTDI device nodes as string report
		/// </summary>
		public string ReportFtdiDeviceNodes()
		{
			return Ft2232DeviceEnumerator.ReportFtdiDeviceNodes();
		}

		/// <summary>
		/// Provides the version number of the currently used FTDI library.
		/// </summary>
		public Version FtdiLibraryVersion
		{
			get
			{
				uint nVersion;

				Status status = FTD2XXNative.FT_GetLibraryVersion(out nVersion);
				if (status != Status.Ok)
				{
					return new Version();
				}

				// The packed version keeps one byte per part: 0x00030204 gives major 3, minor 2,
				// build 4. Anything above bit 23 is dropped.
				return new System.Version(
					((int)nVersion >> 16) & 0xFF,
					((int)nVersion >> 8) & 0xFF,
					((int)nVersion >> 0) & 0xFF);
			}
		}

		/// <summary>
		/// Provides the version number of the currently used FTDI driver.
		/// </summary>
		/// <remarks>
		/// This function returns an empty <see cref="Version"/> instance if not master board is open.
		/// </remarks>
		public Version FtdiDriverVersion
		{
			get
			{
				uint nVersion;
				// The driver version can only be read through an open handle, so the first open
				// board lends its port A handle.
				IntPtr hAny = IntPtr.Zero;

				// Try to get a valid handle
				lock (this.lockObj)
				{
					foreach (MasterBoard mb in this.connectedBoards)
					{
						if (mb.IsOpen)
						{
							hAny = mb.HandlePortA;
							break;
						}
					}	
				}

				// If there is no valid handle currently return empty version
				if (hAny == IntPtr.Zero)
				{
					return new Version();
				}

				// Read driver version
				Status status = FTD2XXNative.FT_GetDriverVersion(hAny, out nVersion);
				if (status != Status.Ok)
				{
					return new Version();
				}

				return new System.Version(
					((int)nVersion >> 16) & 0xFF,
					((int)nVersion >> 8) & 0xFF,
					((int)nVersion >> 0) & 0xFF);
			}
		}

		/// <summary>
		/// Enables/disables ongoing device detection.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Disabling will stop the server from processing any windows messages and close all possibly open
		/// master boards.
		/// </para>
		/// <para>
		/// Enabling will trigger the server to recreate the device list.
		/// </para>		
		/// </remarks>
		public bool Enabled
		{
			get 
			{
				this.CheckDisposed();
				return this.enabled;
			}
			set
			{
				this.CheckDisposed();
				// Only a real change acts; setting the same value again does not rebuild the list
				// or close boards.
				if (!this.enabled && value)
				{
					this.enabled = true;
					// Set enabled before rebuilding, because RecreateDeviceList returns at once
					// while enabled is false.
					this.RecreateDeviceList();
				}
				else if (this.enabled && !value)
				{
					this.enabled = false;
					this.CloseMasterBoards();
				}
			}
		}

		/// <summary>
		/// Enables/disables automatically opening master boards as soon as connected.
		/// </summary>
		public bool AutoOpen
		{
			get { return this.autoOpen; }
			set { this.autoOpen = value; }
		}

		/// <summary>
		/// Gets/sets the <see cref="IntPtr"/> representing the window handle for detecting 
		/// hardware changes.
		/// </summary>
		public IntPtr WindowHandle
		{
			get 
			{
				this.CheckDisposed();
				return windowHandle;
			}
			set 
			{
				this.CheckDisposed();
				// While filtering is off only the handle is stored; the IsMessageFilteringEnabled
				// setter attaches it later.
				if (this.isMessageFilteringEnabled)
				{
					if (this.messageFilter.Handle != IntPtr.Zero)
					{
						// The filter holds one window at a time, so the old handle is released
						// before a new one is assigned; zero just detaches.
						this.messageFilter.ReleaseHandle();
					}
					if (value != IntPtr.Zero)
					{
						this.messageFilter.AssignHandle(value);
					}
				}

				this.windowHandle = value;
			}
		}

		public bool IsMessageFilteringEnabled
		{
			get 
			{
				this.CheckDisposed();
				return this.isMessageFilteringEnabled;
			}
			set 
			{
				this.CheckDisposed();
				// Turning filtering on without a window handle attaches nothing, and detection
				// waits until WindowHandle is set.
				if (!this.isMessageFilteringEnabled && value)
				{
					// filtering is being turned on
					if (this.windowHandle != IntPtr.Zero)
					{
						this.messageFilter.AssignHandle(this.windowHandle);
					}
				}
				else if (this.isMessageFilteringEnabled && !value)
				{
					// filtering is being turned off
					if (this.messageFilter.Handle != IntPtr.Zero)
					{
						this.messageFilter.ReleaseHandle();
					}
				}

				this.isMessageFilteringEnabled = value;
			}
		}

		public bool IsMessageLoopRunning
		{
			get 
			{
				// Tells only whether a form exists, not whether its thread has reached
				// Application.Run yet.
				return this.messageFilterForm != null;
			}
		}

		public void CreateMessageLoop()
		{	
			this.CheckDisposed();
			if (this.IsMessageLoopRunning)
			{
				throw new InvalidOperationException("There is already a message loop running.");
			}

			Thread messageFilterThread = new Thread(new ThreadStart(this.MessageFilterThreadProc));
			// Background thread, so an open message loop does not keep the process alive at exit.
			messageFilterThread.IsBackground = true;
			messageFilterThread.Start();
		}

		private void MessageFilterThreadProc()
		{
			// Created on the new thread so the window and its messages belong to that thread's
			// loop.
			this.messageFilterForm = new System.Windows.Forms.Form();
			using (this.messageFilterForm)
			{
				// Going through the property assigns the handle to the filter when filtering is
				// already on.
				this.WindowHandle = this.messageFilterForm.Handle;
				// Runs without a main form; it ends only through Application.ExitThread called on
				// this thread.
				System.Windows.Forms.Application.Run();
			}
		}

		public void CloseMessageLoop()
		{	
			this.CheckDisposed();
			if (!this.IsMessageLoopRunning)
			{
				throw new InvalidOperationException("There is no message loop running.");
			}

			// Detach the filter before the window goes away so no device messages arrive for a
			// destroyed handle.
			this.IsMessageFilteringEnabled = false;
			// ExitThread has to run on the loop's own thread, hence the Invoke onto the form.
			this.messageFilterForm.Invoke(new System.Windows.Forms.MethodInvoker(this.ShutdownMessageFilterThread));
			this.messageFilterForm = null;
			this.WindowHandle = IntPtr.Zero;
		}

		private void ShutdownMessageFilterThread()
		{
			System.Windows.Forms.Application.ExitThread();
		}

		private void DeviceConfigurationChanged(object sender, EventArgs args)
		{
			if (this.IsMessageFilteringEnabled)
			{
				this.RefreshDeviceList();
			}
		}

		public void RefreshDeviceList()
		{
			this.CheckDisposed();
			// Detection disabled: the current list is left as it is.
			if (!this.enabled)
			{
				return;
			}

			lock (this.lockObj)
			{
				Ft2232Device[] devices;
				// Boards seen before are moved out of this copy as they are found again; what is
				// left over was unplugged.
				IList oldBoardList = new ArrayList(this.connectedBoards);

				try
				{
					devices = Ft2232DeviceEnumerator.GetConnectedDevices();
				}
				catch
				{
					// On enumeration failure the current list is left as it is.
					return;
				}

				connectedBoards.Clear();

				foreach (var device in devices)
				{
					if (MasterBoardManager.IsSibDevice(device))
					{
						// This device has not been connected before.  Create a MasterBoard instance for it.
						// We will automatically open the device, it it is configured to do so.
						int index = MasterBoardManager.IndexOf(oldBoardList, device.SerialNumber);
						// Boards are matched by serial number, so a board with a new serial number
						// counts as a removal and a new connection.
						if (index == -1)
						{
							CreateMasterBoard(device);
						}
						else
						{
							MasterBoard board = (MasterBoard)oldBoardList[index];
							// This MasterBoard should be already opened so try to reopen it now.
							//  Note that IsOpen only tests the internal state of the instance.  MasterBoard.Open()
							// tests whether open() actually succeeds.
							if (this.autoOpen && !board.IsOpen)
							{
								try
								{
									board.Open();
									board.ResetAsync();
								}
								catch
								{
									// the board stays listed and is tried again on the next refresh
								}
							}
							// Remove the boards we have taken care of so we can track the
							// boards we need to remove.
							oldBoardList.RemoveAt(index);
							// A board found again keeps its instance and no connected event is
							// raised for it.
							this.connectedBoards.Add(board);
						}
					}
				}

				// Close all MasterBoards that weren't accounted for above.  These should be
				// the MasterBoards that were disconnected.
				foreach (MasterBoard board in oldBoardList)
				{
					CloseMasterBoard(board);
				}

			}
		}

		public void RecreateDeviceList()
		{
			this.CheckDisposed();

			if (!this.enabled)
			{
				return;
			}

			lock (this.lockObj)
			{
				// This method is invoked to create a new list of connected MasterBoard instances.
				// Note that we should NOT RefreshDeviceList() here because we don't
				// want to compare the FT_DEVICE_LIST against the new list of
				// MasterBoard instances.  This is definitely necessary
				// because this can be called to notify us that hardware has
				// been added.  If it has, comparing against our current hardware
				// list will not find the new hardware.

				// close any previously connected master boards
				this.CloseMasterBoards();

				Ft2232Device[] devices;

				try
				{
					devices = Ft2232DeviceEnumerator.GetConnectedDevices();
				}
				catch
				{
					return;
				}

				foreach(var device in devices)
				{
					if (MasterBoardManager.IsSibDevice(device))
					{
						CreateMasterBoard(device);
					}
				}
			}
		}

		private void CreateMasterBoard(Ft2232Device device)
		{
			// If this is calling this function before the lock has been
			// established, then add the lock.  The lock is recursive, so
			// it will not lock again if it has already been locked.
			lock (this.lockObj)
			{
				try
				{					
                    // A board still carrying the stock FTDI identity gets the SIB identity written
                    // to its EEPROM, but without a port cycle it keeps the old identity until
                    // replugged. It is then added as a board right away, even when IsSibDevice did
                    // not accept it.
                    if (device.VendorId == 0x0403 && device.ProductId == 0x6010)
                    {
                        // first create the data structure for the eeprom
                        Ft2232EepromData data = new Ft2232EepromData();

                        // configure the data for the new eeprom
                        data.VendorId = 0x058B;
                        data.ProductId = 0x002D;
                        data.Manufacturer = "Pelrebex Technologies";
                        data.ManufacturerId = "IF";
                        data.Description = "SIB V2.0";

                        // programm the update
                        ProgramUsbEeprom(device, data, false); // do not cycle the device afterwards										
					}

					MasterBoard mb = new MasterBoard(device);
					if (this.autoOpen)
					{
						mb.Open();
						// If the device is using a FT232, this call to FT_SetResetPipeRetryCount will fail
						// with a FT_INVALID_PARAMETER return code.  We must ignore the return value of this function.
						mb.ResetAsync();
					}
					this.connectedBoards.Add(mb);
					this.FireMasterBoardConnected(this, new MasterBoardChangedEventArgs(mb));
				}
				catch
				{
					// it is a probably a device being detected before being closed so just
					// ignore the error
				}
			}
		}

		/// <returns><code>true</code> if this appears to be a master board device.</returns>
		private static bool IsSibDevice(Ft2232Device device)
		{			
			// Clearly this check can always be circumvented by any device that declares this string 
			// in its description, but I see no other way of detecting a master board device 
			// from an FTD2XX_NET.
            return string.Equals(device.Description, "SIB V2.0") || string.Equals(device.Description, "DAS JTAG over USB Uwlink");
		}

		private void CloseMasterBoards()
		{
			lock (this.lockObj)
			{
				// Walk backwards so RemoveAt does not shift the entries still to visit.
				for (int i = this.connectedBoards.Count - 1; i >= 0; i--)
				{
					MasterBoard mb = (MasterBoard)this.connectedBoards[i];
					// Take the board out before disposing, so handlers of the disconnect event
					// never see it in the list.
					this.connectedBoards.RemoveAt(i);
					this.CloseMasterBoard(mb);
				}
			}
		}

		private void CloseMasterBoard(MasterBoard masterBoard)
		{
			// Disposed before the event, so listeners always receive a closed board.
			((IDisposable)masterBoard).Dispose();
			this.FireMasterBoardDisconnected(this, new MasterBoardChangedEventArgs(masterBoard));
		}

		/// <summary>
		/// Returns the devices that are currently connected.
		/// </summary>
		public Ft2232Device[] ListConnectedDevices()
		{
		    return Ft2232DeviceEnumerator.GetConnectedDevices();
		}

		/// <summary>
		/// Writes the eeprom content for a device.
		/// </summary>
		public bool ProgramUsbEeprom(Ft2232Device device, Ft2232EepromData data)
		{
			return ProgramUsbEeprom(device, data, true);
		}

		/// <summary>
		/// Writes the eeprom content for a device, and optionally cycles the device (using a USB hub, via software) causing
		/// changes to the eeprom to take place.
		/// </summary>
		public bool ProgramUsbEeprom(Ft2232Device device, Ft2232EepromData data, bool cycleDevice)
		{
			if (device == null)
			{
				throw new System.ArgumentNullException("device");
			}

			// Reads data before the null check below, so a null data argument fails here.
			FTD2XXNative.FT_PROGRAM_DATA programData = data.ToProgramData();
			// The handle may belong to an open MasterBoard's port B; such a handle is left open
			// below, on failure and on success.
			IntPtr handle = this.GetHandle(device);

			if (handle == IntPtr.Zero)
			{
				return false;
			}

			if (FTD2XXNative.FT_EE_Program(handle, ref programData) != Status.Ok)
			{
				this.CloseEepromHandle(handle);
				return false;
			}

			if (cycleDevice)
			{
				// The cycle makes the device enumerate again so the new EEPROM content takes
				// effect, and it fires a device change.
				FTD2XXNative.FT_CyclePort(handle);
			}

			this.CloseEepromHandle(handle);

			return true;
		}

        public bool EraseUsbEeprom(Ft2232Device device)
        {
            return EraseUsbEeprom(device, true);
        }

		public bool EraseUsbEeprom(Ft2232Device device, bool cycleDevice)
		{
			if (device == null)
			{
				throw new System.ArgumentNullException("device");
			}

			IntPtr handle = this.GetHandle(device);
			if (handle == IntPtr.Zero)
			{
				return false;
			}

			if (FTD2XXNative.FT_EraseEE(handle) != Status.Ok)
			{
				this.CloseEepromHandle(handle);
				return false;
			}

			if (cycleDevice)
			{
			    FTD2XXNative.FT_CyclePort(handle);
			}

            this.CloseEepromHandle(handle);
            return true;
		}

		private IntPtr GetHandle(Ft2232Device device)
		{
			IntPtr handle = IntPtr.Zero;

			// A device without a serial number can only be opened by the location of port B; an
			// open failure leaves the handle zero.
			if (device.SerialNumber.Length == 0)
			{
				if (FTD2XXNative.FT_OpenEx(
					(uint)device.LocationIdPortB,
					FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_LOCATION,
					out handle) != Status.Ok)
				{
				}
			}
			else
			{
				lock (this.lockObj)
				{
					int index = MasterBoardManager.IndexOf(this.connectedBoards, device.SerialNumber);
					if (index != -1 && ((MasterBoard)this.connectedBoards[index]).IsOpen)
					{
						// An open board's own port B handle is reused, since opening the port a
						// second time would fail.
						handle = ((MasterBoard)this.connectedBoards[index]).HandlePortB;
					}
					else
					{
						// Port B is opened by the serial number plus "B"; on failure the handle is
						// left zero, and callers check for that.
						FTD2XXNative.FT_OpenEx(
							device.SerialNumber + "B",
							FTD2XXNative.FT_OpenExFlags.FT_OPEN_BY_SERIAL_NUMBER,
							out handle);
					}
				}
			}
			return handle;
		}

		private void CloseEepromHandle(IntPtr handle)
		{
			lock (this.lockObj)
			{
				foreach (MasterBoard mb in this.connectedBoards)
				{
					if (mb.IsOpen && mb.HandlePortB == handle)
					{
						return;
					}
				}
			}
			FTD2XXNative.FT_Close(handle);
		}

		private void FireMasterBoardConnected(object sender, MasterBoardChangedEventArgs args)
		{	
			// The first method fires the event for all local subscribers.
			// The second method fires the event for all remote subscribers.
			// At the same time, it is possible that if a remote subscriber is running in the same app domain
			// as us that it will be notified through the local event handler.  In this scenario, it
			// would be notified twice, because it seems there is no obvious way of detecting if
			// the remote handler is also in our app domain.
			MasterBoardChangedDelegate localHandlers = this.MasterBoardConnected;
			if (localHandlers != null)
			{
				localHandlers(sender, args);
			}

			// Remote listeners are called by a method name on the listener object, so the method
			// needs this exact name there.
			this.CreateAndQueueEventDelegate(
				typeof(MasterBoardChangedDelegate), 
				"FireMasterBoardConnected", 
				sender, 
				args);
		}

		private void FireMasterBoardDisconnected(object sender, MasterBoardChangedEventArgs args)
		{
			MasterBoardChangedDelegate localHandlers = this.MasterBoardDisconnected;
			if (localHandlers != null)
			{
				localHandlers(sender, args);
			}

			this.CreateAndQueueEventDelegate(
				typeof(MasterBoardChangedDelegate), 
				"FireMasterBoardDisconnected", 
				sender, 
				args);
		}

		private void CreateAndQueueEventDelegate(Type type, string method, object sender, EventArgs args)
		{
			System.Threading.WaitCallback queueWorkItemDelegate = new WaitCallback(this.NotifyClientCallback);
			lock (this.listeners.SyncRoot)
			{		
				foreach (DictionaryEntry entry in this.listeners)
				{
					// With false as the last argument, a listener without this method gives a null
					// handler; NotifyClientCallback then fails on it and removes that listener.
					Delegate handler = Delegate.CreateDelegate(
						type, entry.Value, method, false);
					EventData msg = new EventData(
						sender, 
						(MarshalByRefObject)entry.Value, 
						handler, 
						args);
					try
					{	// For some reason, if the listener has been garbage collected,
						// this call won't throw an exception.  However, it is safe to 
						// put it in a try...catch block anyway
						ThreadPool.QueueUserWorkItem(queueWorkItemDelegate, msg);
					}
					catch
					{
					}
				}
			}
		}

		private void NotifyClientCallback(object state)
		{
			EventData eventData = (EventData)state;

			try
			{
				eventData.Handler.DynamicInvoke(new object[] {eventData.Sender, eventData.Args});
			}
			catch
			{
				// notify only transmits the event one time, so exceptions
				// here indicate that the client has died or timed-out the lease
				// of the MasterBoardManager.  We don't need to notify it again.
				// Remove the client.
				lock (this.listeners.SyncRoot)
				{
					// A failed delivery removes the listener for good; it has to call AddListener
					// again to get events.
					this.listeners.Remove(RemotingServices.GetObjectUri(eventData.Target));
				}
			}
		}		

		#region IDisposable implementation and related methods/properties

		public bool Disposed
		{
			get { return this.disposed; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{			
			// Shutdown runs only once, and every public entry checks for it afterward.
			if (!this.disposed)
			{	
				// Clean up unmanaged resources
				this.IsMessageFilteringEnabled = false;
				this.WindowHandle = IntPtr.Zero;
				if (this.IsMessageLoopRunning)
				{
					this.CloseMessageLoop();
				}

				// Listeners still hear about the closed boards, since they are cleared only after
				// this.
				this.CloseMasterBoards();
				
				// Remove listeners
				this.listeners.Clear();

				// Mark class as disposed
				this.disposed = true;
			}
		}

		~MasterBoardManager()
		{
			// Runs the same shutdown from the finalizer thread, including Invoke on the message
			// form.
			Dispose(false);
		}

		#endregion

		public override object InitializeLifetimeService()
		{
			// A null lease keeps the singleton alive for as long as the app domain, with no
			// remoting lease timing out.
			return null;
		}

		private void CheckDisposed()
		{
			if (this.disposed)
			{
				throw new System.ObjectDisposedException("MasterBoardManager");
			}
		}

		private static int IndexOf(IList list, string sn)
		{
			for (int i = 0; i < list.Count; i++)
			{
				MasterBoard mb = (MasterBoard)list[i];
				// Ordinal comparison; a null serial number matches only a board whose serial
				// number is also null.
				if (string.Equals(sn, mb.SerialNumber))
				{
					return i;
				}
			}

			return -1;
		}
	}

	#endregion
}
