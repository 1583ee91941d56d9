/*
 * Acts as the abstract base for a hardware device that sits on one port of a master board and is
 * exposed to remote clients as a remoting object. Public EEPROM, voltage, GPIO and I2C operations
 * follow the same steps. Each validates its arguments, checks the disposed flag, wraps the request
 * in a Command and passes it to Execute. Execute turns the command into request frames and tags
 * non-standard frames with the master board port byte. It then either queries the connected master
 * board at once with the configured timeout, or enqueues the command on a transaction and returns
 * null. Subclasses supply the raw I/O, the firmware and FPGA images, and the voltage primitives.
 * Voltage changes fire a local event and are also pushed on pool threads to remote listeners keyed
 * by object URI.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Xml.Serialization;
using IxviTec.Client;
using IxviTec.Client.Eeprom;
using IxviTec.Client.Event;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using IxviTec.Server.Scripting;
using IxviTec.Server.Util;

namespace IxviTec.Server
{
    /// <summary>
    /// Deriving from MarshalByRefObject means remote callers work through a proxy to the one
    /// server-side instance. Its remoting lease is sponsored in InitializeLifetimeService, and it
    /// implements IDevice so listeners can be added and removed through that interface.
    /// </summary>
    public abstract class DeviceBase : MarshalByRefObject, IDevice, IDisposable
    {
        /* -- BEGIN property accessor members -- */
        private MasterBoard connectedTo;
        /// <summary>
        /// Selects which side of the master board this device uses. GetAbsolutGpioPort reads it to
        /// map X/Y/Z to concrete ports, and AdjustRequestFrame appends it as one byte to
        /// non-standard request frames.
        /// </summary>
        private MasterBoardPort masterBoardPort;
        /// <summary>
        /// Local copy of the EEPROM tags. The constructor creates it once; afterwards it is only
        /// updated in place through UpdateFromTemplate, so the read-only wrapper handed out by
        /// EepromContent keeps reflecting it. All voltage source lookups and membership checks run
        /// against this object.
        /// </summary>
        private EepromContent eepromContent;
        /// <summary>
        /// Board identifier passed into every EepromWriteCommand and EepromReadCommand. It starts
        /// as an empty string until the internal setter assigns it.
        /// </summary>
        private string boardId;
        /// <summary>
        /// Timeout used by Execute for immediate queries. It stays 0 until the Timeout setter
        /// changes it, and the setter also accepts -1 as the infinite value.
        /// </summary>
        private int timeout;
        /// <summary>
        /// Registered remote listeners, keyed by their remoting object URI. Reads and writes are
        /// done under the table's SyncRoot lock, because pool-thread callbacks may remove entries
        /// while other threads add or enumerate.
        /// </summary>
        private IDictionary listeners;
        /// <summary>
        /// Set by Dispose(bool) and checked by CheckDisposed. Once true, guarded members throw
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Script dispatcher constructed with this device; ExecuteScriptCommand and
        /// HandlesScriptCommand forward to it.
        /// </summary>
        private CommandEngine scriptingEngine;
        /* -- END property accessor members -- */

        protected DeviceBase() {
            // Created once here and never reassigned. Set_EepromContent and WriteEepromTags fill
            // it later by updating this same object.
            this.eepromContent = new EepromContent();
            this.boardId = "";
            this.listeners = new Hashtable();
            this.scriptingEngine = new CommandEngine(this);
        }

        /// <summary>
        /// Read-only to clients; only server code can attach a board through Set_ConnectedTo.
        /// </summary>
        public IMasterBoard ConnectedTo {
            get { return this.connectedTo; }
        }

        /// <summary>
        /// Every Query overload dereferences this field without a null check, so it must be set
        /// before any command is executed.
        /// </summary>
        internal void Set_ConnectedTo(MasterBoard value) {
            this.connectedTo = value;
        }

        /// <summary>
        /// Public view of the port; it changes only through Set_MasterBoardPort.
        /// </summary>
        public MasterBoardPort MasterBoardPort {
            get { return this.masterBoardPort; }
        }

        /// <summary>
        /// Changing this value changes both how GPIO ports X/Y/Z resolve and which byte
        /// AdjustRequestFrame appends to later frames.
        /// </summary>
        internal void Set_MasterBoardPort(MasterBoardPort value) {
            this.masterBoardPort = value;
        }

        /// <summary>
        /// Accepts zero, any positive value, or -1; for example -1 is stored while -5 throws
        /// ArgumentOutOfRangeException. The getter works even after disposal, but the setter calls
        /// CheckDisposed first.
        /// </summary>
        public int Timeout {
            get { return this.timeout; }
            set {
                CheckDisposed();
                if (value < 0 && value != -1) {
                    throw new ArgumentOutOfRangeException("value", value,
                                                          "The value is negative, and is not equal to Infinite.");
                }
                this.timeout = value;
            }
        }

        public abstract int FpgaVersion { get; }

        public abstract byte[] GetFpgaProgram(MasterBoardType type);

        public abstract int FirmwareVersion { get; }

        public abstract byte[] GetFirmwareProgram(MasterBoardType type);

        [CommandScripting("Reset")]
        public abstract void Reset();

        protected internal abstract void Initialize();

        /// <summary>
        /// Both whole-buffer overloads share the script name IO:Write. The offset/count overloads
        /// below carry no scripting attribute.
        /// </summary>
        [CommandScripting("IO:Write")]
        public abstract void Write(byte[] buffer);

        [CommandScripting("IO:Write")]
        public abstract void Write(byte[] buffer, ITransaction transaction);

        public abstract void Write(byte[] buffer, int offset, int count);

        public abstract void Write(byte[] buffer, int offset, int count, ITransaction transaction);

        [CommandScripting("IO:Read")]
        public abstract byte[] Read(int count);

        /// <summary>
        /// The transaction variant returns nothing, matching the pattern elsewhere in this class,
        /// where queued commands give no immediate result.
        /// </summary>
        [CommandScripting("IO:Read")]
        public abstract void Read(int count, ITransaction transaction);

        /// <summary>
        /// Defaults to the runtime type name of the concrete subclass, so a subclass named Foo
        /// reports "Foo" unless it overrides this.
        /// </summary>
        public virtual string FriendlyName {
            get { return GetType().Name; }
        }

        /// <summary>
        /// GetType() resolves to the concrete subclass, so this reports the plugin assembly that
        /// defines the device, not the assembly containing DeviceBase.
        /// </summary>
        public AssemblyName PluginAssemblyInformation {
            get {
                Assembly assembly = Assembly.GetAssembly(GetType());
                return assembly.GetName();
            }
        }

        /// <summary>
        /// Lock object exposed to subclasses through LockObj. Listener bookkeeping in this class
        /// locks listeners.SyncRoot instead.
        /// </summary>
        private readonly object lockObj = new object();

        protected object LockObj {
            get { return this.lockObj; }
        }

        /// <summary>
        /// Set the windows ID of the usb device the board is connected to.
        /// </summary>
        internal string BoardId {
            get { return this.boardId; }

            set { this.boardId = value; }
        }

        /// <summary>
        /// Stores the listener under its remoting URI. Adding the same listener twice overwrites
        /// the entry, so it is not notified twice.
        /// </summary>
        void IDevice.AddListener(DeviceListener listener) {
            if (listener == null)
                throw new ArgumentNullException("listener");

            lock (this.listeners.SyncRoot) {
                this.listeners[RemotingServices.GetObjectUri(listener)] = listener;
            }
        }

        /// <summary>
        /// Removes by URI; Hashtable.Remove does nothing when the key is absent, so removing an
        /// unknown listener is not an error.
        /// </summary>
        void IDevice.RemoveListener(DeviceListener listener) {
            if (listener == null)
                throw new ArgumentNullException("listener");

            lock (this.listeners.SyncRoot) {
                this.listeners.Remove(RemotingServices.GetObjectUri(listener));
            }
        }

        /// <summary>
        /// Returns the Hashtable's live Values view rather than a copy, so it reflects later adds
        /// and removals.
        /// </summary>
        protected ICollection Listeners {
            get { return this.listeners.Values; }
        }

        /// <summary>
        /// Encodes the complete tag set with TlvUtility and writes it as one command starting at
        /// EEPROM address 0. The local copy is updated only after Execute returns, so if the device
        /// write throws, the local tags stay as they were.
        /// </summary>
        public void WriteEepromTags(EepromContent value) {
            CheckDisposed();

            if (value == null) {
                throw new ArgumentNullException("value");
            }

            byte[] buffer = Util.TlvUtility.Encode(value);

            // send to device
            try {
                // This call goes straight to Execute. It therefore bypasses WriteEeprom's address
                // rule, which rejects every address up to and including 0x4000.
                this.Execute(new EepromWriteCommand(this.boardId, 0x0000, buffer, 0, buffer.Length));
            } catch {
                throw;
            }

            // update local copy
            this.eepromContent.UpdateFromTemplate(value);
        }

        /// <summary>
        /// Hands out the read-only wrapper of the internal copy, so callers see later updates but
        /// cannot edit the tags directly.
        /// </summary>
        public EepromContent EepromContent {
            get { return this.eepromContent.ReadOnlyWrapper; }
        }

        /// <summary>
        /// Refreshes only the local copy from a template and sends nothing to the device, unlike
        /// WriteEepromTags.
        /// </summary>
        internal void Set_EepromContent(EepromContent value) {
            this.eepromContent.UpdateFromTemplate(value);
        }

        /// <summary>
        /// Synchronous write into the EEPROM area above the tag region. The command result is
        /// discarded, and offset/count select a slice of the buffer.
        /// </summary>
        protected void WriteEeprom(int address, byte[] buffer, int offset, int count) {
            CheckDisposed();

            // Valid addresses are 0x4001 through 0xffff; for example 0x4000 and 0x10000 both
            // throw, while 0x4001 passes.
            if (address <= 0x4000 || address > 0xffff)
                throw new ArgumentException("Invalid address.", "address");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw new ArgumentException("Offset is negative.", "offset");
            if (count < 0)
                throw new ArgumentException("Count is negative.", "count");
            // For example, a 10-byte buffer with offset 8 and count 3 needs 11 bytes and is
            // rejected.
            if (buffer.Length < offset + count)
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");

            this.Execute(new EepromWriteCommand(this.boardId, address, buffer, offset, count));
        }

        /// <summary>
        /// Same checks as the immediate overload plus a non-null transaction. The write is only
        /// enqueued, so it reaches the device when the transaction runs.
        /// </summary>
        protected void WriteEeprom(int address, byte[] buffer, int offset, int count, ITransaction transaction) {
            CheckDisposed();

            if (address <= 0x4000 || address > 0xffff)
                throw new ArgumentException("Invalid address.", "address");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                throw new ArgumentException("Offset is negative.", "offset");
            if (count < 0)
                throw new ArgumentException("Count is negative.", "count");
            if (buffer.Length < offset + count)
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            this.Execute(new EepromWriteCommand(this.boardId, address, buffer, offset, count), transaction);
        }

        /// <summary>
        /// Reads allow the full range 0 through 0xffff, including the tag region that WriteEeprom
        /// refuses. The result object is cast to a byte array.
        /// </summary>
        protected byte[] ReadEeprom(int address, int count) {
            CheckDisposed();

            if (address < 0 || address > 0xffff)
                throw new ArgumentException("Invalid address.", "address");
            if (count < 0)
                throw new ArgumentException("Count is negative.", "count");

            return (byte[]) this.Execute(new EepromReadCommand(this.boardId, address, count));
        }

        /// <summary>
        /// Queued form of ReadEeprom: nothing is returned here, because Execute returns null on the
        /// transaction path.
        /// </summary>
        protected void ReadEeprom(int address, int count, ITransaction transaction) {
            CheckDisposed();

            if (address < 0 || address > 0xffff)
                throw new ArgumentException("Invalid address.", "address");
            if (count < 0)
                throw new ArgumentException("Count is negative.", "count");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            this.Execute(new EepromReadCommand(this.boardId, address, count), transaction);
        }

        #region Voltage
        //--------------------------------------------------------------------------
        //
        //  Voltage-specific Methods
        //
        //--------------------------------------------------------------------------

        [CommandScripting("Voltage:Enable")]
        [Obsolete("Use SetVoltageSourceEnabled instead.")]
        public void EnableVoltageSource(int voltageSourceId) {
            // Resolves the id against the local EEPROM copy's voltage sources; an id with no entry
            // raises ArgumentException rather than reaching the device.
            VoltageSourceEntry voltageSource = this.eepromContent.VoltageSources.FindById(voltageSourceId);
            if (voltageSource == null) {
                throw new ArgumentException("Voltage Source Entry not found.", "voltageSourceId");
            }
            this.EnableVoltageSource(voltageSource);
        }

        [Obsolete("Use SetVoltageSourceEnabled instead.")]
        public void EnableVoltageSource(VoltageSourceEntry voltageSource) {
            // 0xffff is one of the two values SetVoltage accepts even when it lies outside the
            // source's min/max range.
            this.SetVoltage(voltageSource, 0xffff);
        }

        [CommandScripting("Voltage:Disable")]
        [Obsolete("Use SetVoltageSourceEnabled instead.")]
        public void DisableVoltageSource(int voltageSourceId) {
            VoltageSourceEntry voltageSource = this.eepromContent.VoltageSources.FindById(voltageSourceId);
            if (voltageSource == null) {
                throw new ArgumentException("Voltage Source Entry not found.", "voltageSourceId");
            }
            this.DisableVoltageSource(voltageSource);
        }

        [Obsolete("Use SetVoltageSourceEnabled instead.")]
        public void DisableVoltageSource(VoltageSourceEntry voltageSource) {
            // 0 is the other value that SetVoltage accepts regardless of the source's min/max
            // range.
            this.SetVoltage(voltageSource, 0);
        }

        /// <summary>
        /// Enables or disables a voltage source.
        /// </summary>
        /// <param name="voltageSource">The voltage source.</param>
        /// <param name="value"><c>true</c> to enable the voltage source; <c>false</c> to disable the voltage source.</param>
        /// <seealso cref="SetVoltage"/>
        public void SetVoltageSourceEnabled(VoltageSourceEntry voltageSource, bool value) {
            // Maps true to 0xffff and false to 0, so it passes SetVoltage's range check through
            // the same exception as the older Enable/Disable methods.
            this.SetVoltage(voltageSource, value ? 0xffff : 0);
        }

        /// <summary>
        /// Enables or disables a voltage source.
        /// </summary>
        /// <param name="voltageSourceId">The id of the voltage source.</param>
        /// <param name="value"><c>true</c> to enable the voltage source; <c>false</c> to disable the voltage source.</param>
        /// <seealso cref="SetVoltage"/>
        [CommandScripting("Voltage:SetEnabled")]
        public void SetVoltageSourceEnabled(int voltageSourceId, bool value) {
            // Id-based form: the lookup and the unknown-id error happen inside SetVoltage(int,
            // int).
            this.SetVoltage(voltageSourceId, value ? 0xffff : 0);
        }

        [CommandScripting("Voltage:Set")]
        public void SetVoltage(int voltageSourceId, int value) {
            // Looks the id up in the local EEPROM copy before delegating to the entry-based
            // overload, which validates the value and performs the write.
            VoltageSourceEntry voltageSource = this.eepromContent.VoltageSources.FindById(voltageSourceId);
            if (voltageSource == null) {
                throw new ArgumentException("Voltage Source Entry not found.", "voltageSourceId");
            }
            this.SetVoltage(voltageSource, value);
        }

        /// <summary>
        /// Any reading above 0 counts as enabled. The reading comes from GetVoltageCore, whose base
        /// version throws InvalidOperationException unless a subclass overrides it. No disposal
        /// check is made here.
        /// </summary>
        public bool IsVoltageSourceEnabled(VoltageSourceEntry voltageSource) {
            if (voltageSource == null) {
                throw new ArgumentNullException("voltageSource");
            }
            // The entry must belong to this device's EEPROM copy; a VoltageSourceEntry from
            // another device or a detached instance is rejected.
            if (!this.eepromContent.VoltageSources.Contains(voltageSource)) {
                throw new ArgumentException("Unknown voltage source", "voltageSource");
            }

            return this.GetVoltageCore(voltageSource) > 0;
        }

        [CommandScripting("Voltage:IsEnabled")]
        public bool IsVoltageSourceEnabled(int voltageSourceId) {
            VoltageSourceEntry voltageSource = this.eepromContent.VoltageSources.FindById(voltageSourceId);
            if (voltageSource == null) {
                throw new ArgumentException("Voltage Source Entry not found.", "voltageSourceId");
            }
            return this.IsVoltageSourceEnabled(voltageSource);
        }

        /// <summary>
        /// Central voltage setter, which the id-based and enable/disable methods all reach. It
        /// validates the entry and value, calls the subclass's SetVoltageCore, and then notifies
        /// listeners. If SetVoltageCore throws, no VoltageChanged notification is sent.
        /// </summary>
        public void SetVoltage(VoltageSourceEntry voltageSource, int value) {
            CheckDisposed();

            if (voltageSource == null) {
                throw new ArgumentNullException("voltageSource");
            }
            if (!this.eepromContent.VoltageSources.Contains(voltageSource)) {
                throw new ArgumentException("Unknown voltage source", "voltageSource");
            }
            // Out-of-range values pass only if they are 0 or 0xffff. For a source with MinVoltage
            // 1800 and MaxVoltage 3300: 2500 passes, 5000 throws, 0 passes, and 0xffff (65535)
            // passes.
            if (value < voltageSource.MinVoltage ||
                value > voltageSource.MaxVoltage) {
                if (value != 0 && value != 0xffff) {
                    throw new ArgumentOutOfRangeException("value", value, "The voltage value is invalid.");
                }
            }

            this.SetVoltageCore(voltageSource, value);
            // Runs only after SetVoltageCore returns. The local event is raised on the caller's
            // thread, while remote listeners are queued asynchronously.
            this.FireVoltageChanged(this, new VoltageChangedEventArgs(voltageSource, value));
        }

        /// <summary>
        /// Validates the entry like SetVoltage but does not check disposal, then returns whatever
        /// GetVoltageCore reports.
        /// </summary>
        public int GetVoltage(VoltageSourceEntry voltageSource) {
            if (voltageSource == null) {
                throw new ArgumentNullException("voltageSource");
            }
            if (!this.eepromContent.VoltageSources.Contains(voltageSource)) {
                throw new ArgumentException("Unknown voltage source", "voltageSource");
            }

            return this.GetVoltageCore(voltageSource);
        }

        [CommandScripting("Voltage:Get")]
        public int GetVoltage(int voltageSourceId) {
            VoltageSourceEntry voltageSource = this.eepromContent.VoltageSources.FindById(voltageSourceId);
            if (voltageSource == null) {
                throw new ArgumentException("Voltage Source Entry not found.", "voltageSourceId");
            }
            return this.GetVoltage(voltageSource);
        }

        /// <summary>
        /// Raised synchronously from FireVoltageChanged, with this device as sender, each time
        /// SetVoltage succeeds.
        /// </summary>
        public event VoltageChangedDelegate VoltageChanged;

        /// <summary>
        /// Sets the value of a voltage source.
        /// </summary>
        /// <param name="voltageSource">A voltage source entry.</param>
        /// <param name="value">The value in full mV (e.g. 3300 as opposed to 3.3 V)</param>
        protected abstract void SetVoltageCore(VoltageSourceEntry voltageSource, int value);

        /// <summary>
        /// Gets the value of a voltage source.
        /// </summary>
        /// <param name="voltageSource">A voltage source entry.</param>
        /// <exception cref="InvalidOperationException">Get-operation not supported.</exception>
        protected virtual int GetVoltageCore(VoltageSourceEntry voltageSource) {
            // Default for devices that cannot read back a voltage; GetVoltage and
            // IsVoltageSourceEnabled both surface this exception.
            throw new InvalidOperationException();
        }

        #endregion Voltage

        /// <summary>
        /// Forwards to the scripting engine, which received this device in the constructor.
        /// </summary>
        internal string ExecuteScriptCommand(ScriptingCommand command, ITransaction transaction) {
            return this.scriptingEngine.ExecuteCommand(command, transaction);
        }

        /// <summary>
        /// Asks the scripting engine whether it can handle the command, with or without a
        /// transaction parameter as requested.
        /// </summary>
        internal bool HandlesScriptCommand(ScriptingCommand command, bool needsTransactionParam) {
            return this.scriptingEngine.HandlesCommand(command, needsTransactionParam);
        }

        #region GPIO
        [CommandScripting("GPIO:Direction:Read")]
        public int GpioDirectionRead(GpioPort port) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            this.CheckDisposed();

            // Mapping happens after validation, so the logical names X/Y/Z pass IsDefined and are
            // only then replaced by A–F according to MasterBoardPort.
            port = this.GetAbsolutGpioPort(port);

            return (int) this.Execute(new GpioDirectionReadCommand(port), null);
        }

        [CommandScripting("GPIO:Direction:Read")]
        public void GpioDirectionRead(GpioPort port, ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioDirectionReadCommand(port), transaction);
        }

        [CommandScripting("GPIO:Direction:Write")]
        public void GpioDirectionWrite(GpioPort port, int mask, int value) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (mask < 0 || mask > 0xffff) {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (value < 0 || value > 0xffff) {
                throw new ArgumentException("Invalid GPIO value.", "value");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioDirectionWriteCommand(port, mask, value), null);
        }

        [CommandScripting("GPIO:Direction:Write")]
        public void GpioDirectionWrite(GpioPort port, int mask, int value, ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (mask < 0 || mask > 0xffff) {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (value < 0 || value > 0xffff) {
                throw new ArgumentException("Invalid GPIO value.", "value");
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioDirectionWriteCommand(port, mask, value), transaction);
        }

        [CommandScripting("GPIO:Read")]
        public int GpioRead(GpioPort port) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            return (int) this.Execute(new GpioReadCommand(port));
        }

        [CommandScripting("GPIO:Read")]
        public void GpioRead(GpioPort port, ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioReadCommand(port), transaction);
        }

        [CommandScripting("GPIO:Read")]
        public short[] GpioRead(GpioPort port, int baudrate, int count) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 1000000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate,
                                                      "Value cannot be less than one or " + "greater than 1000000.");
            }

            if (count < 0) {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            return
                (short[])
                this.Execute(new GpioReadMetaCommand(port, baudrate, count));
        }

        [CommandScripting("GPIO:Read")]
        public void GpioRead(GpioPort port, int baudrate, int count,
                             ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 1000000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate,
                                                      "Value cannot be less than one or " + "greater than 1000000.");
            }

            if (count < 0) {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioReadMetaCommand(port, baudrate, count), transaction);
        }


        [CommandScripting("GPIO:Write")]
        public void GpioWrite(GpioPort port, int mask, int value) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (mask < 0 || mask > 0xffff) {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (value < 0 || value > 0xffff) {
                throw new ArgumentException("Invalid value.", "value");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioWriteCommand(port, mask, value));
        }

        [CommandScripting("GPIO:Write")]
        public void GpioWrite(GpioPort port, int mask, int value,
                              ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }
            if (mask < 0 || mask > 0xffff) {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (value < 0 || value > 0xffff) {
                throw new ArgumentException("Invalid value.", "value");
            }
            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioWriteCommand(port, mask, value), transaction);
        }

        #region "meta commands"

        [CommandScripting("GPIO:Write")]
        public void GpioWrite(GpioPort port, int baudrate, int mask,
                              short[] dataToWrite) {
            if (dataToWrite == null) {
                throw new ArgumentNullException("dataToWrite");
            }

            this.GpioWrite(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length);
        }

        public void GpioWrite(GpioPort port, int baudrate, int mask,
                              short[] dataToWrite, int offset, int count) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 1000000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or " +
                                                                            "greater than 1000000.");
            }

            if (mask < 0 || mask > 0xffff) {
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

            // For example, a 4-element array with offset 2 and count 3 needs 5 elements and is
            // rejected.
            if (dataToWrite.Length < offset + count) {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioWriteMetaCommand(port, baudrate,
                                                  mask, dataToWrite, offset, count));
        }

        [CommandScripting("GPIO:Write")]
        public void GpioWrite(GpioPort port, int baudrate, int mask,
                              short[] dataToWrite, ITransaction transaction) {
            if (dataToWrite == null) {
                throw new ArgumentNullException("dataToWrite");
            }

            this.GpioWrite(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length, transaction);
        }

        public void GpioWrite(GpioPort port, int baudrate, int mask,
                              short[] dataToWrite, int offset, int count,
                              ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 1000000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or " +
                                                                            "greater than 1000000.");
            }

            if (mask < 0 || mask > 0xffff) {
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

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioWriteMetaCommand(port, baudrate,
                                                  mask, dataToWrite, offset, count), transaction);
        }

        [CommandScripting("GPIO:Query")]
        public short[] GpioQuery(GpioPort port, int baudrate, int mask,
                                 short[] dataToWrite) {
            if (dataToWrite == null) {
                throw new ArgumentNullException("dataToWrite");
            }

            return this.GpioQuery(port, baudrate, mask, dataToWrite, 0, dataToWrite.Length);
        }

        public short[] GpioQuery(GpioPort port, int baudrate, int mask,
                                 short[] dataToWrite, int offset, int count) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 1000000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or " +
                                                                            "greater than 1000000.");
            }

            if (mask < 0 || mask > 0xffff) {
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

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            return
                (short[])
                this.Execute(new GpioQueryMetaCommand(port, baudrate,
                                                      mask, dataToWrite, offset,
                                                      count));
        }

        [CommandScripting("GPIO:Query")]
        public void GpioQuery(GpioPort port, int baudrate, int mask,
                              short[] dataToWrite, ITransaction transaction) {
            if (dataToWrite == null) {
                throw new ArgumentNullException("dataToWrite");
            }

            this.GpioQuery(port, baudrate, mask, dataToWrite, 0,
                           dataToWrite.Length, transaction);
        }

        public void GpioQuery(GpioPort port, int baudrate, int mask,
                              short[] dataToWrite, int offset, int count,
                              ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 1000000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or " +
                                                                            "greater than 1000000.");
            }

            if (mask < 0 || mask > 0xffff) {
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

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioQueryMetaCommand(port, baudrate,
                                                  mask, dataToWrite, offset, count), transaction);
        }

        [CommandScripting("GPIO:Pulse")]
        public void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 500000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate,
                                                      "Value cannot be less than one or " + "greater than 500000.");
            }

            if (mask < 0 || mask > 0xffff) {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (cycleCount < 0) {
                throw new ArgumentException("Cyclecount is negative.", "cycleCount");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioPulseMetaCommand(port, baudrate, mask, cycleCount));
        }

        [CommandScripting("GPIO:Pulse")]
        public void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount, ITransaction transaction) {
            if (!Enum.IsDefined(typeof (GpioPort), port)) {
                throw new InvalidEnumArgumentException("port", (byte) port, typeof (GpioPort));
            }

            if (baudrate <= 0 || baudrate > 500000) {
                throw new ArgumentOutOfRangeException("baudrate", baudrate,
                                                      "Value cannot be less than one or " + "greater than 500000.");
            }

            if (mask < 0 || mask > 0xffff) {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (cycleCount < 0) {
                throw new ArgumentException("Cyclecount is negative.", "cycleCount");
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            port = this.GetAbsolutGpioPort(port);

            this.Execute(new GpioPulseMetaCommand(port,
                                                  baudrate,
                                                  mask,
                                                  cycleCount),
                         transaction);
        }

        #endregion "meta commands"

        #endregion GPIO

        #region I2C
        /// <summary>
        /// Resolves logical ports using this device's current MasterBoardPort field.
        /// </summary>
        private GpioPort GetAbsolutGpioPort(GpioPort port) {
            return ResolveGpioPort(this.masterBoardPort, port);
        }

        /// <summary>
        /// Maps X/Y/Z to A/B/C when the device is on the Master port, and to D/E/F for any other
        /// port value; every other port is returned unchanged. For example, Y on Master becomes B,
        /// Y otherwise becomes E, and A stays A.
        /// </summary>
        internal static GpioPort ResolveGpioPort(MasterBoardPort masterBoardPort, GpioPort port) {
            if (port == GpioPort.X) {
                if (masterBoardPort == MasterBoardPort.Master) {
                    port = GpioPort.A;
                } else {
                    port = GpioPort.D;
                }
            } else if (port == GpioPort.Y) {
                if (masterBoardPort == MasterBoardPort.Master) {
                    port = GpioPort.B;
                } else {
                    port = GpioPort.E;
                }
            } else if (port == GpioPort.Z) {
                if (masterBoardPort == MasterBoardPort.Master) {
                    port = GpioPort.C;
                } else {
                    port = GpioPort.F;
                }
            }
            return port;
        }

        /// <summary>
        /// Convenience overload that always ends the write with a stop condition.
        /// </summary>
        protected void I2CWrite(I2CBus bus, int address, byte[] buffer,
                                int offset, int count) {
            this.I2CWrite(bus, address, buffer, offset, count, true);
        }

        protected void I2CWrite(I2CBus bus, int address, byte[] buffer,
                                int offset, int count, bool sendStop) {
            if (!Enum.IsDefined(typeof (I2CBus), bus)) {
                throw new InvalidEnumArgumentException("bus", (byte) bus, typeof (I2CBus));
            }

            if (address < 0 || address > 255) {
                throw new ArgumentOutOfRangeException("address", address, "Invalid I2C device address.");
            }

            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0) {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0) {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (buffer.Length < offset + count) {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            this.CheckDisposed();

            this.Execute(new I2CWriteMetaCommand(bus, address, buffer, offset, count, sendStop));
        }

        protected void I2CWrite(I2CBus bus, int address, byte[] buffer,
                                int offset, int count, ITransaction transaction) {
            this.I2CWrite(bus, address, buffer, offset, count, true, transaction);
        }

        protected void I2CWrite(I2CBus bus, int address, byte[] buffer,
                                int offset, int count, bool sendStop, ITransaction transaction) {
            if (!Enum.IsDefined(typeof (I2CBus), bus)) {
                throw new InvalidEnumArgumentException("bus", (byte) bus, typeof (I2CBus));
            }

            if (address < 0 || address > 255) {
                throw new ArgumentOutOfRangeException("address", address, "Invalid I2C device address.");
            }

            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0) {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0) {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (buffer.Length < offset + count) {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new I2CWriteMetaCommand(bus, address, buffer, offset, count, sendStop), transaction);
        }


        protected byte[] I2CRead(I2CBus bus, int address, int count) {
            // Convenience overload with isRestart fixed to false.
            return this.I2CRead(bus, address, count, false);
        }

        protected byte[] I2CRead(I2CBus bus, int address, int count, bool isRestart) {
            // Reads count bytes from the given device address; isRestart is passed into the read
            // command, and the result is cast to a byte array.
            if (!Enum.IsDefined(typeof (I2CBus), bus)) {
                throw new InvalidEnumArgumentException("bus", (byte) bus, typeof (I2CBus));
            }

            if (address < 0 || address > 255) {
                throw new ArgumentOutOfRangeException("address", address, "Invalid I2C device address.");
            }

            if (count < 0) {
                throw new ArgumentException("Count is negative.", "count");
            }

            this.CheckDisposed();

            return (byte[]) this.Execute(new I2CReadMetaCommand(bus, address, count, isRestart));
        }

        protected void I2CRead(I2CBus bus, int address, int count, ITransaction transaction) {
            // Queued convenience overload with isRestart fixed to false.
            this.I2CRead(bus, address, count, false, transaction);
        }

        protected void I2CRead(I2CBus bus, int address, int count, bool isRestart, ITransaction transaction) {
            // Queued I2C read with the same checks plus a non-null transaction; the data is not
            // returned here.
            if (!Enum.IsDefined(typeof (I2CBus), bus)) {
                throw new InvalidEnumArgumentException("bus", (byte) bus, typeof (I2CBus));
            }

            if (address < 0 || address > 255) {
                throw new ArgumentOutOfRangeException("address", address, "Invalid I2C device address.");
            }

            if (count < 0) {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (transaction == null) {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new I2CReadMetaCommand(bus, address, count, isRestart), transaction);
        }
        #endregion

        //-----------------------------------------------------------------------

        protected object Execute(Command cmd) {
            // A null transaction selects immediate execution in the main overload.
            return this.Execute(cmd, null);
        }

        /// <summary>
        /// Generates the frames, tags them, and then branches. Without a transaction it sends all
        /// frames to the board with this.timeout and lets the command decode the responses. With a
        /// transaction it only enqueues the command. The cast means any ITransaction that is not a
        /// Transaction throws InvalidCastException.
        /// </summary>
        protected object Execute(Command cmd, ITransaction transaction) {
            // generate request frames
            IList requestFrames = cmd.GenerateRequestFrames();
            // adjust request frames (set Master-Board-Port)
            foreach (RequestFrame requestFrame in requestFrames) {
                // Tagging happens before the branch, so queued commands also carry frames already
                // marked with the current master board port.
                this.AdjustRequestFrame(requestFrame);
            }
            //
            if (transaction == null) {
                // -- immediate execution --
                IList responseFrames = this.Query(requestFrames, this.timeout);
                // The command decodes its own responses; callers cast the returned object to the
                // type the command produces.
                return cmd.HandleResponseFrames(responseFrames);
            } // else
            // -- transaction-based execution --
            ((Transaction) transaction).Enqueue(cmd); // internal class access.
            // Queued commands have no result yet, which is why transaction overloads in this class
            // return void.
            return null;
        }

        /// <summary>
        /// Each Query overload checks disposal, tags the frame with the port byte when needed, and
        /// forwards to the connected master board.
        /// </summary>
        protected ResponseFrame Query(RequestFrame request) {
            this.CheckDisposed();
            this.AdjustRequestFrame(request);
            return this.connectedTo.Query(request);
        }

        protected ResponseFrame Query(RequestFrame request, int timeout) {
            this.CheckDisposed();
            this.AdjustRequestFrame(request);
            return this.connectedTo.Query(request, timeout);
        }

        protected ResponseFrame Query(RequestFrame request, TimeSpan timeout) {
            this.CheckDisposed();
            this.AdjustRequestFrame(request);
            return this.connectedTo.Query(request, timeout);
        }

        /// <summary>
        /// List forms tag every frame before forwarding; a null element makes AdjustRequestFrame
        /// throw before anything is sent.
        /// </summary>
        protected IList Query(IList frames) {
            this.CheckDisposed();
            foreach (RequestFrame request in frames) {
                this.AdjustRequestFrame(request);
            }
            return this.connectedTo.Query(frames);
        }

        protected IList Query(IList frames, int timeout) {
            this.CheckDisposed();
            foreach (RequestFrame request in frames) {
                this.AdjustRequestFrame(request);
            }
            return this.connectedTo.Query(frames, timeout);
        }

        protected IList Query(IList frames, TimeSpan timeout) {
            this.CheckDisposed();
            foreach (RequestFrame request in frames) {
                this.AdjustRequestFrame(request);
            }
            return this.connectedTo.Query(frames, timeout);
        }

        /// <summary>
        /// Frames whose command code is outside the standard set receive one extra byte holding the
        /// numeric MasterBoardPort value. Standard frames are left untouched, so firmware without
        /// port support still sees them unchanged.
        /// </summary>
        private void AdjustRequestFrame(RequestFrame frame) {
            if (frame == null) {
                throw new ArgumentNullException("frame");
            }
            if (!IsSibStandardCommand(frame)) {
                // SPECIAL CASE! Add sib-specific data to request frame.
                // Data will be ignored by sib, if it doesn't support it;
                // when being handled, RespFrames will check command-specific AdditionalData
                // which may be null. If data is not null, expected number of data bytes is
                // check, always.
                frame.SetAdditionalData(new[]
                {
                    (byte) this.masterBoardPort
                });
            }
        }

        /// <summary>
        /// Whitelist of command codes that are sent without the port byte. Any code not listed,
        /// including new ones, gets the byte appended.
        /// </summary>
        private static bool IsSibStandardCommand(RequestFrame frame) {
            switch (frame.CommandCode) {
                    // general commands, available on all sib firmwares
                case (short) CommandCode.Version:
                case (short) CommandCode.EchoDev:
                case (short) CommandCode.EchoUsb:
                case (short) CommandCode.Reset:
                case (short) CommandCode.BslConfigure:
                case (short) CommandCode.WriteFlash:
                case (short) CommandCode.EepromRead:
                case (short) CommandCode.EepromWrite:
                    // sib commands, available on sibs with sib-style firmware on master-board
                case (short) CommandCode.GpioCfgOut:
                case (short) CommandCode.GpioCfgIn:
                case (short) CommandCode.GpioRead:
                case (short) CommandCode.GpioWrite:
                case (short) CommandCode.GpioPull:
                case (short) CommandCode.I2CConfigure:
                case (short) CommandCode.I2CWrite:
                case (short) CommandCode.I2CRead:
                    // special firmware commands
                case (short) CommandCode.Generate3V3Abort:
                case (short) CommandCode.Generate3V3Interval:
                case (short) CommandCode.Generate3V3Once:
                case (short) CommandCode.PushButton:
                    // All listed cases fall through to this single return.
                    return true;
            }
            return false;
        }

        private void FireVoltageChanged(object sender, VoltageChangedEventArgs args) {
            // Copying the delegate to a local first keeps the null check and the call on the same
            // handler list, even if subscribers change in between.
            VoltageChangedDelegate handler = this.VoltageChanged;
            if (handler != null) {
                handler(sender, args);
            }
            // Binds each registered DeviceListener's FireVoltageChanged method and queues the
            // call, so remote listeners are notified off the caller's thread.
            this.CreateAndQueueEventDelegate(typeof (DeviceListener),
                                             typeof (VoltageChangedDelegate),
                                             "FireVoltageChanged", sender, args);
        }

        /// <summary>
        /// For each listener assignable to listenerType, this binds the named method to a delegate
        /// of the given type and wraps it in EventData. It then queues NotifyClientCallback on the
        /// thread pool. CreateDelegate with throwOnBindFailure false yields null when binding
        /// fails, and the callback's catch then removes that listener.
        /// </summary>
        protected void CreateAndQueueEventDelegate(Type listenerType,
                                                   Type type, string method,
                                                   object sender, EventArgs args) {
            // create custom callback
            WaitCallback callbackDelegate = this.NotifyClientCallback;

            if (listenerType == null) {
                throw new ArgumentNullException("listenerType");
            }
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (method == null) {
                throw new ArgumentNullException("method");
            }

            // The lock keeps the table unchanged while it is enumerated; a callback that wants to
            // remove a listener waits until queuing finishes.
            lock (this.listeners.SyncRoot) {
                foreach (DictionaryEntry entry in this.listeners) {
                    if (listenerType.IsAssignableFrom(entry.Value.GetType())) {
                        Delegate handler = Delegate.CreateDelegate(type,
                                                                   entry.Value,
                                                                   method, false);

                        // create user state for callback
                        EventData data = new EventData(sender, (MarshalByRefObject) entry.Value, handler, args);

                        // A failure to queue is swallowed, so one listener cannot stop
                        // notification of the others or make SetVoltage fail.
                        try {
                            // queue async event delegate
                            ThreadPool.QueueUserWorkItem(callbackDelegate, data);
                        } catch {
                            // ignore failure.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread. It invokes the handler with sender and args, and any exception
        /// removes that listener by its URI, so unreachable clients are dropped after their first
        /// failed callback. Callbacks for different listeners may run in any order.
        /// </summary>
        private void NotifyClientCallback(object state) {
            EventData data = (EventData) state;
            try {
                data.Handler.DynamicInvoke(new[]
                {
                    data.Sender,
                    data.Args
                });
            } catch {
                // remove from list
                lock (this.listeners.SyncRoot) {
                    // Removal takes the same lock as AddListener and CreateAndQueueEventDelegate.
                    this.listeners.Remove(RemotingServices.GetObjectUri(data.Target));
                }
            }
        }

        // ----------------------------------------------

        internal protected virtual void OnErrorFrameReceived(ErrorFrameEventArgs args) {
        }

        /// <summary>
        /// These notification hooks do nothing in the base class; subclasses override the ones they
        /// need.
        /// </summary>
        internal protected virtual void OnSubboardConnected(SubboardChangedEventArgs args) {
        }

        internal protected virtual void OnSubboardDisconnected(SubboardChangedEventArgs args) {
        }

        internal protected virtual void OnPushButtonUp(PushButtonEventArgs args) {
        }

        internal protected virtual void OnPushButtonDown(PushButtonEventArgs args) {
        }

        internal protected virtual void GpioPinValueChanged(IOPinEventArgs args) {
        }

        internal protected virtual void OnVadjErrorFlagUp(VoltageSourceEventArgs args) {
        }

        internal protected virtual void OnVadjErrorFlagDown(VoltageSourceEventArgs args) {
        }

        internal protected virtual void OnUnknownEventOccurred(UnknownMasterBoardEventArgs args) {
        }

        internal protected virtual void OnMasterBoardStatusChanged(EventArgs args) {
        }

        /// <summary>
        /// SetVoltage in this class does not call this hook; it notifies through FireVoltageChanged
        /// instead.
        /// </summary>
        internal protected virtual void OnVoltageChanged(VoltageChangedEventArgs args) {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        public bool Disposed {
            // Reads the flag without locking; after Dispose it stays true.
            get { return this.disposed; }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing"><c>true</c> if the object is being disposed by the Dispose-Method; otherwise <c>false</c>.</param>
        protected virtual void Dispose(bool disposing) {
            // Set the 'disposed'-flag, so that any future calls to this object will fail (see: CheckDisposed()).
            this.disposed = true;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        void IDisposable.Dispose() {
            // call virtual method
            Dispose(true);
            // prevent finalizer code from execution
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="DeviceBase"/> class.
        /// </summary>
        ~DeviceBase() {
            // call virtual method.
            Dispose(false);
        }

        /// <summary>
        /// Checks if the object has been disposed. If so, an ObjectDisposedException is thrown.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The object has already been disposed.</exception>
        private void CheckDisposed() {
            // Called at the start of most operations, in the argument-checking overloads after the
            // argument checks.
            if (this.disposed) {
                throw new ObjectDisposedException("DeviceBase");
            }
        }

        /// <summary>
        /// Sealed so subclasses cannot replace lease handling. The default lease gets a
        /// DeviceSponsor for this device, and remoting consults that sponsor when the lease is
        /// about to expire.
        /// </summary>
        public sealed override Object InitializeLifetimeService() {
            // get default lifetime service
            ILease lease = (ILease) base.InitializeLifetimeService();
            lease.Register(new DeviceSponsor(this));
            return lease;
        }
    }
}
