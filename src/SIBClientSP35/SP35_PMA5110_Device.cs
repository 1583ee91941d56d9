namespace SIBClientSP35
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Threading;

    using SIBClientSP35.Commands;

    using IxviTec.Client;
    using IxviTec.Client.Eeprom;
    using IxviTec.Client.Event;
    using IxviTec.Server;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Scripting;
    using IxviTec.Server.Util;

    using SIBInterfaceSP35;
    using I2CReadCommand = SIBClientSP35.Commands.I2CReadCommand;
    using I2CWriteCommand = SIBClientSP35.Commands.I2CWriteCommand;

    /// <summary>
    /// Concrete implementation of the the SP3x sub board for SIB Programming for PMA5110.
    /// </summary>
    [Device("PMA5110", "WLCSIB1x", "SP35", "SP37", "SP3x")]
    public class SP35_PMA5110_Device : DeviceBase, ISP35Device, IPMA5110Device
    {
        private OperationMode operationMode;
        private ScanTest scanTest;
        private int i2cBaudrate;
        private I2CBusStatus i2cBusStatus;
        private int uartBaudrate;
        private bool isUartEnabled;
        private DutRevision dutRevision;
        // events
        public event BreakpointReachedHandler BreakpointReached;

        public event SlaveModeReadRequestedHandler I2CSlaveModeReadRequested;

        public event SlaveModeDataReceivedHandler I2CSlaveModeDataReceived;

        public event SlaveModeReadRequestedHandler SPISlaveModeReadRequested;

        public event SlaveModeDataReceivedHandler SPISlaveModeDataReceived;

        public event UartDataReceivedHandler UartDataReceived;

        /// <summary>
        /// Initializes a new instance of the <see cref="SP35_PMA5110_Device"/> class.
        /// </summary>
        public SP35_PMA5110_Device()
        {
            // These are the defaults used by Initialize's first reset. The I2C rate of 100 is only
            // cached here and is not sent to the board until I2CBaudrate is assigned.
            this.operationMode = OperationMode.Normal;
            this.i2cBaudrate = 100;
            this.i2cBusStatus = I2CBusStatus.OnboardI2CBusEnabled;
            this.dutRevision = DutRevision.Sp37A0;
        }

        /// <summary>
        /// Gets the required FPGA version.
        /// </summary>
        public override int FpgaVersion
        {
            // The required FPGA version comes from an embedded resource string, and a non-numeric
            // value makes Convert throw here.
            get { return Convert.ToInt32(SP35DeviceResources.FpgaVersion); }
        }

        /// <inheritdoc />
        public override byte[] GetFpgaProgram(MasterBoardType type)
        {
            // The same FPGA image is returned for every master board type.
            return SP35DeviceResources.FpgaConfig;
        }
        /// <summary>
        /// Gets the required firmware version.
        /// </summary>
        public override int FirmwareVersion
        {
            // -1 is returned together with a null firmware image from GetFirmwareProgram.
            get { return -1; }
        }

        /// <inheritdoc />
        public override byte[] GetFirmwareProgram(MasterBoardType type)
        {
            return null;
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        protected internal override void Initialize()
        {
            EepromContent eeprom = this.ConnectedTo.EepromContent;

            // Voltage source 1 is set to 3300 only if the EEPROM lists it. A missing entry is
            // skipped without error.
            VoltageSourceEntry voltage = eeprom.VoltageSources.FindById(1);
            
            if (voltage != null)
            {
                this.ConnectedTo.SetVoltage(voltage, 3300);                
            }

            // Voltage source 2 follows the same rule: it is set to 3300 when present and skipped
            // when absent.
            voltage = eeprom.VoltageSources.FindById(2);

            if (voltage != null)
            {
                this.ConnectedTo.SetVoltage(voltage, 3300);
            }


            // The board type match ignores case and culture. For example, "pma5110" also takes
            // this branch.
            if (string.Equals(this.EepromContent.BoardTypeMajor, "PMA5110", StringComparison.InvariantCultureIgnoreCase))
            {
                // When the board type is PMA5110, it resets with the cached mode and a
                // mode-dependent scan. Otherwise the SP3x reset is used with the cached I2C bus
                // status and the HRF test flag off.
                this.Execute(new PMA5110ResetCommand(this.operationMode, ScanTest.ModeDependent));
            }
            else
            {
                this.Execute(new ResetSp3xMetaCommand(this.operationMode, this.i2cBusStatus, false));
            }
        }

        /// <inheritdoc />
        protected override void SetVoltageCore(VoltageSourceEntry voltageSource, int value)
        {
            // This board has no regulators of its own. Initialize therefore sets voltages through
            // ConnectedTo rather than through this override.
            throw new NotSupportedException("This subboard has no voltage regulators.");
        }

        /// <summary>
        /// Gets the current operation mode.
        /// </summary>
        public OperationMode OperationMode
        {
            get { return this.operationMode; }
        }

        /// <summary>
        /// Gets the current scan configuration.
        /// </summary>
        public ScanTest ScanTest
        {
            get { return this.scanTest; }
        }

        /// <summary>
        /// Gets or sets the current DUT revision.
        /// </summary>
        /// <exception cref="InvalidEnumArgumentException">Property is set to an undefined revision.</exception>
        public DutRevision DutRevision
        {
            get { return this.dutRevision; }

            set
            {
                // Undefined enum values are rejected, so only named revisions reach the
                // measurement and erase commands.
                if (!Enum.IsDefined(typeof(DutRevision), value))
                {
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(DutRevision));
                }

                this.dutRevision = value;
            }
        }

        /// <summary>
        /// Resets the attached device according to the current configuration.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Resets the SP35 into the specified operation mode in the appropriate databank.
        /// </summary>
        /// <param name="mode">The operation mode to enter.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="mode"/> is not a valid operation mode.</exception>
        [CommandScripting("ResetSP35")]
        void ISP35Device.Reset(OperationMode mode)
        {
            // The value is range-checked before disposal, so an invalid mode is reported even on a
            // disposed instance.
            if (!Enum.IsDefined(typeof(OperationMode), mode))
            {
                throw new InvalidEnumArgumentException(
                    "mode", (int)((byte)mode), typeof(OperationMode));
            }

            this.CheckDisposed();

            this.Execute(new ResetSp3xMetaCommand(mode, this.i2cBusStatus, false));

            // The cached mode changes only after the reset command returns. If Execute throws, the
            // old mode stays, and every mode-dependent method keeps branching on it.
            this.operationMode = mode;
        }

        /// <summary>
        /// Resets the SP37 into the specified operation mode in the appropriate databank.
        /// </summary>
        /// <param name="mode">The operation mode to enter.</param>
        /// <param name="startWithHRFinTestMode">The device shall start with HRF filter enabled in test mode. TEST_CONF0.TEST_HR_FILTER_EN = 0x1.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="mode"/> is not a valid operation mode.</exception>
        [CommandScripting("ResetSP37")]
        void ISP35Device.Reset(OperationMode mode, bool startWithHRFinTestMode)
        {
            if (!Enum.IsDefined(typeof(OperationMode), mode))
            {
                throw new InvalidEnumArgumentException(
                    "mode", (int)((byte)mode), typeof(OperationMode));
            }

            this.CheckDisposed();

            this.Execute(new ResetSp3xMetaCommand(mode, this.i2cBusStatus, startWithHRFinTestMode));

            // The cache is updated only after a successful reset. Flash, IDATA, SFR and XDATA
            // methods choose their command variant from this field, not by querying the chip.
            this.operationMode = mode;
        }

        /// <summary>
        /// Resets the PMA5110 into the specified operation mode and does not scan the deivce.
        /// </summary>
        /// <param name="mode">The operation mode to enter.</param>
        [CommandScripting("ResetPMA5110")]
        void IPMA5110Device.Reset(OperationMode mode)
        {
            ((IPMA5110Device)this).Reset(mode, ScanTest.NoScan);
        }

        /// <summary>
        /// Resets the PMA5110 into the specified operation mode and scans the device.
        /// </summary>
        /// <param name="mode">The operation mode to enter.</param>
        /// <param name="scanTest">Scan Configuration.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="mode"/> is not a valid operation mode.</exception>
        [CommandScripting("ResetPMA5110")]
        void IPMA5110Device.Reset(OperationMode mode, ScanTest scanTest)
        {
            if (!Enum.IsDefined(typeof(OperationMode), mode))
            {
                throw new InvalidEnumArgumentException("mode", (int)((byte)mode), typeof(OperationMode));
            }

            this.CheckDisposed();

            this.Execute(new PMA5110ResetCommand(mode, scanTest));

            // Mode and scan setting are both cached only after the reset succeeds, so a failed
            // reset leaves both unchanged.
            this.operationMode = mode;
            this.scanTest = scanTest;
        }

        /// <summary>
        /// Gets or sets the baudrate for the UART.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than zero.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public int UartBaudrate
        {
            get
            {
                return this.uartBaudrate;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "The UART baudrate must not be less than zero.");
                }

                this.CheckDisposed();

                // On success the cache is updated right after the command. Any exception from
                // Execute leaves the previous baud rate cached and is passed on to the caller.
                this.Execute(new UartBaudrateCommand(value));
                this.uartBaudrate = value;
            }
        }

        /// <summary>
        /// Sets the UART baudrate.
        /// </summary>
        /// <param name="value">The baudrate in kHz.</param>
        [CommandScripting("UART:Baudrate:Set")]
        private void SetUartBaudrate(int value)
        {
            this.UartBaudrate = value;
        }

        /// <summary>
        /// Gets the UART baudrate.
        /// </summary>
        /// <returns>The baudrate in kHz.</returns>
        [CommandScripting("UART:Baudrate:Get")]
        private int GetUartBaudrate()
        {
            return this.UartBaudrate;
        }

        /// <summary>
        /// Gets or sets the enable flag for the UART.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public bool IsUartEnabled
        {
            get
            {
                return this.isUartEnabled;
            }

            set
            {
                this.CheckDisposed();

                // As for the baudrate: the cache is updated after the command succeeds, and an
                // exception from Execute is passed on.
                this.Execute(new UartEnableCommand(value));
                this.isUartEnabled = value;
            }
        }

        /// <summary>
        /// Sets the UART enabled flag.
        /// </summary>
        /// <param name="value">True if the uart shall be enabled, false otherweise.</param>
        [CommandScripting("UART:Enabled:Set")]
        private void SetIsUartEnabled(bool value)
        {
            this.IsUartEnabled = value;
        }

        /// <summary>
        /// Gets the UART enabled flag.
        /// </summary>
        /// <returns>true if the UART is enabled, false otherwise.</returns>
        [CommandScripting("UART:Enabled:Get")]
        private bool GetIsUartEnabled()
        {
            return this.IsUartEnabled;
        }

        /// <summary>
        /// Gets or sets the baudrate for the I2C.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than zero or greater than 65535.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public int I2CBaudrate
        {
            get
            {
                return this.i2cBaudrate;
            }

            set
            {
                // The upper bound 0xFFFF keeps the value within 16 bits.
                if (value < 0 || value > 0xFFFF)
                {
                    throw new ArgumentOutOfRangeException("value", value, "The I2C baudrate must not be less than zero or more than 0xFFFF kHz.");
                }

                this.CheckDisposed();

                // The cache is written after the command, so a failing command leaves the old rate
                // in place.
                this.Execute(new I2CBaudrateCommand(value));
                this.i2cBaudrate = value;
            }
        }

        /// <summary>
        /// Sets the I2C baudrate.
        /// </summary>
        /// <param name="value">The baudrate in kHz.</param>
        [CommandScripting("I2C:Baudrate:Set")]
        private void SetI2CBaudrate(int value)
        {
            this.I2CBaudrate = value;
        }

        /// <summary>
        /// Gets the I2C baudrate.
        /// </summary>
        /// <returns>The baudrate in kHz.</returns>
        [CommandScripting("I2C:Baudrate:Get")]
        private int GetI2CBaudrate()
        {
            return this.I2CBaudrate;
        }

        /// <inheritdoc />
        public override void Write(byte[] buffer)
        {
            this.I2CWrite(buffer);
        }

        /// <inheritdoc />
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.I2CWrite(buffer, offset, count);
        }

        /// <inheritdoc />
        public override void Write(byte[] buffer, ITransaction transaction)
        {
            this.I2CWrite(buffer, transaction);
        }

        /// <inheritdoc />
        public override void Write(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            this.I2CWrite(buffer, offset, count, transaction);
        }

        /// <inheritdoc />
        public override byte[] Read(int count)
        {
            return this.I2CRead(count);
        }

        /// <inheritdoc />
        public override void Read(int count, ITransaction transaction)
        {
            this.I2CRead(count, transaction);
        }

        /// <summary>
        /// Writes the specified buffer to an I2C slave.
        /// </summary>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Write")]
        public void I2CWrite(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            this.I2CWrite(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the specified buffer to an I2C slave.
        /// </summary>
        /// <param name="address">The address of the device to write to.</param>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Write")]
        public void I2CWrite(int address, byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            this.I2CWrite(address, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes count bytes from the specified buffer starting at the specified
        /// offset to the connected Master Board.
        /// </summary>
        /// <param name="buffer">
        /// The buffer containing <paramref name="count"/> bytes of data at <paramref name="offset"/> position.
        /// </param>
        /// <param name="offset">The buffer offset where the sub buffer starts.</param>
        /// <param name="count">Number of bytes to write starting at buffer offset.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the <paramref name="buffer"/> length.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public void I2CWrite(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Offset is negative.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Count is negative.");
            }

            // This keeps offset plus count inside the array. For example, offset 8 and count 4 on
            // a 10-byte buffer is rejected.
            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is greater than the buffer length.");
            }

            this.CheckDisposed();

            byte[] outBuffer;
            // The data is copied only when a sub-range is requested. A full-buffer write passes
            // the caller's array itself to the command. For example, offset 2 and count 3 on a
            // 10-byte buffer copy bytes 2 to 4.
            if (offset > 0 || count != buffer.Length)
            {
                outBuffer = new byte[count];
                Buffer.BlockCopy(buffer, offset, outBuffer, 0, count);
            }
            else
            {
                outBuffer = buffer;
            }

            this.Execute(new I2CWriteCommand(outBuffer));
        }

        /// <summary>
        /// Writes count bytes from the specified buffer starting at the specified
        /// offset to the connected Master Board.
        /// </summary>
        /// <param name="address">The address of the device to write to.</param>
        /// <param name="buffer">
        /// The buffer containing <paramref name="count"/> bytes of data at <paramref name="offset"/> position.
        /// </param>
        /// <param name="offset">The buffer offset where the sub buffer starts.</param>
        /// <param name="count">Number of bytes to write starting at buffer offset.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/>, <paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the <paramref name="buffer"/> length.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public void I2CWrite(int address, byte[] buffer, int offset, int count)
        {
            // Addresses are limited to one byte, from 0 to 0xFF.
            if (address < 0 || address > 0xff)
            {
                throw new ArgumentOutOfRangeException("address", address, "Address is negative or > than 0xFF.");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Offset is negative.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Count is negative.");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is greater than the buffer length.");
            }

            this.CheckDisposed();

            byte[] outBuffer;
            // As in the address-less overload, the copy happens only for a sub-range, and a full
            // buffer is passed by reference.
            if (offset > 0 || count != buffer.Length)
            {
                outBuffer = new byte[count];
                Buffer.BlockCopy(buffer, offset, outBuffer, 0, count);
            }
            else
            {
                outBuffer = buffer;
            }

            this.Execute(new I2CWriteCommand(address, outBuffer));
        }

        /// <summary>
        /// Writes the specified buffer to an I2C slave.
        /// </summary>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:WriteTransaction")]
        public void I2CWrite(byte[] buffer, ITransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            this.I2CWrite(buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Writes the specified buffer to an I2C slave.
        /// </summary>
        /// <param name="address">The address of the device to write to.</param>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:WriteTransaction")]
        public void I2CWrite(int address, byte[] buffer, ITransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            this.I2CWrite(address, buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Writes count bytes from the specified buffer starting at the specified
        /// offset to the connected Master Board.
        /// </summary>
        /// <param name="buffer">
        /// The buffer containing <paramref name="count"/> bytes of data at <paramref name="offset"/> position.
        /// </param>
        /// <param name="offset">The buffer offset where the sub buffer starts.</param>
        /// <param name="count">Number of bytes to write starting at buffer offset.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the <paramref name="buffer"/> length.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public void I2CWrite(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Offset is negative.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Count is negative.");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is greater than the buffer length.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            byte[] outBuffer;
            // Sub-ranges are copied. The full buffer is handed over as is.
            if (offset > 0 || count != buffer.Length)
            {
                outBuffer = new byte[count];
                Buffer.BlockCopy(buffer, offset, outBuffer, 0, count);
            }
            else
            {
                outBuffer = buffer;
            }

            this.Execute(new I2CWriteCommand(outBuffer), transaction);
        }

        /// <summary>
        /// Writes count bytes from the specified buffer starting at the specified
        /// offset to the connected Master Board.
        /// </summary>
        /// <param name="address">The address of the device to write to.</param>
        /// <param name="buffer">
        /// The buffer containing <paramref name="count"/> bytes of data at <paramref name="offset"/> position.
        /// </param>
        /// <param name="offset">The buffer offset where the sub buffer starts.</param>
        /// <param name="count">Number of bytes to write starting at buffer offset.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/>, <paramref name="offset"/>
        /// or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the <paramref name="buffer"/> length.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public void I2CWrite(int address, byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (address < 0 || address > 0xff)
            {
                throw new ArgumentOutOfRangeException("address", address, "Address is negative or > than 0xFF.");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Offset is negative.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Count is negative.");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is greater than the buffer length.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            byte[] outBuffer;
            // Sub-ranges are copied. The full buffer is handed over as is.
            if (offset > 0 || count != buffer.Length)
            {
                outBuffer = new byte[count];
                Buffer.BlockCopy(buffer, offset, outBuffer, 0, count);
            }
            else
            {
                outBuffer = buffer;
            }

            this.Execute(new I2CWriteCommand(address, outBuffer), transaction);
        }

        /// <summary>
        /// Reads the specified number of bytes from an I2C slave.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The result buffer containing the read data.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is negative or greater than 255.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Read")]
        public byte[] I2CRead(int count)
        {
            // The read length is limited to one byte, 0 to 255. A count of 0 is accepted.
            if (count < 0 || count > 0xff)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            this.CheckDisposed();

            return (byte[])this.Execute(new I2CReadCommand(count));
        }

        /// <summary>
        /// Reads the specified number of bytes from an I2C slave.
        /// </summary>
        /// <param name="address">The address of the device to read from.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The result buffer containing the read data.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is negative or greater than 255.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Read")]
        public byte[] I2CRead(int address, int count)
        {
            if (address < 0 || address > 0xff)
            {
                throw new ArgumentOutOfRangeException("address", address, "Address is negative or > than 0xFF.");
            }

            if (count < 0 || count > 0xff)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            this.CheckDisposed();

            return (byte[])this.Execute(new I2CReadCommand(address, count));
        }

        /// <summary>
        /// Reads the specified number of bytes from an I2C slave.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is negative or greyter than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:ReadTransaction")]
        public void I2CRead(int count, ITransaction transaction)
        {
            if (count < 0 || count > 0xff)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new I2CReadCommand(count), transaction);
        }

        /// <summary>
        /// Reads the specified number of bytes from an I2C slave.
        /// </summary>
        /// <param name="address">The address of the device to read from.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xff.-or-<paramref name="count"/> is negative or greater than 0xff.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:ReadTransaction")]
        public void I2CRead(int address, int count, ITransaction transaction)
        {
            if (address < 0 || address > 0xff)
            {
                throw new ArgumentOutOfRangeException("address", address, "Address is negative or > than 0xFF.");
            }

            if (count < 0 || count > 0xff)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new I2CReadCommand(address, count), transaction);
        }

        /// <summary>
        /// Enables the I2C Bus on the board.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Bus:Enable")]
        [Obsolete("Use SetI2CBusStatus instead.")]
        public void EnableI2CBus()
        {
            this.CheckDisposed();

            // The obsolete enable path goes through the master board port and does not update the
            // cached i2cBusStatus.
            this.Execute(new SetI2CBusEnabledMetaCommand(this.MasterBoardPort, true));
        }

        /// <summary>
        /// Enables the I2C Bus on the board.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Bus:Enable")]
        [Obsolete("Use SetI2CBusStatus instead.")]
        public void EnableI2CBus(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SetI2CBusEnabledMetaCommand(this.MasterBoardPort, true), transaction);
        }

        /// <summary>
        /// Disables the I2C Bus on the board.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Bus:Disable")]
        [Obsolete("Use SetI2CBusStatus instead.")]
        public void DisableI2CBus()
        {
            this.CheckDisposed();

            this.Execute(new SetI2CBusEnabledMetaCommand(this.MasterBoardPort, false));
        }

        /// <summary>
        /// Disables the I2C Bus on the board.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Bus:Disable")]
        [Obsolete("Use SetI2CBusStatus instead.")]
        public void DisableI2CBus(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SetI2CBusEnabledMetaCommand(this.MasterBoardPort, false), transaction);
        }

        /// <summary>
        /// Sets the I2C bus status.
        /// </summary>
        /// <param name="status">The desired bus status</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="status"/> is not a valid I2C bus status.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:Bus:Set")]
        [Obsolete("Use I2CBusStatus instead.")]
        public void SetI2CBusStatus(I2CBusStatus status)
        {
            // This goes through the property, so it validates, sends the status and updates the
            // cache.
            this.I2CBusStatus = status;
        }

        /// <summary>
        /// Gets the I2C bus status.
        /// </summary>
        /// <returns>The current bus status</returns>
        [CommandScripting("I2C:Bus:Get")]
        private I2CBusStatus GetI2CBusStatus()
        {
            return this.i2cBusStatus;
        }

        /// <summary>
        /// Gets or sets the current I2C bus status.
        /// </summary>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="value"/> is not a valid I2C bus status.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        public I2CBusStatus I2CBusStatus
        {
            get
            {
                return this.i2cBusStatus;
            }

            set
            {
                if (!Enum.IsDefined(typeof(I2CBusStatus), value))
                {
                    // The value is cast to byte for the exception because I2CBusStatus values are
                    // reported as their byte code.
                    throw new InvalidEnumArgumentException("value", (byte)value, typeof(I2CBusStatus));
                }

                this.CheckDisposed();

                // The bus status is sent first and then cached. A throwing Execute leaves the
                // cached status, which later resets reuse, unchanged.
                this.Execute(new I2CEnableCommand(value));
                this.i2cBusStatus = value;
            }
        }

        /// <summary>
        /// Enables the I2C slave mode with the superuser address being the supplied address.
        /// </summary>
        /// <param name="address">The address of the I2C superuser.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is less or equal to zero or more than 0x7FF.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:SlaveMode:Enable")]
        public void EnableI2CSlaveMode(int address)
        {
            // Zero is excluded because DisableI2CSlaveMode sends address 0 to turn slave mode off.
            // The upper bound 0x7FF covers ten-bit addresses.
            if (address <= 0 || address > 0x7FF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Invalid seven or ten bit I2C address.");
            }

            this.CheckDisposed();

            this.Execute(new I2CSlaveModeConfigureCommand(address));
        }

        /// <summary>
        /// Enables the I2C slave mode with the superuser address being the supplied address.
        /// </summary>
        /// <param name="address">The address of the I2C superuser.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is less or equal to zero or more than 0x7FF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:SlaveMode:Enable")]
        public void EnableI2CSlaveMode(int address, ITransaction transaction)
        {
            if (address <= 0 || address > 0x7FF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Invalid seven or ten bit I2C address.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new I2CSlaveModeConfigureCommand(address), transaction);
        }

        /// <summary>
        /// Disables the I2C slave mode.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:SlaveMode:Disable")]
        public void DisableI2CSlaveMode()
        {
            this.CheckDisposed();

            // Address 0 is the disable value for the slave configure command.
            this.Execute(new I2CSlaveModeConfigureCommand(0));
        }

        /// <summary>
        /// Disables the I2C slave mode.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("I2C:SlaveMode:Disable")]
        public void DisableI2CSlaveMode(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            // Address 0 means disabled, the same as in the non-transaction overload.
            this.Execute(new I2CSlaveModeConfigureCommand(0), transaction);
        }

        /// <summary>
        /// Sets the read data that the I2C slave may respond to an I2C master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null.</exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        [CommandScripting("I2C:SlaveMode:SetRequestData")]
        public void SetI2CReadRequestData(byte[] buffer)
        {
            // A null buffer throws NullReferenceException here, before the checked overload can
            // raise ArgumentNullException.
            this.SetI2CReadRequestData(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sets the read data that the I2C slave may respond to an I2C master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <param name="offset">The offset that shall be sent first.</param>
        /// <param name="count">The number of bytes to send.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> is negative.
        /// <para>-or-</para><para><paramref name="count"/> is negative.</para>
        /// <para>-or-</para><para><paramref name="count"/> is greater than 64.</para></exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        public void SetI2CReadRequestData(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            // Slave response data holds at most 64 bytes per store command.
            if (count < 0 || count > 64)
            {
                throw new ArgumentException("Count is negative or greater than 64.", "count");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            this.CheckDisposed();

            this.Execute(new I2CSlaveStoreDataCommand(buffer, offset, count));
        }

        /// <summary>
        /// Sets the read data that the I2C slave may respond to an I2C master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null or <paramref name="transaction"/> is null.</exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        [CommandScripting("I2C:SlaveMode:SetRequestData")]
        public void SetI2CReadRequestData(byte[] buffer, ITransaction transaction)
        {
            this.SetI2CReadRequestData(buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Sets the read data that the I2C slave may respond to an I2C master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <param name="offset">The offset that shall be sent first.</param>
        /// <param name="count">The number of bytes to send.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null or <paramref name="transaction"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> is negative.
        /// <para>-or-</para><para><paramref name="count"/> is negative.</para>
        /// <para>-or-</para><para><paramref name="count"/> is greater than 64.</para>
        /// <para>-or-</para><para>The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</para></exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        public void SetI2CReadRequestData(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0 || count > 64)
            {
                throw new ArgumentException("Count is negative or greater than 64.", "count");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new I2CSlaveStoreDataCommand(buffer, offset, count), transaction);
        }

        /// <summary>
        /// Enables SPI communication.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:Enable")]
        public void SpiEnable()
        {
            this.CheckDisposed();

            this.Execute(new SpiSetEnableCommand(true));
        }

        /// <summary>
        /// Enables SPI communication.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:Enable")]
        public void SpiEnable(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SpiSetEnableCommand(true), transaction);
        }

        /// <summary>
        /// Disables SPI communication.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:Disable")]
        public void SpiDisable()
        {
            this.CheckDisposed();

            this.Execute(new SpiSetEnableCommand(false));
        }

        /// <summary>
        /// Disables SPI communication.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:Disable")]
        public void SpiDisable(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SpiSetEnableCommand(false), transaction);
        }

        /// <summary>
        /// Enables the SPI slave mode on the SP35.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:SlaveMode:Enable")]
        public void EnableSPISlaveMode()
        {
            this.CheckDisposed();

            this.Execute(new SPISlaveModeConfigureCommand(true));
        }

        /// <summary>
        /// Enables the SPI slave mode on the SP35.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:SlaveMode:Enable")]
        public void EnableSPISlaveMode(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SPISlaveModeConfigureCommand(true), transaction);
        }

        /// <summary>
        /// Disables the SPI slave mode on the SP35.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:SlaveMode:Disable")]
        public void DisableSPISlaveMode()
        {
            this.CheckDisposed();

            this.Execute(new SPISlaveModeConfigureCommand(false));
        }

        /// <summary>
        /// Disables the SPI slave mode on the SP35.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        [CommandScripting("SPI:SlaveMode:Disable")]
        public void DisableSPISlaveMode(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SPISlaveModeConfigureCommand(false), transaction);
        }

        /// <summary>
        /// Sets the read data that the SPI slave may respond to an SPI master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null.</exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        [CommandScripting("SPI:SlaveMode:SetRequestData")]
        public void SetSPIReadRequestData(byte[] buffer)
        {
            this.SetSPIReadRequestData(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sets the read data that the SPI slave may respond to an SPI master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <param name="offset">The offset that shall be sent first.</param>
        /// <param name="count">The number of bytes to send.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> is negative.
        /// <para>-or-</para><para><paramref name="count"/> is negative.</para>
        /// <para>-or-</para><para><paramref name="count"/> is greater than 64.</para></exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        public void SetSPIReadRequestData(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            // Slave response data is capped at 64 bytes, the same as the I2C slave.
            if (count < 0 || count > 64)
            {
                throw new ArgumentException("Count is negative or greater than 64.", "count");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            this.CheckDisposed();

            this.Execute(new SPISlaveStoreDataCommand(buffer, offset, count));
        }

        /// <summary>
        /// Sets the read data that the SPI slave may respond to an SPI master with on read requests.
        /// </summary>
        /// <param name="buffer">The read data buffer.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null or <paramref name="transaction"/> is null.</exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        [CommandScripting("SPI:SlaveMode:SetRequestData")]
        public void SetSPIReadRequestData(byte[] buffer, ITransaction transaction)
        {
            this.SetSPIReadRequestData(buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Sets the read data that the SPI slave may respond to an SPI master with on read requests.
        /// </summary>
        /// <param name="buffer">The buffer containing count bytes of data to write at offset position.</param>
        /// <param name="offset">The offset position to start reading data from.</param>
        /// <param name="count">The number of bytes to write, limited to 64 bytes.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is null or <paramref name="transaction"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> is negative.
        /// <para>-or-</para><para><paramref name="count"/> is negative.</para>
        /// <para>-or-</para><para><paramref name="count"/> is greater than 64.</para>
        /// <para>-or-</para><para>The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</para></exception>
        /// <exception cref="ObjectDisposedException">Instance has be disposed.</exception>
        public void SetSPIReadRequestData(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0 || count > 64)
            {
                throw new ArgumentException("Count is negative or greater than 64.", "count");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SPISlaveStoreDataCommand(buffer, offset, count), transaction);
        }

        /// <summary>
        /// Performs an SPI write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("SPI:Write")]
        public void SpiWrite(byte[] buffer)
        {
            // The argument checks are left to SpiQueryCommand, since this method does none of its
            // own.
            this.SpiWrite(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Performs an SPI write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <param name="offset">The offset in buffer to start writing from.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        public void SpiWrite(byte[] buffer, int offset, int count)
        {
            this.Execute(new SpiQueryCommand(buffer, offset, count));
        }

        /// <summary>
        /// Performs an SPI write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("SPI:Write")]
        public void SpiWrite(byte[] buffer, ITransaction transaction)
        {
            this.SpiWrite(buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Performs an SPI write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <param name="offset">The offset in buffer to start writing from.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        public void SpiWrite(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            this.Execute(new SpiQueryCommand(buffer, offset, count), transaction);
        }

        /// <summary>
        /// Performs an SPI read cycle.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The result buffer containing the read data.</returns>
        [CommandScripting("SPI:Read")]
        public byte[] SpiRead(int count)
        {
            byte[] buffer = new byte[count];
            // A read is a query that clocks out 0xFF filler bytes, and the returned buffer holds
            // what the slave shifted back. For example, count 4 sends FF FF FF FF.
            for (int i = 0; i < count; i++)
            {
                buffer[i] = 0xFF;
            }

            return (byte[])this.Execute(new SpiQueryCommand(buffer, 0, count));
        }

        /// <summary>
        /// Performs an SPI read cycle.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("SPI:Read")]
        public void SpiRead(int count, ITransaction transaction)
        {
            byte[] buffer = new byte[count];
            // The same 0xFF filler as the immediate read. The data read back arrives as this
            // transaction's result.
            for (int i = 0; i < count; i++)
            {
                buffer[i] = 0xFF;
            }

            this.Execute(new SpiQueryCommand(buffer, 0, count), transaction);
        }

        /// <summary>
        /// Performs an SPI query cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write and after a successful execution of this command also data read from the slave.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("SPI:Query")]
        public byte[] SpiQuery(byte[] buffer)
        {
            return this.SpiQuery(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Performs an SPI query cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write and after a successful execution of this command also data read from the slave.</param>
        /// <param name="offset">The offset in buffer to start writing from.</param>
        /// <param name="count">The number of bytes to write and read.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        public byte[] SpiQuery(byte[] buffer, int offset, int count)
        {
            return (byte[])this.Execute(new SpiQueryCommand(buffer, offset, count));
        }

        /// <summary>
        /// Performs an SPI query cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write and after a successful execution of this command also data read from the slave.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("SPI:Query")]
        public void SpiQuery(byte[] buffer, ITransaction transaction)
        {
            this.SpiQuery(buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Performs an SPI query cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write and after a successful execution of this command also data read from the slave.</param>
        /// <param name="offset">The offset in buffer to start writing from.</param>
        /// <param name="count">The number of bytes to write and read.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> is negative.
        /// <para>-or-</para><para>The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</para></exception>
        public void SpiQuery(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            this.Execute(new SpiQueryCommand(buffer, offset, count), transaction);
        }

        /// <summary>
        /// Configures the SPI communication.
        /// </summary>
        /// <param name="dataRate">The data rate in thousand bits per second.</param>
        /// <param name="clockPolarity">The clock polarity.</param>
        /// <param name="clockPhase">The clock phase.</param>
        /// <param name="chipSelectLevel">The chip select level.</param>
        /// <param name="dataLength">The length of data in bits.</param>
        [CommandScripting("SPI:Configure")]
        private void SpiConfigure(int dataRate, SpiClockPolarity clockPolarity, SpiClockPhase clockPhase, SpiChipSelectLevel chipSelectLevel, int dataLength)
        {
            // The configuration is assembled field by field and handed to the public overload,
            // which does the null and disposal checks.
            var configuration = new SpiConfiguration();
            configuration.DataRate = dataRate;
            configuration.ClockPolarity = clockPolarity;
            configuration.ClockPhase = clockPhase;
            configuration.ChipSelectLevel = chipSelectLevel;
            configuration.DataLength = dataLength;
            this.SpiConfigure(configuration);
        }

        /// <summary>
        /// Configures the SPI communication.
        /// </summary>
        /// <param name="configuration">The configuration that shall be applied.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is a null reference.</exception>
        public void SpiConfigure(SpiConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            this.CheckDisposed();

            this.Execute(new SpiConfigureCommand(configuration));
        }

        /// <summary>
        /// Configures the SPI communication.
        /// </summary>
        /// <param name="dataRate">The data rate in thousand bits per second.</param>
        /// <param name="clockPolarity">The clock polarity.</param>
        /// <param name="clockPhase">The clock phase.</param>
        /// <param name="chipSelectLevel">The chip select level.</param>
        /// <param name="dataLength">The length of data in bits.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("SPI:Configure")]
        private void SpiConfigure(int dataRate, SpiClockPolarity clockPolarity, SpiClockPhase clockPhase, SpiChipSelectLevel chipSelectLevel, int dataLength, ITransaction transaction)
        {
            var configuration = new SpiConfiguration();
            configuration.DataRate = dataRate;
            configuration.ClockPolarity = clockPolarity;
            configuration.ClockPhase = clockPhase;
            configuration.ChipSelectLevel = chipSelectLevel;
            configuration.DataLength = dataLength;
            this.SpiConfigure(configuration, transaction);
        }

        /// <summary>
        /// Configures the SPI communication.
        /// </summary>
        /// <param name="configuration">The configuration that shall be applied.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is a null reference.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        public void SpiConfigure(SpiConfiguration configuration, ITransaction transaction)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SpiConfigureCommand(configuration), transaction);
        }

        /// <summary>
        /// Performs a low frequency input write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("LF:Write")]
        public void LFWrite(byte[] buffer)
        {
            this.LFWrite(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Performs a low frequency input write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <param name="offset">The offset in buffer to start writing from.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        public void LFWrite(byte[] buffer, int offset, int count)
        {
            // Validation of buffer, offset and count is left to LFWriteCommand.
            this.Execute(new LFWriteCommand(buffer, offset, count));
        }

        /// <summary>
        /// Performs a low frequency input write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("LF:Write")]
        public void LFWrite(byte[] buffer, ITransaction transaction)
        {
            this.LFWrite(buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Performs a low frequency input write cycle.
        /// </summary>
        /// <param name="buffer">The buffer containing data to write.</param>
        /// <param name="offset">The offset in buffer to start writing from.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        public void LFWrite(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            this.Execute(new LFWriteCommand(buffer, offset, count), transaction);
        }

        /// <summary>
        /// Configures the LF communication.
        /// </summary>
        /// <param name="dataRate">The data rate in thousand bits per second.</param>
        /// <param name="dutyCycle">The duty cycle.</param>
        /// <param name="dutyCycleType">The duty cycle type.</param>
        /// <param name="validBits">The number of bits that shall be written.</param>
        [CommandScripting("LF:Configure")]        
        private void LFConfigure(int dataRate, int dutyCycle, DutyCycleType dutyCycleType, int validBits)
        {
            // The LF settings are gathered into one object and passed to the checked overload.
            var configuration = new LFConfiguration();
            configuration.DataRate = dataRate;
            configuration.DutyCycle = dutyCycle;
            configuration.DutyCycleType = dutyCycleType;
            configuration.ValidBits = validBits;
            this.LFConfigure(configuration);
        }

        /// <summary>
        /// Configures the LF communication.
        /// </summary>
        /// <param name="configuration">The configuration that shall be applied.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is a null reference.</exception>
        public void LFConfigure(LFConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            this.CheckDisposed();

            this.Execute(new LFConfigureCommand(configuration));
        }

        /// <summary>
        /// Configures the LF communication.
        /// </summary>
        /// <param name="dataRate">The data rate in thousand bits per second.</param>
        /// <param name="dutyCycle">The duty cycle.</param>
        /// <param name="dutyCycleType">The duty cycle type.</param>
        /// <param name="validBits">The number of bits that shall be written.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("LF:Configure")]
        private void LFConfigure(int dataRate, int dutyCycle, DutyCycleType dutyCycleType, int validBits, ITransaction transaction)
        {
            var configuration = new LFConfiguration();
            configuration.DataRate = dataRate;
            configuration.DutyCycle = dutyCycle;
            configuration.DutyCycleType = dutyCycleType;
            configuration.ValidBits = validBits;
            this.LFConfigure(configuration, transaction);
        }

        /// <summary>
        /// Configures the LF communication.
        /// </summary>
        /// <param name="configuration">The configuration that shall be applied.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is a null reference.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        public void LFConfigure(LFConfiguration configuration, ITransaction transaction)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new LFConfigureCommand(configuration), transaction);
        }

        /// <summary>
        /// Gets the direction of the 16bit GPIO port of the connected PMA5110 subboard.
        /// </summary>
        /// <returns>The direction of the 16bit GPIO port of the connected PMA5110 subboard.</returns>
        [CommandScripting("PmaGPIO:Direction:Read")]
        public int PmaGpioDirectionRead()
        {
            this.CheckDisposed();

            return (int)this.Execute(new PmaGpioDirectionReadMetaCommand(this.MasterBoardPort));
        }

        /// <summary>
        /// Gets the direction of the 16bit GPIO port of the connected PMA5110 subboard.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("PmaGPIO:Direction:Read")]
        public void PmaGpioDirectionRead(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioDirectionReadMetaCommand(this.MasterBoardPort), transaction);
        }

        /// <summary>
        /// Sets the direction of the PMA's 16 bit GPIOs.
        /// </summary>
        /// <param name="mask">Selects the GPIO pins to control.</param>
        /// <param name="value">The data to write to the direction register of the GPIO port.</param>
        [CommandScripting("PmaGPIO:Direction:Write")]
        public void PmaGpioDirectionWrite(int mask, int value)
        {
            this.CheckDisposed();

            this.Execute(new PmaGpioDirectionWriteMetaCommand(this.MasterBoardPort, mask, value));
        }

        /// <summary>
        /// Sets the direction of the PMA's 16 bit GPIOs.
        /// </summary>
        /// <param name="mask">Selects the GPIO pins to control.</param>
        /// <param name="value">The data to write to the direction register of the GPIO port.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("PmaGPIO:Direction:Write")]
        public void PmaGpioDirectionWrite(int mask, int value, ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioDirectionWriteMetaCommand(this.MasterBoardPort, mask, value), transaction);
        }

        /// <summary>
        /// Reads the current state of the 16 GPIO port of the PMA.
        /// </summary>
        /// <returns>The current state of the 16 GPIO port of the PMA.</returns>
        [CommandScripting("PmaGPIO:Read")]
        public int PmaGpioRead()
        {
            this.CheckDisposed();

            return (int)this.Execute(new PmaGpioReadMetaCommand(this.MasterBoardPort));
        }

        /// <summary>
        /// Reads the current state of the 16 GPIO port of the PMA.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("PmaGPIO:Read")]
        public void PmaGpioRead(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioReadMetaCommand(this.MasterBoardPort), transaction);
        }

        /// <summary>
        /// Configures the SyncGen 5 to retrieve <paramref name="count"/> samples from the GPIO port of the PMA at the specified <paramref name="baudrate"/>.
        /// </summary>
        /// <param name="baudrate">The baudrate of the sync gen module.</param>
        /// <param name="count">The number of samples to read.</param>
        /// <returns>The buffer containing the retrieved samples.</returns>
        [CommandScripting("PmaGPIO:Read")]
        public short[] PmaGpioRead(int baudrate, int count)
        {
            // Baud rates from 1 to 1000000 are accepted. Zero is rejected along with negatives.
            if (baudrate <= 0 || baudrate > 1000000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            this.CheckDisposed();

            return (short[])this.Execute(new PmaGpioReadBlockMetaCommand(this.MasterBoardPort, baudrate, count));
        }

        /// <summary>
        /// Configures the SyncGen 5 to retrieve <paramref name="count"/> samples from the GPIO port of the PMA at the specified <paramref name="baudrate"/>.
        /// </summary>
        /// <param name="baudrate">The baudrate of the sync gen module.</param>
        /// <param name="count">The number of samples to read.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("PmaGPIO:Read")]
        public void PmaGpioRead(int baudrate, int count, ITransaction transaction)
        {
            if (baudrate <= 0 || baudrate > 1000000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value cannot be negative.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioReadBlockMetaCommand(this.MasterBoardPort, baudrate, count), transaction);
        }

        /// <summary>
        /// Writes the data contained in the mask to the GPIO port of the connected PMA.
        /// </summary>
        /// <param name="mask">Selects the GPIO pins to control.</param>
        /// <param name="value">The 16bit value to write.</param>
        [CommandScripting("PmaGPIO:Write")]
        public void PmaGpioWrite(int mask, int value)
        {
            this.CheckDisposed();

            this.Execute(new PmaGpioWriteMetaCommand(this.MasterBoardPort, mask, value));
        }

        /// <summary>
        /// Writes the data contained in the mask to the GPIO port of the connected PMA.
        /// </summary>
        /// <param name="mask">Selects the GPIO pins to control.</param>
        /// <param name="value">The 16bit value to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("PmaGPIO:Write")]
        public void PmaGpioWrite(int mask, int value, ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioWriteMetaCommand(this.MasterBoardPort, mask, value), transaction);
        }

        /// <summary>
        /// Configures the SyncGen 5 to generate a PMA GPIO write cycle to the PMA's 16 bit GPIOs.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        [CommandScripting("PmaGPIO:Write")]
        public void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite)
        {
            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            this.PmaGpioWrite(baudrate, mask, dataToWrite, 0, dataToWrite.Length);
        }

        /// <summary>
        /// Configures the SyncGen 5 to generate a PMA GPIO write cycle to the PMA's 16 bit GPIOs.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <param name="offset">The offset in <paramref name="dataToWrite"/> to start at.</param>
        /// <param name="count">The number of data words to write from <paramref name="dataToWrite"/>.</param>
        public void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite, int offset, int count)
        {
            if (baudrate <= 0 || baudrate > 1000000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            // The mask is limited to the 16 GPIO pins, 0 to 0xFFFF.
            if (mask < 0 || mask > 0xFFFF)
            {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0)
            {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (dataToWrite.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioWriteBlockMetaCommand(this.MasterBoardPort, baudrate, mask, dataToWrite, offset, count));
        }

        /// <summary>
        /// Configures the SyncGen 5 to generate a PMA GPIO write cycle to the PMA's 16 bit GPIOs.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("PmaGPIO:Write")]
        public void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite, ITransaction transaction)
        {
            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            this.PmaGpioWrite(baudrate, mask, dataToWrite, 0, dataToWrite.Length, transaction);
        }

        /// <summary>
        /// Configures the SyncGen 5 to generate a PMA GPIO write cycle to the PMA's 16 bit GPIOs.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <param name="offset">The offset in <paramref name="dataToWrite"/> to start at.</param>
        /// <param name="count">The number of data words to write from <paramref name="dataToWrite"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        public void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction)
        {
            if (baudrate <= 0 || baudrate > 1000000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            if (mask < 0 || mask > 0xFFFF)
            {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0)
            {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (dataToWrite.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioWriteBlockMetaCommand(this.MasterBoardPort, baudrate, mask, dataToWrite, offset, count), transaction);
        }

        /// <summary>
        /// Uses the GPIO port of the PMA to query a 16 bit data word to the PMA extension module.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <returns>The data read from the PMA's GPIO port.</returns>
        [CommandScripting("PmaGPIO:Query")]
        public short[] PmaGpioQuery(int baudrate, int mask, short[] dataToWrite)
        {
            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            return this.PmaGpioQuery(baudrate, mask, dataToWrite, 0, dataToWrite.Length);
        }

        /// <summary>
        /// Uses the GPIO port of the PMA to query a data block to the PMA extension module.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <param name="offset">The offset in <paramref name="dataToWrite"/> to start at.</param>
        /// <param name="count">The number of data words to write from <paramref name="dataToWrite"/>.</param>
        /// <returns>The data read from the PMA's GPIO port.</returns>
        public short[] PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, int offset, int count)
        {
            if (baudrate <= 0 || baudrate > 1000000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            if (mask < 0 || mask > 0xFFFF)
            {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0)
            {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (dataToWrite.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            this.CheckDisposed();

            return (short[])this.Execute(new PmaGpioQueryMetaCommand(this.MasterBoardPort, baudrate, mask, dataToWrite, offset, count));
        }

        /// <summary>
        /// Uses the GPIO port of the PMA to query a 16 bit data word to the PMA extension module.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PmaGPIO:Query")]
        public void PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, ITransaction transaction)
        {
            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            this.PmaGpioQuery(baudrate, mask, dataToWrite, 0, dataToWrite.Length, transaction);
        }

        /// <summary>
        /// Uses the GPIO port of the PMA to query a data block to the PMA extension module.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">Selectes the GPIO pins to control.</param>
        /// <param name="dataToWrite">The data that shall be written during the cycle.</param>
        /// <param name="offset">The offset in <paramref name="dataToWrite"/> to start at.</param>
        /// <param name="count">The number of data words to write from <paramref name="dataToWrite"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        public void PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction)
        {
            if (baudrate <= 0 || baudrate > 1000000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            if (mask < 0 || mask > 0xFFFF)
            {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (dataToWrite == null)
            {
                throw new ArgumentNullException("dataToWrite");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset is negative.", "offset");
            }

            if (count < 0)
            {
                throw new ArgumentException("Count is negative.", "count");
            }

            if (dataToWrite.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioQueryMetaCommand(this.MasterBoardPort, baudrate, mask, dataToWrite, offset, count), transaction);
        }

        /// <summary>
        /// Uses the SyncGen5 to generate a clock with the index of <paramref name="cycleCount"/> on the pins of the PMA that are indicated
        /// by the supplied bitmask.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">The 16-bit mask determining which pins of the PMA get the clock.</param>
        /// <param name="cycleCount">The number of cycles to generate.</param>
        [CommandScripting("PmaGPIO:Pulse")]
        public void PmaGpioPulse(int baudrate, int mask, int cycleCount)
        {
            // Pulse generation caps the rate at 500000, half the limit of the GPIO read and write
            // calls.
            if (baudrate <= 0 || baudrate > 500000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 1000000.");
            }

            if (mask < 0 || mask > 0xFFFF)
            {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (cycleCount < 0)
            {
                throw new ArgumentException("Cyclecount is negative.", "cycleCount");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioPulseMetaCommand(this.MasterBoardPort, baudrate, mask, cycleCount));
        }

        /// <summary>
        /// Uses the SyncGen5 to generate a clock with the index of <paramref name="cycleCount"/> on the pins of the PMA that are indicated
        /// by the supplied bitmask.
        /// </summary>
        /// <param name="baudrate">The baudrate to configure the SyncGen5 for.</param>
        /// <param name="mask">The 16-bit mask determining which pins of the PMA get the clock.</param>
        /// <param name="cycleCount">The number of cycles to generate.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PmaGPIO:Pulse")]
        public void PmaGpioPulse(int baudrate, int mask, int cycleCount, ITransaction transaction)
        {
            // The upper limit here is 500000, as in the immediate overload.
            if (baudrate <= 0 || baudrate > 500000)
            {
                throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value cannot be less than one or greater than 500000.");
            }

            if (mask < 0 || mask > 0xFFFF)
            {
                throw new ArgumentException("Invalid GPIO mask.", "mask");
            }

            if (cycleCount < 0)
            {
                throw new ArgumentException("Cyclecount is negative.", "cycleCount");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new PmaGpioPulseMetaCommand(this.MasterBoardPort, baudrate, mask, cycleCount), transaction);
        }

        /// <summary>
        /// Programs a program file to the PMA's flash memory.
        /// </summary>
        /// <param name="hexFilePath">The path to the hex file to program.</param>
        /// <exception cref="ArgumentNullException"><paramref name="hexFilePath"/> is a null reference.</exception>
        [CommandScripting("ProgramPma")]
        public void ProgramPma(string hexFilePath)
        {
            if (hexFilePath == null)
            {
                throw new ArgumentNullException("hexFilePath");
            }

            this.CheckDisposed();

            // Flash programming is allowed only in Program or Test mode, judged from the cached
            // mode set by the last reset.
            if (this.operationMode != OperationMode.Program &&
                this.operationMode != OperationMode.Test)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ProgramPma.", this.operationMode));
            }

            // IntelHexFile parses the path before any board command is queued, so parse errors
            // surface before the erase.
            this.ProgramPmaCore(new IntelHexFile(hexFilePath));
        }

        /// <summary>
        /// Programs a program file to the PMA's flash memory.
        /// </summary>
        /// <param name="hexFileContent">The content of the intelhex file.</param>
        /// <exception cref="ArgumentNullException"><paramref name="hexFileContent"/> is a null reference.</exception>
        [CommandScripting("ProgramPmaRaw")]
        public void ProgramPma(byte[] hexFileContent)
        {
            if (hexFileContent == null)
            {
                throw new ArgumentNullException("hexFileContent");
            }

            this.CheckDisposed();

            if (this.operationMode != OperationMode.Program &&
                this.operationMode != OperationMode.Test)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ProgramPma.", this.operationMode));
            }

            // The raw hex content is parsed up front, the same as the path overload.
            this.ProgramPmaCore(new IntelHexFile(hexFileContent));
        }

        /// <summary>
        /// Programs a program file to the PMA's flash memory.
        /// </summary>
        /// <param name="hexFileStream">The stream containing the intelhex file.</param>
        /// <exception cref="ArgumentNullException"><paramref name="hexFileStream"/> is a null reference.</exception>
        public void ProgramPma(Stream hexFileStream)
        {
            if (hexFileStream == null)
            {
                throw new ArgumentNullException("hexFileStream");
            }

            this.CheckDisposed();

            if (this.operationMode != OperationMode.Program &&
                this.operationMode != OperationMode.Test)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ProgramPma.", this.operationMode));
            }

            // The stream is parsed before programming starts. The caller keeps ownership of the
            // stream.
            this.ProgramPmaCore(new IntelHexFile(hexFileStream));
        }

        /// <summary>
        /// Programs a intel hex file to the flash memory according to the current configuration.
        /// </summary>
        /// <param name="hexFile">The HEX file object.</param>
        private void ProgramPmaCore(IntelHexFile hexFile)
        {
            byte[] programData = hexFile.GetProgramData();
            // An image that ends below 0x4000 is written whole from flash address 0x4000; of a
            // larger one the first 0x4000 bytes are skipped.
            int sourceOffset = programData.Length < 0x4000 ? 0 : 0x4000;

            // One transaction collects the whole erase, write and verify sequence, so nothing
            // reaches the board until Execute is called further down.
            ITransaction finalTransaction = this.ConnectedTo.CreateTransaction();

            // Test mode uses its own sequence. It preloads IDATA, skips the status and erase
            // checks, and returns early, so the Program-mode steps below never run for it.
            if (this.operationMode == OperationMode.Test)
            {
                // first put some data to data memory; this may not be erased!
                this.SetIdataBlock(0xE0, new byte[]{ 0x0B, 0xC8, 0x00, 0x0B, 0x37, 0xBF, 0x03 }, finalTransaction);

                // Parameter write; all other values shall remain 0x00
                this.SetIdataBlock(0xF0, new byte[] { 0x14, 0x67, 0x1A, 0x0B, 0x0F, 0xaf, 0x06, 0x03 }, finalTransaction);

                // Mask 3 sets bits 0 and 1, selecting sectors 0 and 1 under the bit-per-sector
                // rule of EraseSectors.
                this.EraseSectors(3, finalTransaction);
                if (programData.Length < 0x4000)
                {
                    this.FlashBlockWrite(0x4000, programData, 0, programData.Length, finalTransaction);
                }
                else
                {
                    // The first 0x4000 bytes of the image are skipped. For example, a 0x5000-byte
                    // image writes 0x1000 bytes starting at flash address 0x4000.
                    this.FlashBlockWrite(0x4000, programData, 0x4000, programData.Length - 0x4000, finalTransaction);
                }

                //// skip first sector because it contains mirrored area and would not allow updating data anymore
                this.FlashBlockRead(0x4000, programData.Length - sourceOffset, finalTransaction);

                // The index picks the fifth queued result, the FlashBlockRead. The commands queued
                // before it are two SetIdataBlock calls, EraseSectors and FlashBlockWrite.
                // Inserting or removing a queued command before the read shifts this index.
                byte[] actual = (byte[])finalTransaction.Execute(this.Timeout)[4];
                // This compares the read-back bytes with the image from sourceOffset onward.
                // actual[0] corresponds to programData[sourceOffset].
                for (int i = 0; i < programData.Length - sourceOffset; i++)
                {
                    if (programData[sourceOffset + i] != actual[i])
                    {
                        throw new ApplicationException("Verify flash failed.");
                    }
                }

                // This return keeps the Test path from falling through into the Program-mode erase
                // and write sequence.
                return;
            }

            // Mask 3 selects sectors 0 and 1. The same mask is passed to CheckErased so that the
            // erase and the check cover the same sectors.
            this.EraseSectors(3, finalTransaction);
            this.ReadStatus(finalTransaction);
            this.CheckErased(3, finalTransaction);
            // skip first sector because it contains ROM lock information
            if (programData.Length < 0x4000)
            {
                this.FlashBlockWrite(0x4000, programData, 0, programData.Length, finalTransaction);
            }
            else
            {
                // Destination address and source offset are both 0x4000, so the first 0x4000 bytes
                // of the image are never written. For example, a 0x6000-byte image writes 0x2000
                // bytes to addresses 0x4000 through 0x5FFF.
                this.FlashBlockWrite(0x4000, programData, 0x4000, programData.Length - 0x4000, finalTransaction);
            }

            this.FlashBlockRead(0x4000, programData.Length - sourceOffset, false, finalTransaction);

            // Every command queued on finalTransaction runs here in one batch, and results come
            // back in queue order. Index 0 is EraseSectors, 1 is ReadStatus, 2 is CheckErased, 3
            // is FlashBlockWrite and 4 is FlashBlockRead. The checks below depend on that order.
            IList results = finalTransaction.Execute(this.Timeout);
            // A nonzero error count in the queued status read fails the programming run, even
            // though the write and read already ran on the board.
            if (((Status)results[1]).ErrorCount > 0)
            {
                throw new ApplicationException("ReadStatus failed.");
            }

            // CheckErased reports zero when the selected sectors are blank. Any other value aborts
            // before the verify.
            if ((int)results[2] != 0)
            {
                throw new ApplicationException("CheckErased failed.");
            }

            {
                byte[] actual = (byte[])results[4];
                for (int i = 0; i < programData.Length - sourceOffset; i++)
                {
                    if (programData[sourceOffset + i] != actual[i])
                    {
                        throw new ApplicationException("Verify flash failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the PMA multiplexer to a specific value.
        /// </summary>
        /// <param name="value">The mux value to set.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("Multiplexer:Set")]
        public void SetMultiplexer(int value)
        {
            if (value < 0 || value > 0xFF)
            {
                throw new ArgumentOutOfRangeException("value", value, "Value must be between zero and 0xFF.");
            }

            this.CheckDisposed();

            this.Execute(new SetMultiplexerCommand(value));
        }

        /// <summary>
        /// Sets the PMA multiplexer to a specific value.
        /// </summary>
        /// <param name="value">The mux value to set.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Multiplexer:Set")]
        public void SetMultiplexer(int value, ITransaction transaction)
        {
            if (value < 0 || value > 0xFF)
            {
                throw new ArgumentOutOfRangeException("value", value, "Value must be between zero and 0xFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SetMultiplexerCommand(value), transaction);
        }

        /// <summary>
        /// Enables the clock oscillator of the PMA.
        /// </summary>
        [CommandScripting("ClockOscillator:Enable")]
        public void EnableClockOscillator()
        {
            this.CheckDisposed();

            this.Execute(new SetClockOscEnabledMetaCommand(this.MasterBoardPort, true));
        }

        /// <summary>
        /// Enables the clock oscillator of the PMA.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ClockOscillator:Enable")]
        public void EnableClockOscillator(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SetClockOscEnabledMetaCommand(this.MasterBoardPort, true), transaction);
        }

        /// <summary>
        /// Disables the clock oscillator of the PMA.
        /// </summary>
        [CommandScripting("ClockOscillator:Disable")]
        public void DisableClockOscillator()
        {
            this.CheckDisposed();

            this.Execute(new SetClockOscEnabledMetaCommand(this.MasterBoardPort, false));
        }

        /// <summary>
        /// Disables the clock oscillator of the PMA.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ClockOscillator:Disable")]
        public void DisableClockOscillator(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new SetClockOscEnabledMetaCommand(this.MasterBoardPort, false), transaction);
        }

        /// <summary>
        /// Resets the SP35's internal PP2 state machine.
        /// </summary>
        [CommandScripting("PP2Counter:Reset")]
        public void ResetPp2Counter()
        {
            this.CheckDisposed();

            this.Execute(new ResetPp2CounterCommand());
        }

        /// <summary>
        /// Resets the SP35's internal PP2 state machine.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PP2Counter:Reset")]
        public void ResetPp2Counter(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new ResetPp2CounterCommand(), transaction);
        }

        /// <summary>
        /// Reads the current value of the PP2 counter.
        /// </summary>
        /// <returns>The current PP2 counter value.</returns>
        [CommandScripting("PP2Counter:Read")]
        public int ReadPp2Counter()
        {
            this.CheckDisposed();

            return (int)this.Execute(new ReadPp2CounterCommand());
        }

        /// <summary>
        /// Reads the current value of the PP2 counter.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PP2Counter:Read")]
        public void ReadPp2Counter(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new ReadPp2CounterCommand(), transaction);
        }

        /// <summary>
        /// Reads a whole line of Flash in the current memory move (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to read from.</param>
        /// <returns>A byte array with the 32 bytes of Flash.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        [CommandScripting("Flash:ReadLine")]
        public byte[] FlashLineRead(int address)
        {
            return this.FlashLineRead(address, false);
        }

        /// <summary>
        /// Reads a whole line of Flash in the current memory move (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to read from.</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <returns>A byte array with the 32 bytes of Flash.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        [CommandScripting("Flash:ReadLine")]
        public byte[] FlashLineRead(int address, bool isReduced)
        {
            byte[] result = null;
            // The range is checked before the mode, so a bad address is reported even when the
            // mode is also wrong.
            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between zero and 0xFFFF.");
            }

            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashLineRead.", this.operationMode));
            }

            this.CheckDisposed();

            // Test mode sends the reduced flag, while the Program-mode command takes no such flag.
            switch (this.operationMode)
            {
                case OperationMode.Test:
                    result = (byte[])this.Execute(new FlashLineReadTestMetaCommand(address, isReduced));
                    break;

                case OperationMode.Program:
                    result = (byte[])this.Execute(new FlashLineReadProgramMetaCommand(address));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a whole line of Flash in the current memory move (mirrored area depending on FMOD setting)
        /// asynchronously in a transaction.
        /// </summary>
        /// <param name="address">The 14bit address to read from.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:ReadLine")]
        public void FlashLineRead(int address, ITransaction transaction)
        {
            this.FlashLineRead(address, false, transaction);
        }

        /// <summary>
        /// Reads a whole line of Flash in the current memory move (mirrored area depending on FMOD setting)
        /// asynchronously in a transaction.
        /// </summary>
        /// <param name="address">The 14bit address to read from.</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:ReadLine")]
        public void FlashLineRead(int address, bool isReduced, ITransaction transaction)
        {
            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between zero and 0xFFFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashLineRead.", this.operationMode));
            }

            this.CheckDisposed();

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new FlashLineReadTestMetaCommand(address, isReduced), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new FlashLineReadProgramMetaCommand(address), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a block of Flash in the current memory move (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to start at.</param>
        /// <param name="count">The number of bytes to read (1 - 512).</param>
        /// <returns>A byte array with the read bytes of Flash.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFFFF.</para>
        /// </exception>
        [CommandScripting("Flash:Read")]
        public byte[] FlashBlockRead(int address, int count)
        {
            return this.FlashBlockRead(address, count, false);
        }

        /// <summary>
        /// Reads a block of Flash in the current memory move (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to start at.</param>
        /// <param name="count">The number of bytes to read (1 - 512).</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <returns>A byte array with the read bytes of Flash.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFFFF.</para>
        /// </exception>
        [CommandScripting("Flash:Read")]
        public byte[] FlashBlockRead(int address, int count, bool isReduced)
        {
            byte[] result = null;
            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between zero and 0xFFFF.");
            }

            // Counts from 0 to 0xFFFF pass this check, whatever limits the board itself applies.
            if (count < 0 || count > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value must be between zero and 0xFFFF.");
            }

            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashRead.", this.operationMode));
            }

            this.CheckDisposed();

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    result = (byte[])this.Execute(new FlashBlockReadTestMetaCommand(address, count, isReduced));
                    break;

                case OperationMode.Program:
                    result = (byte[])this.Execute(new FlashBlockReadProgramMetaCommand(address, count));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a block of Flash in the current memory move (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to start at.</param>
        /// <param name="count">The number of bytes to read (1 - 512).</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFFFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:Read")]
        public void FlashBlockRead(int address, int count, ITransaction transaction)
        {
            this.FlashBlockRead(address, count, false, transaction);
        }

        /// <summary>
        /// Reads a block of Flash in the current memory move (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to start at.</param>
        /// <param name="count">The number of bytes to read (1 - 512).</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFFFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:Read")]
        public void FlashBlockRead(int address, int count, bool isReduced, ITransaction transaction)
        {
            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between zero and 0xFFFF.");
            }

            if (count < 0 || count > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("count", count, "Value must be between zero and 0xFFFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashRead.", this.operationMode));
            }

            this.CheckDisposed();

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new FlashBlockReadTestMetaCommand(address, count, isReduced), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new FlashBlockReadProgramMetaCommand(address, count), transaction);
                    break;
            }
        }

        /// <summary>
        /// Writes up to 32 bytes to Flash at the specified address in the current mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to, needs to be a multiple of 20h.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.</exception>
        [CommandScripting("Flash:WriteLine")]
        public void FlashLineWrite(int address, byte[] dataArray)
        {
            this.FlashLineWrite(address, dataArray, 0, dataArray.Length);
        }

        /// <summary>
        /// Writes up to 32 bytes to Flash at the specified address in the current mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to, needs to be a multiple of 20h.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <param name="offset">The index position within dataArray to start from.</param>
        /// <param name="count">The index position at which to stop reading from dataArray.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.</exception>
        public void FlashLineWrite(int address, byte[] dataArray, int offset, int count)
        {
            // There is no argument or disposal check here. Validation is left to the command
            // constructors and to Execute.
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashLineWrite.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new FlashLineWriteTestMetaCommand(address, dataArray, offset, count));
                    break;

                case OperationMode.Program:
                    this.Execute(new FlashLineWriteProgramMetaCommand(address, dataArray, offset, count));
                    break;
            }
        }

        /// <summary>
        /// Writes up to 32 bytes to Flash at the specified address in the current mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to, needs to be a multiple of 20h.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        [CommandScripting("Flash:WriteLine")]
        public void FlashLineWrite(int address, byte[] dataArray, ITransaction transaction)
        {
            this.FlashLineWrite(address, dataArray, 0, dataArray.Length, transaction);
        }

        /// <summary>
        /// Writes up to 32 bytes to Flash at the specified address in the current mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to, needs to be a multiple of 20h.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <param name="offset">The index position within dataArray to start from.</param>
        /// <param name="count">The index position at which to stop reading from dataArray.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        public void FlashLineWrite(int address, byte[] dataArray, int offset, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashLineWrite.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new FlashLineWriteTestMetaCommand(address, dataArray, offset, count), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new FlashLineWriteProgramMetaCommand(address, dataArray, offset, count), transaction);
                    break;
            }
        }

        /// <summary>
        /// Writes any number of bytes to Flash at the specified address in the current memory mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.</exception>
        [CommandScripting("Flash:Write")]
        public void FlashBlockWrite(int address, byte[] dataArray)
        {
            this.FlashBlockWrite(address, dataArray, 0, dataArray.Length);
        }

        /// <summary>
        /// Writes any number of bytes to Flash at the specified address in the current memory mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <param name="offset">The index position within dataArray to start from.</param>
        /// <param name="count">The index position at which to stop reading from dataArray.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.</exception>
        public void FlashBlockWrite(int address, byte[] dataArray, int offset, int count)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashLineWrite.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Outside a transaction the block is split into 32-byte flash lines. For
                    // example, count 70 gives writes of 32 and 32 bytes and then a final 6 bytes.
                    // Address and offset advance by 32 each pass.
                    for (; count >= 32; count -= 32)
                    {
                        this.Execute(new FlashLineWriteTestMetaCommand(address, dataArray, offset, 32));
                        address += 32;
                        offset += 32;
                    }

                    // This writes the leftover tail shorter than one line. A count that is an
                    // exact multiple of 32 leaves nothing here.
                    if (count > 0)
                    {
                        this.Execute(new FlashLineWriteTestMetaCommand(address, dataArray, offset, count));
                    }

                    break;

                case OperationMode.Program:
                    // Same 32-byte line splitting as the Test branch. For example, count 40 gives
                    // one 32-byte write and then an 8-byte write at address + 32.
                    for (; count >= 32; count -= 32)
                    {
                        this.Execute(new FlashLineWriteProgramMetaCommand(address, dataArray, offset, 32));
                        address += 32;
                        offset += 32;
                    }

                    if (count > 0)
                    {
                        this.Execute(new FlashLineWriteProgramMetaCommand(address, dataArray, offset, count));
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes any number of bytes to Flash at the specified address in the current memory mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        [CommandScripting("Flash:Write")]
        public void FlashBlockWrite(int address, byte[] dataArray, ITransaction transaction)
        {
            this.FlashBlockWrite(address, dataArray, 0, dataArray.Length, transaction);
        }

        /// <summary>
        /// Writes any number of bytes to Flash at the specified address in the current memory mode (mirrored area depending on FMOD setting).
        /// </summary>
        /// <param name="address">The 14bit address to write to.</param>
        /// <param name="dataArray">A byte array with the data to be written.</param>
        /// <param name="offset">The index position within dataArray to start from.</param>
        /// <param name="count">The index position at which to stop reading from dataArray.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataArray"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        public void FlashBlockWrite(int address, byte[] dataArray, int offset, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method FlashLineWrite.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new FlashBlockWriteTestMetaCommand(address, dataArray, offset, count), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new FlashBlockWriteProgramMetaCommand(address, dataArray, offset, count), transaction);
                    break;
            }
        }

        /// <summary>
        /// Checks whether sectors are completely erased and whether all Flash cells are set to all-ones.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to verify (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <returns>A value indicating whether all Flash cells are erased.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("Flash:CheckErased")]
        public int CheckErased(int sectors)
        {
            int result = 0;

            // The mode check is the only validation. Sector mask range checks, if any, happen in
            // the command.
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method CheckErased.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    result = (int)this.Execute(new CheckErasedTestMetaCommand(sectors));
                    break;

                case OperationMode.Program:
                    result = (int)this.Execute(new CheckErasedProgramMetaCommand(sectors));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks whether sectors are completely erased and whether all Flash cells are set to all-ones.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to verify (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:CheckErased")]
        public void CheckErased(int sectors, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method CheckErased.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new CheckErasedTestMetaCommand(sectors), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new CheckErasedProgramMetaCommand(sectors), transaction);
                    break;
            }
        }

        /// <summary>
        /// Erases a whole Flash sector according to the specified bit mask.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to erase (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("Flash:Erase")]
        public void EraseSectors(int sectors)
        {
            ((IPMA5110Device)this).EraseSectors(sectors, false);
        }

        /// <summary>
        /// Erases a whole Flash sector according to the specified bit mask.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to erase (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:Erase")]
        public void EraseSectors(int sectors, ITransaction transaction)
        {
            ((IPMA5110Device)this).EraseSectors(sectors, false, transaction);
        }

        /// <summary>
        /// Erases a whole Flash sector according to the specified bit mask.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to erase (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("Flash:EraseReducedSp3x")]
        int ISP35Device.EraseSectors(int sectors, bool isReduced)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method EraseSectors.", this.operationMode));
            }

            switch (this.operationMode)
            {
                // Only the SP3x path passes the revision flag, true when the DUT revision is
                // Sp37A1. The PMA5110 interface always passes false.
                case OperationMode.Test:
                    return (int)this.Execute(
                        new EraseSectorsTestMetaCommand(sectors, isReduced, this.dutRevision == DutRevision.Sp37A1));

                case OperationMode.Program:
                    return (int)this.Execute(new EraseSectorsProgramMetaCommand(sectors));
            }

            // This is reached only if the mode check above and the switch disagree. Both accept
            // only Test and Program.
            return 0;
        }

        /// <summary>
        /// Erases a whole Flash sector according to the specified bit mask.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to erase (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:EraseReducedSp3x")]
        void ISP35Device.EraseSectors(int sectors, bool isReduced, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method EraseSectors.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(
                        new EraseSectorsTestMetaCommand(sectors, isReduced, this.dutRevision == DutRevision.Sp37A1), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new EraseSectorsProgramMetaCommand(sectors), transaction);
                    break;
            }
        }

        /// <summary>
        /// Erases a whole Flash sector according to the specified bit mask.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to erase (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("Flash:EraseReducedPma")]
        void IPMA5110Device.EraseSectors(int sectors, bool isReduced)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method EraseSectors.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // On the PMA5110 path the revision flag is always false, independent of
                    // DutRevision.
                    this.Execute(
                        new EraseSectorsTestMetaCommand(sectors, isReduced, false));
                    break;

                case OperationMode.Program:
                    this.Execute(new EraseSectorsProgramMetaCommand(sectors));
                    break;
            }
        }

        /// <summary>
        /// Erases a whole Flash sector according to the specified bit mask.
        /// </summary>
        /// <param name="sectors">Bitmask for the sectors to erase (bit per sector), e.g. '0000 0010b' for sector 1 only.</param>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="sectors"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("Flash:EraseReducedPma")]
        void IPMA5110Device.EraseSectors(int sectors, bool isReduced, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method EraseSectors.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(
                        new EraseSectorsTestMetaCommand(sectors, isReduced, false), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new EraseSectorsProgramMetaCommand(sectors), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a single byte from IDATA at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to read from.</param>
        /// <returns>The value read from I-Data address.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("IData:Read")]
        public int ReadIdata(int address)
        {
            int result = 0;
            // IDATA access needs Test or Debug mode, unlike flash, which needs Test or Program.
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    result = (int)this.Execute(new ReadIdataTestMetaCommand(address));
                    break;

                case OperationMode.Debug:
                    result = (int)this.Execute(new ReadIdataDebugMetaCommand(address));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a single byte from IDATA at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to read from.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("IData:Read")]
        public void ReadIdata(int address, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new ReadIdataTestMetaCommand(address), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new ReadIdataDebugMetaCommand(address), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a block of bytes from IDATA at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to start at.</param>
        /// <param name="count">Amount of byte values to read from IDATA.</param>
        /// <returns>A byte array with the read bytes.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// </exception>
        [CommandScripting("IData:ReadBlock")]
        public byte[] ReadIdataBlock(int address, int count)
        {
            byte[] result = null;

            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Block the commands, since the next relies on the previous' execution being completed
                    result = (byte[])this.Execute(new ReadMultipleRegistersCommand(39, address, count)); // Cmd: P1X_IDWR
                    break;

                case OperationMode.Debug:
                    result = (byte[])this.Execute(new ReadMultipleRegistersCommand(9, address, count)); // Cmd: DBG_IDWR
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a block of bytes from IDATA at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to start at.</param>
        /// <param name="count">Amount of byte values to read from IDATA.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("IData:ReadBlock")]
        public void ReadIdataBlock(int address, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Block the commands, since the next relies on the previous' execution being completed
                    this.Execute(new ReadMultipleRegistersCommand(39, address, count), transaction); // Cmd: P1X_IDWR
                    break;

                case OperationMode.Debug:
                    this.Execute(new ReadMultipleRegistersCommand(9, address, count), transaction); // Cmd: DBG_IDWR
                    break;
            }
        }

        /// <summary>
        /// Sets the specified value into IDATA at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="data">The 8xbit data that will be written to <paramref name="address"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("IData:Set")]
        public void SetIdata(int address, int data)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new SetIdataTestMetaCommand(address, data));
                    break;

                case OperationMode.Debug:
                    this.Execute(new SetIdataDebugMetaCommand(address, data));
                    break;
            }
        }

        /// <summary>
        /// Sets the specified value into IDATA at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="data">The 8bit data that will be written to <paramref name="address"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("IData:Set")]
        public void SetIdata(int address, int data, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new SetIdataTestMetaCommand(address, data), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new SetIdataDebugMetaCommand(address, data), transaction);
                    break;
            }
        }

        /// <summary>
        /// Sets the specified data buffer into the IDATA section at the specified address.
        /// </summary>
        /// <param name="address">The start address to write to.</param>
        /// <param name="buffer">The content for the IDATA content area.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("IData:SetBlock")]
        public void SetIdataBlock(int address, byte[] buffer)
        {
            this.SetIdataBlock(address, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sets the specified data buffer into the IDATA section at the specified address.
        /// </summary>
        /// <param name="address">The start address to write to.</param>
        /// <param name="buffer">The content for the IDATA content area.</param>
        /// <param name="offset">The start position in <paramref name="buffer"/> to start reading from.</param>
        /// <param name="count">The number of bytes to read from <paramref name="buffer"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.
        /// <para>-or-</para><para><paramref name="offset"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para><para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para><para>The sum of <paramref name="address"/> and <paramref name="count"/> is greater than 0xFF.</para>
        /// </exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        public void SetIdataBlock(int address, byte[] buffer, int offset, int count)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // The command code differs by mode, and address, offset and count pass
                    // straight through unvalidated here.
                    this.Execute(new WriteMultipleRegistersCommand(36, address, buffer, offset, count));
                    break;

                case OperationMode.Debug:
                    this.Execute(new WriteMultipleRegistersCommand(6, address, buffer, offset, count));
                    break;
            }
        }

        /// <summary>
        /// Sets the specified data buffer into the IDATA section at the specified address.
        /// </summary>
        /// <param name="address">The start address to write to.</param>
        /// <param name="buffer">The content for the IDATA content area.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        [CommandScripting("IData:SetBlock")]
        public void SetIdataBlock(int address, byte[] buffer, ITransaction transaction)
        {
            this.SetIdataBlock(address, buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Sets the specified data buffer into the IDATA section at the specified address.
        /// </summary>
        /// <param name="address">The start address to write to.</param>
        /// <param name="buffer">The content for the IDATA content area.</param>
        /// <param name="offset">The start position in <paramref name="buffer"/> to start reading from.</param>
        /// <param name="count">The number of bytes to read from <paramref name="buffer"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        public void SetIdataBlock(int address, byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetIdata.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new WriteMultipleRegistersCommand(36, address, buffer, offset, count), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new WriteMultipleRegistersCommand(6, address, buffer, offset, count), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a single byte from SFR at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to read from.</param>
        /// <returns>The byte at the specified address.</returns>
        /// <exception cref="ArgumentException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("SFR:Read")]
        public int ReadSfr(int address)
        {
            int result = 0;
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    result = (int)this.Execute(new ReadSfrTestMetaCommand(address));
                    break;

                case OperationMode.Debug:
                    result = (int)this.Execute(new ReadSfrDebugMetaCommand(address));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a single byte from SFR at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to read from.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("SFR:Read")]
        public void ReadSfr(int address, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new ReadSfrTestMetaCommand(address), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new ReadSfrDebugMetaCommand(address), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a block of bytes starting at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to start at.</param>
        /// <param name="count">Amount of byte values to read.</param>
        /// <returns>A byte array with the read bytes.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// </exception>
        [CommandScripting("SFR:ReadBlock")]
        public byte[] ReadSfrBlock(int address, int count)
        {
            byte[] result = null;
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Block the commands, since the next relies on the previous' execution being completed
                    result = (byte[])this.Execute(new ReadMultipleRegistersCommand(45, address, count)); // Cmd: P1X_FUNWR
                    break;

                case OperationMode.Debug:
                    result = (byte[])this.Execute(new ReadMultipleRegistersCommand(3, address, count)); // Cmd: DBG_FUNWR
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a block of bytes starting at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to start at.</param>
        /// <param name="count">Amount of byte values to read.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("SFR:ReadBlock")]
        public void ReadSfrBlock(int address, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Block the commands, since the next relies on the previous' execution being completed
                    this.Execute(new ReadMultipleRegistersCommand(45, address, count), transaction); // Cmd: P1X_FUNWR
                    break;

                case OperationMode.Debug:
                    this.Execute(new ReadMultipleRegistersCommand(3, address, count), transaction); // Cmd: DBG_FUNWR
                    break;
            }
        }

        /// <summary>
        /// Sets the specified value into SFR at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="data">The 8bit value.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        [CommandScripting("SFR:Set")]
        public void SetSfr(int address, int data)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new SetSfrTestMetaCommand(address, data));
                    break;

                case OperationMode.Debug:
                    this.Execute(new SetSfrDebugMetaCommand(address, data));
                    break;
            }
        }

        /// <summary>
        /// Sets the specified value into SFR at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="data">The 8bit value.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("SFR:Set")]
        public void SetSfr(int address, int data, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new SetSfrTestMetaCommand(address, data), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new SetSfrDebugMetaCommand(address, data), transaction);
                    break;
            }
        }

        /// <summary>
        /// Sets the specified data into the SFR content area at the specified 8bit address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="buffer">The 8xbit data buffer that will be written to <paramref name="address"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("SFR:SetBlock")]
        public void SetSfrBlock(int address, byte[] buffer)
        {
            this.SetSfrBlock(address, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sets the specified data buffer into the SFR content area at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="buffer">The 8xbit data buffer that will be written to <paramref name="address"/>.</param>
        /// <param name="offset">The 8bit index position within buffer to start reading from.</param>
        /// <param name="count">The number of bytes to transfer starting with <paramref name="offset"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.
        /// <para>-or-</para><para><paramref name="offset"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para><para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// <para>-or-</para><para>The sum of <paramref name="address"/> and <paramref name="count"/> is greater than 0xFF.</para>
        /// </exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        public void SetSfrBlock(int address, byte[] buffer, int offset, int count)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new WriteMultipleRegistersCommand(42, address, buffer, offset, count));
                    break;

                case OperationMode.Debug:
                    this.Execute(new WriteMultipleRegistersCommand(0, address, buffer, offset, count));
                    break;
            }
        }

        /// <summary>
        /// Sets the specified data into the SFR content area at the specified 8bit address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="buffer">The 8xbit data buffer that will be written to <paramref name="address"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        [CommandScripting("SFR:SetBlock")]
        public void SetSfrBlock(int address, byte[] buffer, ITransaction transaction)
        {
            this.SetSfrBlock(address, buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Sets the specified data buffer into the SFR content area at the specified address.
        /// </summary>
        /// <param name="address">The 8bit address to write to.</param>
        /// <param name="buffer">The 8xbit data buffer that will be written to <paramref name="address"/>.</param>
        /// <param name="offset">The 8bit index position within buffer to start reading from.</param>
        /// <param name="count">The number of bytes to transfer starting with <paramref name="offset"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFF.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        public void SetSfrBlock(int address, byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetSfr.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new WriteMultipleRegistersCommand(42, address, buffer, offset, count), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new WriteMultipleRegistersCommand(0, address, buffer, offset, count), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a single byte from XDATA at the specified address.
        /// </summary>
        /// <param name="address">The 16bit address to read from.</param>
        /// <returns>The value read from address.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        [CommandScripting("XData:Read")]
        public int ReadXData(int address)
        {
            int result = 0;
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    result = (int)this.Execute(new ReadXDataTestMetaCommand(address));
                    break;

                case OperationMode.Debug:
                    result = (int)this.Execute(new ReadXDataDebugMetaCommand(address));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a single byte from XDATA at the specified address.
        /// </summary>
        /// <param name="address">The 16bit address to read from.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("XData:Read")]
        public void ReadXData(int address, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new ReadXDataTestMetaCommand(address), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new ReadXDataDebugMetaCommand(address), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads a sequence of bytes from XDATA.
        /// </summary>
        /// <param name="address">The 16bit address to start at.</param>
        /// <param name="count">The number of bytes to read (1 - 255).</param>
        /// <returns>Byte array with read values from XDATA.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// </exception>
        [CommandScripting("XData:ReadBlock")]
        public byte[] ReadXDataBlock(int address, int count)
        {
            byte[] result = null;

            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Block the commands, since the next relies on the previous' execution being completed
                    result = (byte[])this.Execute(new ReadMultipleRegistersCommand(69, address, count)); // Cmd: P1X_6A
                    break;

                case OperationMode.Debug:
                    result = (byte[])this.Execute(new ReadMultipleRegistersCommand(30, address, count)); // Cmd: DBG_1E
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a sequence of bytes from XDATA.
        /// </summary>
        /// <param name="address">The 16bit address to start at.</param>
        /// <param name="count">The number of bytes to read (1 - 255).</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="address"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="count"/> is negative or greater than 0xFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is a null reference.</exception>
        [CommandScripting("XData:ReadBlock")]
        public void ReadXDataBlock(int address, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method ReadXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    // Block the commands, since the next relies on the previous' execution being completed
                    this.Execute(new ReadMultipleRegistersCommand(69, address, count), transaction); // Cmd: P1X_6A
                    break;

                case OperationMode.Debug:
                    this.Execute(new ReadMultipleRegistersCommand(30, address, count), transaction); // Cmd: DBG_1E
                    break;
            }
        }

        /// <summary>
        /// Sets the specified value into XDATA at the specified address.
        /// </summary>
        /// <param name="address">The 16bit address to write to.</param>
        /// <param name="data">The 8bit data that will be written to <paramref name="address"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        [CommandScripting("XData:Set")]
        public void SetXData(int address, int data)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new SetXDataTestMetaCommand(address, data));
                    break;

                case OperationMode.Debug:
                    this.Execute(new SetXDataDebugMetaCommand(address, data));
                    break;
            }
        }

        /// <summary>
        /// Sets the specified value into XDATA at the specified address.
        /// </summary>
        /// <param name="address">The 16bit address to write to.</param>
        /// <param name="data">The 8bit data that will be written to <paramref name="address"/>.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        [CommandScripting("XData:Set")]
        public void SetXData(int address, int data, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new SetXDataTestMetaCommand(address, data), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new SetXDataDebugMetaCommand(address, data), transaction);
                    break;
            }
        }

        /// <summary>
        /// Sets the specified XDATA buffer at the given address.
        /// </summary>
        /// <param name="address">The address to start writing to.</param>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        [CommandScripting("XData:SetBlock")]
        public void SetXDataBlock(int address, byte[] buffer)
        {
            this.SetXDataBlock(address, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sets the specified XDATA buffer at the given address.
        /// </summary>
        /// <param name="address">The address to start writing to.</param>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="offset">The position to start at within buffer.</param>
        /// <param name="count">The number of bytes to write starting from offset.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.
        /// <para>-or-</para><para><paramref name="offset"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para><para><paramref name="count"/> is negative or greater than 0xFFFF.</para>
        /// <para>-or-</para><para>The sum of <paramref name="address"/> and <paramref name="count"/> is greater than 0xFFFF.</para>
        /// </exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.</exception>
        public void SetXDataBlock(int address, byte[] buffer, int offset, int count)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new WriteMultipleRegistersCommand(66, address, buffer, offset, count));
                    break;

                case OperationMode.Debug:
                    this.Execute(new WriteMultipleRegistersCommand(27, address, buffer, offset, count));
                    break;
            }
        }

        /// <summary>
        /// Sets the specified XDATA buffer at the given address.
        /// </summary>
        /// <param name="address">The address to start writing to.</param>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        [CommandScripting("XData:SetBlock")]
        public void SetXDataBlock(int address, byte[] buffer, ITransaction transaction)
        {
            this.SetXDataBlock(address, buffer, 0, buffer.Length, transaction);
        }

        /// <summary>
        /// Sets the specified XDATA buffer at the given address.
        /// </summary>
        /// <param name="address">The address to start writing to.</param>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="offset">The position to start at within buffer.</param>
        /// <param name="count">The number of bytes to write starting from offset.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the length of <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is a null reference.</para></exception>
        public void SetXDataBlock(int address, byte[] buffer, int offset, int count, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Test &&
                this.operationMode != OperationMode.Debug)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetXData.", this.operationMode));
            }

            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new WriteMultipleRegistersCommand(66, address, buffer, offset, count), transaction);
                    break;

                case OperationMode.Debug:
                    this.Execute(new WriteMultipleRegistersCommand(27, address, buffer, offset, count), transaction);
                    break;
            }
        }

        /// <summary>
        /// Reads all software accessible 8051 registers as well as the registers mapped to IDATA.
        /// </summary>
        /// <returns>A structure containing all accessible 8051 registers.</returns>
        public Registers8051 ReadRegisters()
        {
            this.CheckDisposed();

            Registers8051 result;
            // The register reads are batched so the PC and the SFRs are sampled in one board round
            // trip, in a fixed order.
            ITransaction transaction = this.ConnectedTo.CreateTransaction();
            this.ReadPc(transaction);
            this.ReadSfr(0xD0, transaction);
            this.ReadSfr(0xE0, transaction);
            this.ReadSfr(0xF0, transaction);
            this.ReadSfr(0x81, transaction);
            this.ReadSfr(0x82, transaction);
            this.ReadSfr(0x83, transaction);

            // The seven queued reads come back in queue order. Index 0 is the PC, then PSW (0xD0),
            // ACC (0xE0), B (0xF0), SP (0x81), DPL (0x82) and DPH (0x83).
            IList received = transaction.Execute(this.Timeout);

            result = new Registers8051();
            result.programCounter = (int)received[0];
            result.programStatusWord = (int)received[1];
            result.accumulator = (int)received[2];
            result.registerB = (int)received[3];
            result.stackPointer = (int)received[4];
            // DPH at index 6 forms the high byte and DPL at index 5 the low byte. For example, DPH
            // 0x12 and DPL 0x34 give 0x1234.
            result.dataPointer = ((int)received[6] << 8) | (int)received[5];
            // PSW bits 3 and 4 select the active register bank, and bank n lives at IDATA 8 * n.
            // For example, PSW 0x18 selects bank 3 at 0x18.
            switch (result.programStatusWord >> 3 & 0x03)
            {
                case 0:
                    // This bank read is a separate, immediate Execute made after the transaction
                    // has finished. Like ReadIdataBlock, it needs Test or Debug mode.
                    result.registers = this.ReadIdataBlock(0x00, 8);
                    break;

                case 1:
                    result.registers = this.ReadIdataBlock(0x08, 8);
                    break;

                case 2:
                    result.registers = this.ReadIdataBlock(0x10, 8);
                    break;

                case 3:
                    result.registers = this.ReadIdataBlock(0x18, 8);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoint polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint">The breakpoint to set on the current program counter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="breakpoint"/> is less than 0 or greater than 0xFFFF.</exception>
        [CommandScripting("PollBreakpointPMA5110")]
        void IPMA5110Device.PollBreakpoint(int breakpoint)
        {
            // A breakpoint address must fit in 16 bits.
            if (breakpoint < 0 || breakpoint > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint", breakpoint, "Value cannot be negative or more than 0xFFFF.");
            }

            this.CheckDisposed();

            // The boolean selects the PMA5110 variant of polling, while the SP35 interface sends
            // false.
            this.Execute(new BreakpointPollingCommand(breakpoint, true));
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoint polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint">The breakpoint to set on the current program counter.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="breakpoint"/> is less than 0 or greater than 0xFFFF.</exception>
        [CommandScripting("PollBreakpointSP35")]
        void ISP35Device.PollBreakpoint(int breakpoint)
        {
            if (breakpoint < 0 || breakpoint > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint", breakpoint, "Value cannot be negative or more than 0xFFFF.");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint, false));
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoint polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint">The breakpoint to set on the current program counter.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="breakpoint"/> is less than 0 or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        [CommandScripting("PollBreakpointPMA5110")]
        void IPMA5110Device.PollBreakpoint(int breakpoint, ITransaction transaction)
        {
            if (breakpoint < 0 || breakpoint > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint", breakpoint, "Value cannot be negative or more than 0xFFFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint, true), transaction);
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoint polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint">The breakpoint to set on the current program counter.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="breakpoint"/> is less than 0 or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        [CommandScripting("PollBreakpointSP35")]
        void ISP35Device.PollBreakpoint(int breakpoint, ITransaction transaction)
        {
            if (breakpoint < 0 || breakpoint > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint", breakpoint, "Value cannot be negative or more than 0xFFFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint, false), transaction);
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoints polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint1">First breakpoint.</param>
        /// <param name="breakpoint2">Second breakpoint.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="breakpoint1"/> is less than 0 or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="breakpoint2"/> is less than 0 or greater than 0xFFFF.</para>
        /// </exception>
        [CommandScripting("PollBreakpointsPMA5110")]
        void IPMA5110Device.PollBreakpoints(int breakpoint1, int breakpoint2)
        {
            if (breakpoint1 < 0 || breakpoint1 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint1", breakpoint1, "Value cannot be negative or more than 0xFFFF.");
            }

            if (breakpoint2 < 0 || breakpoint2 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint2", breakpoint2, "Value cannot be negative or more than 0xFFFF.");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint1, breakpoint2, true));
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoints polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint1">First breakpoint.</param>
        /// <param name="breakpoint2">Second breakpoint.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="breakpoint1"/> is less than 0 or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="breakpoint2"/> is less than 0 or greater than 0xFFFF.</para>
        /// </exception>
        [CommandScripting("PollBreakpointsSP35")]
        void ISP35Device.PollBreakpoints(int breakpoint1, int breakpoint2)
        {
            if (breakpoint1 < 0 || breakpoint1 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint1", breakpoint1, "Value cannot be negative or more than 0xFFFF.");
            }

            if (breakpoint2 < 0 || breakpoint2 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint2", breakpoint2, "Value cannot be negative or more than 0xFFFF.");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint1, breakpoint2, false));
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoints polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint1">First breakpoint.</param>
        /// <param name="breakpoint2">Second breakpoint.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="breakpoint1"/> is less than 0 or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="breakpoint2"/> is less than 0 or greater than 0xFFFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        [CommandScripting("PollBreakpointsPMA5110")]
        void IPMA5110Device.PollBreakpoints(int breakpoint1, int breakpoint2, ITransaction transaction)
        {
            if (breakpoint1 < 0 || breakpoint1 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint1", breakpoint1, "Value cannot be negative or more than 0xFFFF.");
            }

            if (breakpoint2 < 0 || breakpoint2 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint2", breakpoint2, "Value cannot be negative or more than 0xFFFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint1, breakpoint2, true), transaction);
        }

        /// <summary>
        /// Applies the enforcement of fw breakpoints polling to the current program counter.
        /// </summary>
        /// <param name="breakpoint1">First breakpoint.</param>
        /// <param name="breakpoint2">Second breakpoint.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="breakpoint1"/> is less than 0 or greater than 0xFFFF.</para>
        /// <para>-or-</para>
        /// <para><paramref name="breakpoint2"/> is less than 0 or greater than 0xFFFF.</para>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="transaction"/> is null.</exception>
        [CommandScripting("PollBreakpointsSP35")]
        void ISP35Device.PollBreakpoints(int breakpoint1, int breakpoint2, ITransaction transaction)
        {
            if (breakpoint1 < 0 || breakpoint1 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint1", breakpoint1, "Value cannot be negative or more than 0xFFFF.");
            }

            if (breakpoint2 < 0 || breakpoint2 > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException(
                    "breakpoint2", breakpoint2, "Value cannot be negative or more than 0xFFFF.");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingCommand(breakpoint1, breakpoint2, false), transaction);
        }

        /// <summary>
        /// Enters the sit until breakpoint loop; no breakpoint is polled for.
        /// </summary>
        /// <param name="breakpoints">The array of mandatory breakpoints to stop at.</param>
        /// <exception cref="ArgumentNullException"><paramref name="breakpoints"/> is a null reference.</exception>
        [CommandScripting("RunUntilSP35")]
        void ISP35Device.RunUntil(params int[] breakpoints)
        {
            if (breakpoints == null)
            {
                throw new ArgumentNullException("breakpoints");
            }

            this.CheckDisposed();

            // An empty array passes the null check and is forwarded unchanged. False selects the
            // SP35 variant.
            this.Execute(new MultipleSingleStepCommand(breakpoints, false));
        }

        /// <summary>
        /// Enters the sit until breakpoint loop; no breakpoint is polled for.
        /// </summary>
        /// <param name="breakpoints">The array of mandatory breakpoints to stop at.</param>
        /// <exception cref="ArgumentNullException"><paramref name="breakpoints"/> is a null reference.</exception>
        [CommandScripting("RunUntilPMA5110")]
        void IPMA5110Device.RunUntil(params int[] breakpoints)
        {
            if (breakpoints == null)
            {
                throw new ArgumentNullException("breakpoints");
            }

            this.CheckDisposed();

            // True selects the PMA5110 variant of the step loop.
            this.Execute(new MultipleSingleStepCommand(breakpoints, true));
        }

        /// <summary>
        /// Enters the sit until breakpoint loop; no breakpoint is polled for.
        /// </summary>
        /// <param name="breakpoints">The array of mandatory breakpoints to stop at..</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="breakpoints"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is null.</para></exception>
        [CommandScripting("RunUntilSP35")]
        void ISP35Device.RunUntil(int[] breakpoints, ITransaction transaction)
        {
            if (breakpoints == null)
            {
                throw new ArgumentNullException("breakpoints");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new MultipleSingleStepCommand(breakpoints, false), transaction);
        }

        /// <summary>
        /// Enters the sit until breakpoint loop; no breakpoint is polled for.
        /// </summary>
        /// <param name="breakpoints">The array of mandatory breakpoints to stop at..</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentNullException"><paramref name="breakpoints"/> is a null reference.
        /// <para>-or-</para><para><paramref name="transaction"/> is null.</para></exception>        
        [CommandScripting("RunUntilPMA5110")]
        void IPMA5110Device.RunUntil(int[] breakpoints, ITransaction transaction)
        {
            if (breakpoints == null)
            {
                throw new ArgumentNullException("breakpoints");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new MultipleSingleStepCommand(breakpoints, true), transaction);
        }

        /// <summary>
        /// The StopRunUntil method is used to stop a timer command. 
        /// The Stop RunUntil method stops the timer command immediately and leaves the SP35 in MASTER mode. 
        /// </summary>
        [CommandScripting("StopRunUntil")]
        public void StopRunUntil()
        {
            this.CheckDisposed();

            this.Execute(new BreakpointPollingStopCommand());
        }

        /// <summary>
        /// The StopRunUntil method is used to stop a timer command. 
        /// The Stop RunUntil method stops the timer command immediately and leaves the SP35 in MASTER mode. 
        /// </summary>
        [CommandScripting("StopRunUntil")]
        public void StopRunUntil(ITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            this.CheckDisposed();

            this.Execute(new BreakpointPollingStopCommand(), transaction);
        }

        /// <summary>
        /// Runs the device in interruptible mode.
        /// </summary>
        [CommandScripting("RunInterruptible")]
        public void RunInterruptible()
        {
            // No disposal check is made before executing here.
            this.Execute(new RunInterruptibleMetaCommand());
        }

        /// <summary>
        /// Runs the device in interruptible mode.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("RunInterruptible")]
        public void RunInterruptible(ITransaction transaction)
        {
            this.Execute(new RunInterruptibleMetaCommand(), transaction);
        }

        /// <summary>
        /// Runs the device with the program counter set to the specified address until the first breakpoint set by this command is encountered.
        /// </summary>
        /// <param name="address">The 16bit address for the program counter to set.</param>
        [CommandScripting("RunUntilBreakpoint")]
        public void RunUntilBreakpoint(int address)
        {
            this.Execute(new RunUntilBreakpointMetaCommand(address));
        }

        /// <summary>
        /// Runs the device with the program counter set to the specified address until the first breakpoint set by this command is encountered.
        /// </summary>
        /// <param name="address">The 16bit address for the program counter to set.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("RunUntilBreakpoint")]
        public void RunUntilBreakpoint(int address, ITransaction transaction)
        {
            this.Execute(new RunUntilBreakpointMetaCommand(address), transaction);
        }

        /// <summary>
        /// Executes a single CPU cycle from the current program counter back to program memory and
        /// leaves the program counter set to the following location.
        /// </summary>
        [CommandScripting("PC:SingleStep")]
        public void SingleStep()
        {
            this.Execute(new SingleStepMetaCommand());
        }

        /// <summary>
        /// Executes a single CPU cycle from the current program counter back to program memory and
        /// leaves the program counter set to the following location.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PC:SingleStep")]
        public void SingleStep(ITransaction transaction)
        {
            this.Execute(new SingleStepMetaCommand(), transaction);
        }

        /// <summary>
        /// Executes a single CPU cycle from the current program counter back to program memory and
        /// leaves the program counter set to the following location.
        /// </summary>
        [CommandScripting("PC:StepSP35")]
        void ISP35Device.Step()
        {
            // False selects the SP35 step variant, and the PMA5110 interface sends true.
            this.Execute(new StepCommand(false));
        }

        /// <summary>
        /// Executes a single CPU cycle from the current program counter back to program memory and
        /// leaves the program counter set to the following location.
        /// </summary>
        [CommandScripting("PC:StepPMA5110")]
        void IPMA5110Device.Step()
        {
            this.Execute(new StepCommand(true));
        }

        /// <summary>
        /// Executes a single CPU cycle from the current program counter back to program memory and
        /// leaves the program counter set to the following location.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PC:StepSP35")]
        void ISP35Device.Step(ITransaction transaction)
        {
            this.Execute(new StepCommand(false), transaction);
        }

        /// <summary>
        /// Executes a single CPU cycle from the current program counter back to program memory and
        /// leaves the program counter set to the following location.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PC:StepPMA5110")]
        void IPMA5110Device.Step(ITransaction transaction)
        {
            this.Execute(new StepCommand(true), transaction);
        }

        /// <summary>
        /// Reads the current value of the program counter.
        /// </summary>
        /// <returns>The current program counter.</returns>
        [CommandScripting("PC:Read")]
        public int ReadPc()
        {
            return (int)this.Execute(new ReadPcMetaCommand());
        }

        /// <summary>
        /// Reads the current value of the program counter.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PC:Read")]
        public void ReadPc(ITransaction transaction)
        {
            this.Execute(new ReadPcMetaCommand(), transaction);
        }

        /// <summary>
        /// Sets the 16bit program counter to the specified address. Only the next received single step command will act on this address.
        /// </summary>
        /// <param name="pc">The 16bit address to set the program counter to.</param>
        [CommandScripting("PC:Set")]
        public void SetPc(int pc)
        {
            this.Execute(new SetPcMetaCommand(pc));
        }

        /// <summary>
        /// Sets the 16bit program counter to the specified address. Only the next received single step command will act on this address.
        /// </summary>
        /// <param name="pc">The 16bit address to set the program counter to.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("PC:Set")]
        public void SetPc(int pc, ITransaction transaction)
        {
            this.Execute(new SetPcMetaCommand(pc), transaction);
        }

        /// <summary>
        /// Sets the adc margin 0 or 1 in program mode.
        /// </summary>
        /// <param name="margin">The adc margin that shall be set (0 or 1).</param>
        /// <exception cref="InvalidOperationException"><see cref="IDeviceBase.OperationMode"/> is not <see cref="OperationMode.Program"/>.</exception>
        [CommandScripting("SetMarginSp3x")]
        int ISP35Device.SetMargin(int margin)
        {
            // Margin setting is allowed only in Program mode.
            if (this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetMargin.", this.operationMode));
            }

            this.CheckDisposed();

            // The revision flag is true only for DUT revision Sp37A1. The PMA5110 overloads always
            // send false.
            return (int)this.Execute(
                new SetMarginMetaCommand(margin, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Sets the adc margin 0 or 1 in program mode. This member is used in a transaction.
        /// </summary>
        /// <param name="margin">The adc margin that shall be set (0 or 1).</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="InvalidOperationException"><see cref="IDeviceBase.OperationMode"/> is not <see cref="OperationMode.Program"/>.</exception>
        [CommandScripting("SetMarginSp3x")]
        void ISP35Device.SetMargin(int margin, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetMargin.", this.operationMode));
            }

            this.CheckDisposed();

            this.Execute(
                new SetMarginMetaCommand(margin, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Sets the adc margin 0 or 1 in program mode without return.
        /// </summary>
        /// <param name="margin">The adc margin that shall be set (0 or 1).</param>
        /// <exception cref="InvalidOperationException"><see cref="IDeviceBase.OperationMode"/> is not <see cref="OperationMode.Program"/>.</exception>
        [CommandScripting("SetMarginPma")]
        void IPMA5110Device.SetMargin(int margin)
        {
            if (this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetMargin.", this.operationMode));
            }

            this.CheckDisposed();

            this.Execute(
                new SetMarginMetaCommand(margin, false));
        }

        /// <summary>
        /// Sets the adc margin 0 or 1 in program mode without return. This member is used in a transaction.
        /// </summary>
        /// <param name="margin">The adc margin that shall be set (0 or 1).</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="InvalidOperationException"><see cref="IDeviceBase.OperationMode"/> is not <see cref="OperationMode.Program"/>.</exception>
        [CommandScripting("SetMarginPma")]
        void IPMA5110Device.SetMargin(int margin, ITransaction transaction)
        {
            if (this.operationMode != OperationMode.Program)
            {
                throw new InvalidOperationException(
                    string.Format(
                    "Operation mode '{0}' is not supported by method SetMargin.", this.operationMode));
            }

            this.CheckDisposed();

            this.Execute(
                new SetMarginMetaCommand(margin, false), transaction);
        }

        /// <summary>
        /// Gets the chip status.
        /// </summary>
        /// <returns>A status object.</returns>
        [CommandScripting("ReadStatus")]
        public Status ReadStatus()
        {
            return (Status)this.Execute(new ReadStatusMetaCommand());
        }

        /// <summary>
        /// Gets the chip status.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ReadStatus")]
        public void ReadStatus(ITransaction transaction)
        {
            this.Execute(new ReadStatusMetaCommand(), transaction);
        }

        /// <summary>
        /// Sets the Flash code lock bit using the SET_CODELOCK command in the current operation mode.
        /// </summary>
        [CommandScripting("SetCodeLock")]
        public void SetCodeLock()
        {
            this.Execute(new SetCodeLockMetaCommand());
        }

        /// <summary>
        /// Sets the Flash code lock bit using the SET_CODELOCK command in the current operation mode.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("SetCodeLock")]
        public void SetCodeLock(ITransaction transaction)
        {
            this.Execute(new SetCodeLockMetaCommand(), transaction);
        }

        /// <summary>
        /// Checks whole Flash Bank via CRC according to the Flash Structure in the current operation mode.
        /// </summary>
        /// <returns>A structure containing the boot and code CRCs.</returns>
        [CommandScripting("FlashCheckCrc")]
        [Obsolete("Use FlashCheckCrcEx instead")]
        #pragma warning disable 618
        public CrcError FlashCheckCrc()
        {
            return (CrcError)this.Execute(new FlashCheckCrcMetaCommand());
        }
        #pragma warning restore 618

        /// <summary>
        /// Checks whole Flash Bank via CRC according to the Flash Structure in the current operation mode.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("FlashCheckCrc")]
        [Obsolete("Use FlashCheckCrcEx instead")]
        public void FlashCheckCrc(ITransaction transaction)
        {
            this.Execute(new FlashCheckCrcMetaCommand(), transaction);
        }

        /// <summary>
        /// Checks whole Flash Bank via CRC according to the Flash Structure in the current operation mode.
        /// </summary>
        /// <returns>A structure containing the boot and code CRCs.</returns>
        [CommandScripting("FlashCheckCrcEx")]
        public FlashCheckCrcItem FlashCheckCrcEx()
        {
            // The Test and Program variants return a FlashCheckCrcItem. Every other mode throws
            // instead of guessing.
            switch (this.operationMode)
            {
                case OperationMode.Test:
                    return (FlashCheckCrcItem)this.Execute(new FlashCheckCrcTestMetaCommand());

                case OperationMode.Program:
                    return (FlashCheckCrcItem)this.Execute(new FlashCheckCrcProgramMetaCommand());

                default:
                    throw new InvalidOperationException(
                        string.Format(
                        "Operation mode '{0}' is not supported by method FlashCheckCrcEx.", this.operationMode));
            }
        }

        /// <summary>
        /// Checks whole Flash Bank via CRC according to the Flash Structure in the current operation mode.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("FlashCheckCrcEx")]
        public void FlashCheckCrcEx(ITransaction transaction)
        {
            switch (this.operationMode)
            {
                case OperationMode.Test:
                    this.Execute(new FlashCheckCrcTestMetaCommand(), transaction);
                    break;

                case OperationMode.Program:
                    this.Execute(new FlashCheckCrcProgramMetaCommand(), transaction);
                    break;

                default:
                    throw new InvalidOperationException(
                        string.Format(
                        "Operation mode '{0}' is not supported by method FlashCheckCrcEx.", this.operationMode));
            }
        }

        /// <summary>
        /// Determines the exact point of a transition in terms of on-board ADCM and ADCC1 values.
        /// </summary>
        /// <param name="targetValue">The target value for the transition.</param>
        /// <param name="adcm">The transition point for the ADCM value.</param>
        /// <param name="adcc1">The transition point for the ADCC1 value.</param>
        /// <returns>The matching transition point for the specified target value.</returns>
        [CommandScripting("FindOffsetPoint")]
        public OffsetPoint FindOffsetPoint(int targetValue, int adcm, int adcc1)
        {
            return (OffsetPoint)this.Execute(new FindOffsetPointMetaCommand(targetValue, adcm, adcc1));
        }

        /// <summary>
        /// Determines the exact point of a transition in terms of on-board ADCM and ADCC1 values.
        /// </summary>
        /// <param name="targetValue">The target value for the transition.</param>
        /// <param name="adcm">The transition point for the ADCM value.</param>
        /// <param name="adcc1">The transition point for the ADCC1 value.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("FindOffsetPoint")]
        public void FindOffsetPoint(int targetValue, int adcm, int adcc1, ITransaction transaction)
        {
            this.Execute(new FindOffsetPointMetaCommand(targetValue, adcm, adcc1), transaction);
        }

        /// <summary>
        /// Instructs the device to execute the currently configured memory mapped SFR.
        /// </summary>
        [CommandScripting("ExecuteMemoryMappedSfr")]
        public void ExecuteMemoryMappedSfr()
        {
            this.Execute(new ExecuteMemoryMappedSfrMetaCommand());
        }

        /// <summary>
        /// Instructs the device to execute the currently configured memory mapped SFR.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ExecuteMemoryMappedSfr")]
        public void ExecuteMemoryMappedSfr(ITransaction transaction)
        {
            this.Execute(new ExecuteMemoryMappedSfrMetaCommand(), transaction);
        }

        /// <summary>
        /// Instructs the device to execute the function at the specified 16bit address in program memory without any configured delay.
        /// </summary>
        /// <param name="address">The 16bit address of the function to execute.</param>
        [CommandScripting("ExecuteFunctionFromRom")]
        public void ExecuteFunctionFromRom(int address)
        {
            this.Execute(new ExecuteFunctionFromRomMetaCommand(address));
        }

        /// <summary>
        /// Instructs the device to execute the function at the specified 16bit address in program memory without any configured delay.
        /// </summary>
        /// <param name="address">The 16bit address of the function to execute.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ExecuteFunctionFromRomTransaction")]
        public void ExecuteFunctionFromRom(int address, ITransaction transaction)
        {
            this.Execute(new ExecuteFunctionFromRomMetaCommand(address), transaction);
        }

        /// <summary>
        /// Instructs the device to execute the function at the specified 16bit address in program memory without any configured delay.
        /// </summary>
        /// <param name="address">The 16bit address of the function to execute.</param>
        /// <param name="registerSet">The set of registers to use for the function.</param>
        /// <returns>The value stored in <paramref name="registerSet"/> on return from the function.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="registerSet"/> is null.</exception>
        [CommandScripting("ExecuteFunctionFromRom")]
        public RegisterSet ExecuteFunctionFromRom(int address, RegisterSet registerSet)
        {
            this.CheckDisposed();

            // Disposal is checked before the arguments here, which is the reverse of most other
            // members.
            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between 0 and 0xFFFF.");
            }

            if (registerSet == null)
            {
                throw new ArgumentNullException("registerSet");
            }

            return (RegisterSet)this.Execute(new ExecuteFunctionFromRomMetaCommand(address, registerSet, 0));
        }

        /// <summary>
        /// Instructs the device to execute the function at the specified 16bit address in program memory without any configured delay.
        /// </summary>
        /// <param name="address">The 16bit address of the function to execute.</param>
        /// <param name="registerSet">The set of registers to use for the function.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="registerSet"/> is null.</exception>
        [CommandScripting("ExecuteFunctionFromRomTransaction")]
        public void ExecuteFunctionFromRom(int address, RegisterSet registerSet, ITransaction transaction)
        {
            this.CheckDisposed();

            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between 0 and 0xFFFF.");
            }

            if (registerSet == null)
            {
                throw new ArgumentNullException("registerSet");
            }

            this.Execute(new ExecuteFunctionFromRomMetaCommand(address, registerSet, 0), transaction);
        }

        /// <summary>
        /// Instructs the device to execute the function at the specified 16bit address in program memory with the specified delay between initialization and entry.
        /// </summary>
        /// <param name="address">The 16bit address of the function to execute.</param>
        /// <param name="registerSet">The set of registers to be set before calling the ROM function.</param>
        /// <param name="delayMicroseconds">The additional time to wait after initialization before executing the function.</param>
        /// <returns>The value stored in <paramref name="registerSet"/> on return from the function.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.
        /// <para>-or-</para><para><paramref name="delayMicroseconds"/> is negative.</para></exception>
        /// <exception cref="ArgumentNullException"><paramref name="registerSet"/> is null.</exception>
        [CommandScripting("ExecuteFunctionFromRom")]
        public RegisterSet ExecuteFunctionFromRom(int address, RegisterSet registerSet, int delayMicroseconds)
        {
            this.CheckDisposed();

            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between 0 and 0xFFFF.");
            }

            if (registerSet == null)
            {
                throw new ArgumentNullException("registerSet");
            }

            // A delay of 0 is allowed and matches the overload without a delay.
            if (delayMicroseconds < 0)
            {
                throw new ArgumentOutOfRangeException("delayMicroseconds", delayMicroseconds, "Value must not be negative.");
            }

            return (RegisterSet)this.Execute(new ExecuteFunctionFromRomMetaCommand(address, registerSet, delayMicroseconds));
        }

        /// <summary>
        /// Instructs the device to execute the function at the specified 16bit address in program memory with the specified delay between initialization and entry.
        /// </summary>
        /// <param name="address">The 16bit address of the function to execute.</param>
        /// <param name="registerSet">The set of registers to be set before calling the ROM function.</param>
        /// <param name="delayMicroseconds">The additional time to wait after initialization before executing the function.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address"/> is negative or greater than 0xFFFF.
        /// <para>-or-</para><para><paramref name="delayMicroseconds"/> is negative.</para></exception>
        /// <exception cref="ArgumentNullException"><paramref name="registerSet"/> is null.</exception>
        [CommandScripting("ExecuteFunctionFromRomTransaction")]
        public void ExecuteFunctionFromRom(int address, RegisterSet registerSet, int delayMicroseconds, ITransaction transaction)
        {
            this.CheckDisposed();

            if (address < 0 || address > 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("address", address, "Value must be between 0 and 0xFFFF.");
            }

            if (registerSet == null)
            {
                throw new ArgumentNullException("registerSet");
            }

            if (delayMicroseconds < 0)
            {
                throw new ArgumentOutOfRangeException("delayMicroseconds", delayMicroseconds, "Value must not be negative.");
            }

            this.Execute(new ExecuteFunctionFromRomMetaCommand(address, registerSet, delayMicroseconds), transaction);
        }

        /// <summary>
        /// Instructs the device to execute the code currently located in program memory.
        /// Note that the device mey not be in one of the operation modes that are supported to execute the code in program memory.
        /// </summary>
        [CommandScripting("ExecuteCodeFromFlash")]
        public void ExecuteCodeFromFlash()
        {
            this.Execute(new ExecuteCodeFromFlashMetaCommand());
        }

        /// <summary>
        /// Instructs the device to execute the code currently located in program memory.
        /// Note that the device mey not be in one of the operation modes that are supported to execute the code in program memory.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ExecuteCodeFromFlash")]
        public void ExecuteCodeFromFlash(ITransaction transaction)
        {
            this.Execute(new ExecuteCodeFromFlashMetaCommand(), transaction);
        }

        /// <summary>
        /// Checks whether, if the FLASH area does not contain any opcodes other than '1', up to 32kByte.
        /// After this command the Flash content is corrupted.
        /// </summary>
        [CommandScripting("CheckIfFlashIsSetToOnes")]
        public void CheckIfFlashIsSetToOnes()
        {
            // Per its summary, running this leaves flash content corrupted, so a reprogram is
            // needed afterwards.
            this.Execute(new CheckIfFlashIsSetToOnesMetaCommand());
        }

        /// <summary>
        /// Checks whether, if the FLASH area does not contain any opcodes other than '1', up to 32kByte.
        /// After this command the Flash content is corrupted.
        /// This member is used in a transaction.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("CheckIfFlashIsSetToOnes")]
        public void CheckIfFlashIsSetToOnes(ITransaction transaction)
        {
            this.Execute(new CheckIfFlashIsSetToOnesMetaCommand(), transaction);
        }

        /// <summary>
        /// Sets all Flash data to all-ones, up to 32kByte.
        /// </summary>
        [CommandScripting("SetFlashToOnes")]
        public void SetFlashToOnes()
        {
            this.Execute(new SetFlashToOnesMetaCommand());
        }

        /// <summary>
        /// Sets all Flash data to all-ones, up to 32kByte.
        /// This member is used in a transaction.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("SetFlashToOnes")]
        public void SetFlashToOnes(ITransaction transaction)
        {
            this.Execute(new SetFlashToOnesMetaCommand(), transaction);
        }

        /// <summary>
        /// Reads Flash checkerboard.
        /// </summary>
        /// <param name="inv">0 = Normal, 1 = inverted.</param>
        [CommandScripting("ReadFlashCheckerboard")]
        public void ReadFlashCheckerboard(InversionSelection inv)
        {
            this.Execute(new ReadFlashCheckerboardMetaCommand(inv));
        }

        /// <summary>
        /// Reads Flash checkerboard.
        /// This member is used in a transaction.
        /// </summary>
        /// <param name="inv">0 = Normal, 1 = inverted.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ReadFlashCheckerboard")]
        public void ReadFlashCheckerboard(InversionSelection inv, ITransaction transaction)
        {
            this.Execute(new ReadFlashCheckerboardMetaCommand(inv), transaction);
        }

        /// <summary>
        /// Writes Flash checkerboard.
        /// </summary>
        /// <param name="inv">0 = Normal, 1 = inverted.</param>
        [CommandScripting("WriteFlashCheckerboard")]
        public void WriteFlashCheckerboard(InversionSelection inv)
        {
            this.Execute(new WriteFlashCheckerboardMetaCommand(inv));
        }

        /// <summary>
        /// Writes Flash checkerboard.
        /// </summary>
        /// <param name="inv">0 = Normal, 1 = inverted.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("WriteFlashCheckerboard")]
        public void WriteFlashCheckerboard(InversionSelection inv, ITransaction transaction)
        {
            this.Execute(new WriteFlashCheckerboardMetaCommand(inv), transaction);
        }

        /// <summary>
        /// Reads Flash diaganal.
        /// </summary>
        /// <param name="diag">0 = Normal, 1 = inverted.</param>
        [CommandScripting("ReadFlashDiag")]
        public void ReadFlashDiag(Diagonal diag)
        {
            this.Execute(new ReadFlashDiagMetaCommand(diag));
        }

        /// <summary>
        /// Reads Flash diagonal.
        /// This member is used in a transaction.
        /// </summary>
        /// <param name="diag">0 = Normal, 1 = inverted.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ReadFlashDiag")]
        public void ReadFlashDiag(Diagonal diag, ITransaction transaction)
        {
            this.Execute(new ReadFlashDiagMetaCommand(diag), transaction);
        }

        /// <summary>
        /// Writes Flash diaganal.
        /// </summary>
        /// <param name="diag">0 = Normal, 1 = inverted.</param>
        [CommandScripting("WriteFlashDiag")]
        public void WriteFlashDiag(Diagonal diag)
        {
            this.Execute(new WriteFlashDiagMetaCommand(diag));
        }

        /// <summary>
        /// Writes Flash diagonal.
        /// This member is used in a transaction.
        /// </summary>
        /// <param name="diag">0 = Normal, 1 = inverted.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("WriteFlashDiag")]
        public void WriteFlashDiag(Diagonal diag, ITransaction transaction)
        {
            this.Execute(new WriteFlashDiagMetaCommand(diag), transaction);
        }

        /// <summary>
        /// Runs a ROM cell read, mainly for the production test flow. Nothing is returned to the framework which runs it.
        /// </summary>
        [CommandScripting("RomTest")]
        public void RomTest()
        {
            this.Execute(new RomTestMetaCommand());
        }

        /// <summary>
        /// Runs a ROM cell read, mainly for the production test flow. Nothing is returned to the framework which runs it.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("RomTest")]
        public void RomTest(ITransaction transaction)
        {
            this.Execute(new RomTestMetaCommand(), transaction);
        }

        /// <summary>
        /// Runs an Sfr address read (incl. 50h), mainly for the production test flow. Nothing is returned to the framework which runs it.
        /// </summary>
        [CommandScripting("MemoryTest")]
        public void MemoryTest()
        {
            this.Execute(new MemoryTestMetaCommand());
        }

        /// <summary>
        /// Runs an Sfr address read (incl. 50h), mainly for the production test flow. Nothing is returned to the framework which runs it.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MemoryTest")]
        public void MemoryTest(ITransaction transaction)
        {
            this.Execute(new MemoryTestMetaCommand(), transaction);
        }

        /// <summary>
        /// Reads the Manu-Rev number during test or reduced test mode.
        /// </summary>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <returns>The manu-rev number during test or reduced test mode.</returns>
        [CommandScripting("ReadManuRevNumber")]
        public int ReadManuRevNumber(bool isReduced)
        {
            return (int)this.Execute(new ReadManuRevNumberMetaCommand(isReduced));
        }

        /// <summary>
        /// Reads the Manu-Rev number during test or reduced test mode.
        /// </summary>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ReadManuRevNumber")]
        public void ReadManuRevNumber(bool isReduced, ITransaction transaction)
        {
            this.Execute(new ReadManuRevNumberMetaCommand(isReduced), transaction);
        }

        /// <summary>
        /// Reads the Cst-Rev number during test or reduced test mode.
        /// </summary>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <returns>The cst-rev number during test or reduced test mode.</returns>
        [CommandScripting("ReadCstRevNumber")]
        public int ReadCstRevNumber(bool isReduced)
        {
            return (int)this.Execute(new ReadCstRevNumberMetaCommand(isReduced));
        }

        /// <summary>
        /// Reads the Cst-Rev number during test or reduced test mode.
        /// </summary>
        /// <param name="isReduced">The flag whether this is for a reduced sp3x.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("ReadCstRevNumber")]
        public void ReadCstRevNumber(bool isReduced, ITransaction transaction)
        {
            this.Execute(new ReadCstRevNumberMetaCommand(isReduced), transaction);
        }

        /// <summary>
        /// Measures the DUT's supply voltage and indicates whether the status is OK, low or high.
        /// </summary>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasureSupplyVoltage")]
        public StatusCode MeasureSupplyVoltage()
        {
            return (StatusCode)this.Execute(new MeasureSupplyVoltageMetaCommand());
        }

        /// <summary>
        /// Measures the DUT's supply voltage and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureSupplyVoltageQueued")]
        public void MeasureSupplyVoltage(ITransaction transaction)
        {
            this.Execute(new MeasureSupplyVoltageMetaCommand(), transaction);
        }

        /// <summary>
        /// Measures the DUT's supply voltage and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasureSupplyVoltage")]
        public StatusCode MeasureSupplyVoltage(int resultLocation)
        {
            return (StatusCode)this.Execute(new MeasureSupplyVoltageMetaCommand(resultLocation));
        }

        /// <summary>
        /// Measures the DUT's supply voltage and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureSupplyVoltageQueued")]
        public void MeasureSupplyVoltage(int resultLocation, ITransaction transaction)
        {
            this.Execute(new MeasureSupplyVoltageMetaCommand(resultLocation), transaction);
        }

        /// <summary>
        /// Measures the DUT's supply voltage and returns the value to the calling master.
        /// </summary>
        /// <returns>The resulting value.</returns>
        [CommandScripting("MeasureSupplyVoltageProgrammingMode")]
        public MeasureVoltageItem MeasureSupplyVoltageProgrammingMode()
        {
            return (MeasureVoltageItem)this.Execute(new MeasureSupplyVoltageProgramMetaCommand());
        }

        /// <summary>
        /// Measures the DUT's supply voltage and returns the value to the calling master.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureSupplyVoltageProgrammingMode")]
        public void MeasureSupplyVoltageProgrammingMode(ITransaction transaction)
        {
            this.Execute(new MeasureSupplyVoltageProgramMetaCommand(), transaction);
        }

        /// <summary>
        /// Measures the DUT's temperature and indicates whether the status is OK, low or high.
        /// </summary>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasureTemperature")]
        public StatusCode MeasureTemperature()
        {
            return (StatusCode)this.Execute(new MeasureTemperatureMetaCommand());
        }

        /// <summary>
        /// Measures the DUT's temperature and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureTemperatureQueued")]
        public void MeasureTemperature(ITransaction transaction)
        {
            this.Execute(new MeasureTemperatureMetaCommand(), transaction);
        }

        /// <summary>
        /// Measures the DUT's temperature and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasureTemperature")]
        public StatusCode MeasureTemperature(int resultLocation)
        {
            return (StatusCode)this.Execute(new MeasureTemperatureMetaCommand(resultLocation));
        }

        /// <summary>
        /// Measures the DUT's temperature and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureTemperatureQueued")]
        public void MeasureTemperature(int resultLocation, ITransaction transaction)
        {
            this.Execute(new MeasureTemperatureMetaCommand(resultLocation), transaction);
        }

        /// <summary>
        /// Measures the DUT's temperature and returns the value to the calling master.
        /// </summary>
        /// <returns>The resulting value.</returns>
        [CommandScripting("MeasureTemperatureProgrammingMode")]
        public MeasureTemperatureItem MeasureTemperatureProgrammingMode()
        {
            return (MeasureTemperatureItem)this.Execute(new MeasureTemperatureProgramMetaCommand());
        }

        /// <summary>
        /// Measures the DUT's temperature and returns the value to the calling master.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureTemperatureProgrammingMode")]
        public void MeasureTemperatureProgrammingMode(ITransaction transaction)
        {
            this.Execute(new MeasureTemperatureProgramMetaCommand(), transaction);
        }

        /// <summary>
        /// Measures the DUT's acceleration and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasureAcceleration")]
        public StatusCode MeasureAcceleration(int gain, int adcOffset)
        {
            // The Sp37A1 flag is computed on every call from the current DutRevision, so changing
            // the revision affects later measurements only.
            return (StatusCode)this.Execute(new MeasureAccelerationMetaCommand(gain, adcOffset, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's acceleration and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureAcceleration")]
        public void MeasureAcceleration(int gain, int adcOffset, ITransaction transaction)
        {
            this.Execute(new MeasureAccelerationMetaCommand(gain, adcOffset, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's acceleration and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <param name="sampleRate">The sample rate setting.</param>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasureAcceleration")]
        public StatusCode MeasureAcceleration(int gain, int adcOffset, int sampleRate, int resultLocation)
        {
            return (StatusCode)this.Execute(new MeasureAccelerationMetaCommand(gain, adcOffset, sampleRate, resultLocation, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's acceleration and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <param name="sampleRate">The sample rate setting.</param>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureAcceleration")]
        public void MeasureAcceleration(int gain, int adcOffset, int sampleRate, int resultLocation, ITransaction transaction)
        {
            this.Execute(new MeasureAccelerationMetaCommand(gain, adcOffset, sampleRate, resultLocation, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's acceleration and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <returns>The resulting value.</returns>
        [CommandScripting("MeasureAccelerationProgrammingMode")]
        public MeasureAccelerationItem MeasureAccelerationProgrammingMode(int gain)
        {
            return (MeasureAccelerationItem)this.Execute(new MeasureAccelerationProgramMetaCommand(gain, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's acceleration and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="srate">The sample rate setting.</param>
        /// <returns>The resulting value.</returns>
        [CommandScripting("MeasureAccelerationProgrammingMode")]
        public MeasureAccelerationItem MeasureAccelerationProgrammingMode(int gain, int srate)
        {
            return (MeasureAccelerationItem)this.Execute(new MeasureAccelerationProgramMetaCommand(gain, srate, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's acceleration and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureAccelerationProgrammingModeTransaction")]
        public void MeasureAccelerationProgrammingMode(int gain, ITransaction transaction)
        {
            this.Execute(new MeasureAccelerationProgramMetaCommand(gain, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's acceleration and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="srate">The sample rate setting.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasureAccelerationProgrammingModeTransaction")]
        public void MeasureAccelerationProgrammingMode(int gain, int srate, ITransaction transaction)
        {
            this.Execute(new MeasureAccelerationProgramMetaCommand(gain, srate, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's pressure and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasurePressure")]
        public StatusCode MeasurePressure(int gain, int adcOffset)
        {
            return (StatusCode)this.Execute(new MeasurePressureMetaCommand(gain, adcOffset, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's pressure and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasurePressure")]
        public void MeasurePressure(int gain, int adcOffset, ITransaction transaction)
        {
            this.Execute(new MeasurePressureMetaCommand(gain, adcOffset, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's pressure and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <param name="sampleRate">The sample rate setting.</param>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <returns>A <see cref="StatusCode"/> value representing the voltage status.</returns>
        [CommandScripting("MeasurePressure")]
        public StatusCode MeasurePressure(int gain, int adcOffset, int sampleRate, int resultLocation)
        {
            return (StatusCode)this.Execute(new MeasurePressureMetaCommand(gain, adcOffset, sampleRate, resultLocation, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's pressure and indicates whether the status is OK, low or high.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="adcOffset">The ADC offset value.</param>
        /// <param name="sampleRate">The sample rate setting.</param>
        /// <param name="resultLocation">The location from where to retrieve the size in XDATA.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasurePressure")]
        public void MeasurePressure(int gain, int adcOffset, int sampleRate, int resultLocation, ITransaction transaction)
        {
            this.Execute(new MeasurePressureMetaCommand(gain, adcOffset, sampleRate, resultLocation, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's pressure and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <returns>The resulting value.</returns>
        [CommandScripting("MeasurePressureProgrammingMode")]
        public MeasurePressureItem MeasurePressureProgrammingMode(int gain)
        {
            return (MeasurePressureItem)this.Execute(new MeasurePressureProgramMetaCommand(gain, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's pressure and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="srate">The sample rate setting.</param>
        /// <returns>The resulting value.</returns>
        [CommandScripting("MeasurePressureProgrammingMode")]
        public MeasurePressureItem MeasurePressureProgrammingMode(int gain, int srate)
        {
            return (MeasurePressureItem)this.Execute(new MeasurePressureProgramMetaCommand(gain, srate, this.dutRevision == DutRevision.Sp37A1));
        }

        /// <summary>
        /// Measures the DUT's pressure and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasurePressureProgrammingModeTransaction")]
        public void MeasurePressureProgrammingMode(int gain, ITransaction transaction)
        {
            this.Execute(new MeasurePressureProgramMetaCommand(gain, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Measures the DUT's pressure and returns the value to the calling master.
        /// </summary>
        /// <param name="gain">The gain setting.</param>
        /// <param name="srate">The sample rate setting.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("MeasurePressureProgrammingModeTransaction")]
        public void MeasurePressureProgrammingMode(int gain, int srate, ITransaction transaction)
        {
            this.Execute(new MeasurePressureProgramMetaCommand(gain, srate, this.dutRevision == DutRevision.Sp37A1), transaction);
        }

        /// <summary>
        /// Runs the SP35 input voltage tests.
        /// </summary>
        /// <returns>The resulting value.</returns>
        [CommandScripting("VinTestsSP35")]
        int ISP35Device.VinTests()
        {
            return (int)this.Execute(new SP35VinTestsCommand());
        }

        /// <summary>
        /// Runs the SP35 input voltage tests.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("VinTestsSP35")]
        void ISP35Device.VinTests(ITransaction transaction)
        {
            this.Execute(new SP35VinTestsCommand(), transaction);
        }

        /// <summary>
        /// Runs the PMA5110 input voltage tests.
        /// </summary>
        /// <returns>The resulting value.</returns>
        [CommandScripting("VinTestsPMA5110")]
        int IPMA5110Device.VinTests()
        {
            return (int)this.Execute(new PMA5110VinTestsCommand());
        }

        /// <summary>
        /// Runs the PMA5110 input voltage tests.
        /// </summary>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("VinTestsPMA5110")]
        void IPMA5110Device.VinTests(ITransaction transaction)
        {
            this.Execute(new PMA5110VinTestsCommand(), transaction);
        }

        /// <summary>
        /// Runs the SP35 output voltage tests.
        /// </summary>
        /// <param name="dir">The port direction.</param>
        /// <param name="data">The port data to sent.</param>
        [CommandScripting("VoutTestsSP35")]
        void ISP35Device.VoutTests(PortDirection dir, int data)
        {
            this.Execute(new SP35VoutTestsMetaCommand(dir, data));
        }

        /// <summary>
        /// Runs the SP35 output voltage tests.
        /// </summary>
        /// <param name="dir">The port direction.</param>
        /// <param name="data">The port data to sent.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("VoutTestsSP35")]
        void ISP35Device.VoutTests(PortDirection dir, int data, ITransaction transaction)
        {
            this.Execute(new SP35VoutTestsMetaCommand(dir, data), transaction);
        }

        /// <summary>
        /// Runs the PMA5110 output voltage tests.
        /// </summary>
        /// <param name="p1Dir">The port direction of port 1.</param>
        /// <param name="p1Out">The port data to sent to port 1.</param>
        /// <param name="p3Dir">The port direction of port 3.</param>
        /// <param name="p3Out">The port data to sent to port 3.</param>
        [CommandScripting("VoutTestsPMA5110")]
        void IPMA5110Device.VoutTests(PortDirection p1Dir, int p1Out, PortDirection p3Dir, int p3Out)
        {
            this.Execute(new PMA5110VoutTestsMetaCommand(p1Dir, p1Out, p3Dir, p3Out));
        }

        /// <summary>
        /// Runs the PMA5110 output voltage tests.
        /// </summary>
        /// <param name="p1Dir">The port direction of port 1.</param>
        /// <param name="p1Out">The port data to sent to port 1.</param>
        /// <param name="p3Dir">The port direction of port 3.</param>
        /// <param name="p3Out">The port data to sent to port 3.</param>
        /// <param name="transaction">The transaction that shall be used.</param>
        [CommandScripting("VoutTestsPMA5110")]
        void IPMA5110Device.VoutTests(PortDirection p1Dir, int p1Out, PortDirection p3Dir, int p3Out, ITransaction transaction)
        {
            this.Execute(new PMA5110VoutTestsMetaCommand(p1Dir, p1Out, p3Dir, p3Out), transaction);
        }

        /// <summary>
        /// Fires corresponding events for events reported by the subboard.
        /// </summary>
        /// <param name="args">Object containing the event arguments.</param>
        protected internal override void OnUnknownEventOccurred(UnknownMasterBoardEventArgs args)
        {
            // Codes not listed here fall to the default branch and are ignored, so a new board
            // event needs its own case here.
            switch (args.CommandCode)
            {
                case 0xF000:
                    this.HandleBreakpointReachedEvent(args);
                    break;

                case 0xF010:
                    this.HandleI2CSlaveDataReceivedEvent(args);
                    break;

                case 0xF011:
                    this.HandleI2CSlaveDataReadEvent(args);
                    break;

                case 0xF013:
                    this.HandleSPISlaveDataReceivedEvent(args);
                    break;

                case 0xF012:
                    this.HandleSPISlaveDataReadEvent(args);
                    break;

                // new UART event
                case 0xF014:
                    this.HandleUartDataReceivedEvent(args);
                    break;

                default:
                    break;
            }
        }

        private void HandleBreakpointReachedEvent(UnknownMasterBoardEventArgs args)
        {
            byte[] data = args.GetData();
            if (data.Length == 2)
            {
                // The two-byte payload is big-endian. For example, bytes 0x12 and 0x34 give
                // breakpoint 0x1234. Payloads of any other length are dropped without raising an
                // event.
                int breakpoint = (data[0] << 8) | data[1];
                this.OnBreakPointReached(new BreakpointReachedEventArgs(breakpoint));
            }
        }

        private void HandleI2CSlaveDataReceivedEvent(UnknownMasterBoardEventArgs args)
        {
            byte[] data = args.GetData();
            this.OnI2CSlaveDataReceived(new SlaveModeDataReceivedEventArgs(data));
        }

        private void HandleI2CSlaveDataReadEvent(UnknownMasterBoardEventArgs args)
        {
            byte[] data = args.GetData();
            // A read request carries exactly one byte, the requested length from 0 to 255. Other
            // payload lengths raise no event.
            if (data.Length == 1)
            {
                int length = data[0];
                this.OnI2CSlaveDataRead(new SlaveModeReadRequestedEventArgs(length));
            }
        }

        private void HandleSPISlaveDataReceivedEvent(UnknownMasterBoardEventArgs args)
        {
            byte[] data = args.GetData();
            this.OnSPISlaveDataReceived(new SlaveModeDataReceivedEventArgs(data));
        }

        private void HandleSPISlaveDataReadEvent(UnknownMasterBoardEventArgs args)
        {
            byte[] data = args.GetData();
            // Same one-byte length rule as the I2C read request. Other payload lengths are
            // ignored.
            if (data.Length == 1)
            {
                int length = data[0];
                this.OnSPISlaveDataRead(new SlaveModeReadRequestedEventArgs(length));
            }
        }

        private void HandleUartDataReceivedEvent(UnknownMasterBoardEventArgs args)
        {
            byte[] data = args.GetData();
            this.OnUartDataReceived(new UartDataReceivedEventArgs(data));
        }

        /// <summary>
        /// Fires the <see cref="BreakpointReached"/> event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnBreakPointReached(BreakpointReachedEventArgs args)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot turn the call into a null dereference.
            BreakpointReachedHandler handler = this.BreakpointReached;
            if (handler != null)
            {
                handler(this, args);
            }

            // Direct subscribers run first, and then the same event is queued for PmaListener.
            // Both paths receive the same args instance.
            this.CreateAndQueueEventDelegate(
                typeof(PmaListener), typeof(BreakpointReachedHandler), "FireBreakpointReached", this, args);
        }

        /// <summary>
        /// Fires the I2CSlaveModeDataReceived event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnI2CSlaveDataReceived(SlaveModeDataReceivedEventArgs args)
        {
            // The delegate is copied before the null check, so a concurrent unsubscribe cannot
            // null it mid-call.
            SlaveModeDataReceivedHandler handler = this.I2CSlaveModeDataReceived;
            if (handler != null)
            {
                handler(this, args);
            }

            // This is queued for PmaListener after the synchronous handlers have run.
            this.CreateAndQueueEventDelegate(
                typeof(PmaListener), typeof(SlaveModeDataReceivedHandler), "FireI2CSlaveModeDataReceived", this, args);
        }

        /// <summary>
        /// Fires the I2CSlaveModeReadRequested event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnI2CSlaveDataRead(SlaveModeReadRequestedEventArgs args)
        {
            // The local copy keeps the invocation safe against a concurrent unsubscribe.
            SlaveModeReadRequestedHandler handler = this.I2CSlaveModeReadRequested;
            if (handler != null)
            {
                handler(this, args);
            }

            // This is queued for PmaListener after the direct handlers.
            this.CreateAndQueueEventDelegate(
                typeof(PmaListener), typeof(SlaveModeReadRequestedHandler), "FireI2CSlaveModeReadRequested", this, args);
        }

        /// <summary>
        /// Fires the SPISlaveModeDataReceived event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnSPISlaveDataReceived(SlaveModeDataReceivedEventArgs args)
        {
            // The local copy guards against a concurrent unsubscribe between check and call.
            SlaveModeDataReceivedHandler handler = this.SPISlaveModeDataReceived;
            if (handler != null)
            {
                handler(this, args);
            }

            // This is queued for PmaListener after the direct handlers.
            this.CreateAndQueueEventDelegate(
                typeof(PmaListener), typeof(SlaveModeDataReceivedHandler), "FireSPISlaveModeDataReceived", this, args);
        }

        /// <summary>
        /// Fires the SPISlaveModeReadRequested event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnSPISlaveDataRead(SlaveModeReadRequestedEventArgs args)
        {
            // The local copy guards against a concurrent unsubscribe.
            SlaveModeReadRequestedHandler handler = this.SPISlaveModeReadRequested;
            if (handler != null)
            {
                handler(this, args);
            }

            // This is queued for PmaListener after the direct handlers.
            this.CreateAndQueueEventDelegate(
                typeof(PmaListener), typeof(SlaveModeReadRequestedHandler), "FireSPISlaveModeReadRequested", this, args);
        }

        /// <summary>
        /// Fires the UartDataReceived event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void OnUartDataReceived(UartDataReceivedEventArgs args)
        {
            // The local copy guards against a concurrent unsubscribe.
            UartDataReceivedHandler handler = this.UartDataReceived;
            if (handler != null)
            {
                handler(this, args);
            }

            // This is queued for PmaListener after the direct handlers.
            this.CreateAndQueueEventDelegate(
                typeof(PmaListener), typeof(UartDataReceivedHandler), "FireUartDataReceived", this, args);
        }

        /// <summary>
        /// Checks wheter this instance has been disposed off and raises an exception if this is the case.
        /// Shall be called by all instance members.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance has been disposed.</exception>
        private void CheckDisposed()
        {
            // This relies on the base class Disposed flag and is called by members before they
            // send commands.
            if (this.Disposed)
            {
                throw new ObjectDisposedException(typeof(SP35_PMA5110_Device).Name);
            }
        }

        /// <summary>
        /// Returns a string that represents the current buffer.
        /// </summary>
        /// <param name="buffer">The buffer to get the string representation from.</param>
        /// <returns>String representing the buffer.</returns>
        private static string GetStringRepresentation(byte[] buffer)
        {
            // A null buffer yields count 0, which the overload then reports as "<null>".
            return GetStringRepresentation(buffer, 0, buffer == null ? 0 : buffer.Length);
        }

        private static string GetStringRepresentation(byte[] buffer, int offset, int count)
        {
            string result;

            if (buffer == null)
            {
                result = "<null>";
            }
            else if (count == 0)
            {
                // A zero count on a non-null buffer prints "<empty>" instead of reading
                // buffer[offset].
                result = "<empty>";
            }
            else
            {
                var builder = new StringBuilder();
                int index;
                // The loop stops before the last byte so that byte can be appended without a
                // trailing space. For example, {0x01, 0xAB} gives "01 AB".
                int lastByteIndex = offset + count - 1;
                for (index = offset; index < lastByteIndex; index++)
                {
                    builder.AppendFormat("{0:X2} ", buffer[index]);
                }

                builder.AppendFormat("{0:X2}", buffer[index]);

                result = builder.ToString();
            }

            return result;
        }
    }
}
