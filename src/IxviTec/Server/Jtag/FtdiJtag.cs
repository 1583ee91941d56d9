using System;
using System.Linq;
using IxviTec.Client;
using IxviTec.Server.Util;
using System.IO;

namespace IxviTec.Server.Jtag
{
	/// <summary>
	/// This class provides JTAG functionality for an FTDI chip running in MPSSE mode.
	/// </summary>
	class FtdiJtag : IDisposable
	{
		// Bits in the MPSSE command bytes.
		const byte MPSSE_WRITE_NEG = (byte) 0x01;  // Write TDI/DO on negative TCK edge.
		const byte MPSSE_BITMODE = (byte) 0x02;  // Write bits, not bytes.
		const byte MPSSE_READ_NEG = (byte) 0x04;  // Sample TDO/DI on negative TCK edge.
		const byte MPSSE_LSB = (byte) 0x08;  // LSB first.
		const byte MPSSE_DO_WRITE = (byte) 0x10;  // Write TDI/DO.
		const byte MPSSE_DO_READ = (byte) 0x20;  // Read TDO/DI.
		const byte MPSSE_WRITE_TMS = (byte) 0x40;  // Write TMS/CS.

		// MPSSE Commands
		const byte SET_BITS_LOW = (byte) 0x80;  // Set the values of the low port pins.
		const byte SET_BITS_HIGH = (byte) 0x82;  // Set the values of the high port pins.
		const byte GET_BITS_LOW = (byte) 0x81;  // Get the values of the low port pins.
		const byte GET_BITS_HIGH = (byte) 0x83;  // Get the values of the high port pins.
		const byte LOOPBACK_START = (byte) 0x84;  // Enable loopback.
		const byte LOOPBACK_END = (byte) 0x85;  // Disable loopback.
		const byte TCK_DIVISOR = (byte) 0x86;  // Set the clock divisor.
		const byte SEND_IMMEDIATE = (byte) 0x87;  // Send the output buffer now.

		// The FTDI driver handle for the adapter, which we own.
		private IntPtr handle;

		// The current state of the TAP controller.
		private TapStates currentState;

		// Buffer that holds the MPSSE commands until we send them to the FTDI driver.
		private MemoryStream commandBuffer;

		// The JTAG clock divisor.
		private int clockDivisor;

		// Whether loopback is enabled.
		private bool isLoopbackEnabled;

		// The direction of the adapter's port pins. A zero means an input,
		// a one means an output.
		private int portDirection;

		// The current value of the adapter's port pins.
		private int portValue;

		// Whether this object has been disposed.
		private bool disposed;

		/// <summary>
		/// Creates a new instance of the <see cref="FtdiJtag"/> class using the specified arguments.
		/// </summary>
		/// <param name="handle">
		/// The FTDI driver handle for the adapter.
		/// </param>
		public FtdiJtag(IntPtr handle)
			: this(handle, 0)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="FtdiJtag"/> class using the specified arguments.
		/// </summary>
		/// <param name="handle">
		/// The FTDI driver handle for the adapter.
		/// </param>
		/// <param name="clockDivisor">
		/// The JTAG clock divisor.
		/// </param>
		public FtdiJtag(IntPtr handle, int clockDivisor)
		{
			// The handle is owned from here on. Dispose closes it with FT_Close.
			this.handle = handle;

			// Start out with a 512 KiB buffer for our commands.
			this.commandBuffer = new MemoryStream(0x80000);

			// Check the clock divisor before storing it.
			FtdiJtag.CheckClockDivisor(clockDivisor);
			// This is stored before ResetFtdi, which sends this value to the adapter.
			this.clockDivisor = clockDivisor;

			// Initialize the adapter.
			this.ResetFtdi();
		}

		/// <summary>
		/// Gets a value that determines whether this object is disposed.
		/// </summary>
		/// <value>
		/// A value that determines whether this object is disposed.
		/// </value>
		public bool Disposed
		{
			get { return this.disposed; }
		}

		/// <summary>
		/// Gets a value that contains the driver handle obtained by the constructor.
		/// </summary>
		/// <value>
		/// A value that contains the FTDI driver handle.
		/// </value>
		public IntPtr Handle
		{
			get { return this.handle; }
		}

		#region Public Methods

		/// <summary>
		/// Gets or sets the JTAG clock divisor for this adapter.
		/// </summary>
		/// <value>
		/// A <see cref="System.Int32"/> containing the JTAG clock divisor for this adapter.
		/// </value>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The current divisor is invalid.
		/// </exception>
		public int ClockDivisor
		{
			get { return this.clockDivisor; }

			set
			{
				// Throw if disposed.
				if (this.disposed)
					throw new ObjectDisposedException("FtdiJtag");

				// Set the TCK divisor.
				FtdiJtag.CheckClockDivisor(this.clockDivisor);
				this.clockDivisor= value;
				this.commandBuffer.WriteByte(TCK_DIVISOR);
				// The divisor goes out as two bytes, low byte first. For example, 0x1234 is sent
				// as 0x34 and then 0x12.
				this.commandBuffer.WriteByte((byte) (this.clockDivisor & 0xff));
				this.commandBuffer.WriteByte((byte) ((this.clockDivisor >> 8) & 0xff));
				// Flush sends any commands queued earlier together with the divisor.
				this.Flush();
			}
		}

		/// <summary>
		/// Gets or sets a value that determines whether this adapter has loopback enabled.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/> value that is false normally, or true if this adapter
		/// has loopback enabled. Loopback connects TDO to TDI internally and is used for JTAG
		/// path testing.
		/// </value>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public bool IsLoopbackEnabled
		{
			get { return this.isLoopbackEnabled; }

			set
			{
				// Throw if disposed.
				if (this.disposed)
					throw new ObjectDisposedException("FtdiJtag");

				// Send the command to the chip.
				if (this.isLoopbackEnabled != value)
				{
					// A command is sent only when the state actually changes, so setting the same
					// value again costs no USB write.
					if (value)
						this.commandBuffer.WriteByte(LOOPBACK_START);
					else
						this.commandBuffer.WriteByte(LOOPBACK_END);
					this.Flush();

					// Note that we're enabled.
					this.isLoopbackEnabled = value;
				}
			}
		}

		/// <summary>
		/// Current state of the TAP controller.
		/// </summary>
		/// <value>
		/// One of the members of the <see cref="TapStates"/> enumeration.
		/// </value>
		/// <exception cref="System.ComponentModel.InvalidEnumArgumentException">
		/// The specified state is invalid.
		/// </exception>
		public TapStates CurrentState
		{
			get { return this.currentState; }
			set
			{
				// Throw if disposed.
				if (this.disposed)
					throw new ObjectDisposedException("FtdiJtag");

				// Throw if bad.
				if (!Enum.IsDefined(typeof(TapStates), value))
					throw new System.ComponentModel.InvalidEnumArgumentException(
						"value", (int) value, typeof(TapStates));

				// This only queues TMS clocks. They reach the adapter on the next Flush, which
				// also happens implicitly before any read.
				this.SetTapState(value);
			}
		}

		/// <summary>
		/// Resets the adapter and initializes its JTAG state as we require. The system uses this
		/// method so that after any problems with the adapter, we can get back to a known state.
		/// </summary>
		/// <exception cref="IxviTecException">
		/// An error occurred while trying to reset the adapter.
		/// </exception>
		public void ResetFtdi()
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");
					
			// Reset the port.
			FtdiJtag.CheckStatus(FTD2XXNative.FT_ResetDevice(this.handle), "FT_ResetDevice");

			// Purge it all.
			FtdiJtag.CheckStatus(FTD2XXNative.FT_Purge(
				this.handle, FTD2XXNative.FT_PurgeFlags.All), "FT_Purge");

			// Set the latency timer.
			FtdiJtag.CheckStatus(FTD2XXNative.FT_SetLatencyTimer(this.handle, 16), "FT_SetLatencyTimer");

			// Reset bit-bang mode.
			FtdiJtag.CheckStatus(
				FTD2XXNative.FT_SetBitMode(this.handle, 0xfb, FTD2XXNative.BitModes.ResetBitMode),
				"FT_SetBitMode");

			// Enable MPSSE.
			FtdiJtag.CheckStatus(
				FTD2XXNative.FT_SetBitMode(this.handle, 0xfb, FTD2XXNative.BitModes.MPSSE),
				"FT_SetBitMode");

			// Reset again.
			FtdiJtag.CheckStatus(FTD2XXNative.FT_ResetDevice(this.handle), "FT_ResetDevice");
			FtdiJtag.CheckStatus(FTD2XXNative.FT_Purge(
				this.handle, FTD2XXNative.FT_PurgeFlags.All), "FT_Purge");
					
			// Purge command buffer.
			for (int i = 0; i < 65537; ++i)
				this.commandBuffer.WriteByte(SEND_IMMEDIATE);

			// Set low port pin values and directions.
			this.commandBuffer.WriteByte(SET_BITS_LOW);
			// Value 8 sets only bit 3 high. Direction 11 (binary 1011) makes bits 0, 1 and 3
			// outputs and bit 2 an input. These must match portValue and portDirection below.
			this.commandBuffer.WriteByte(8);
			this.commandBuffer.WriteByte(11);

			// High port pins all low and inputs.
			this.commandBuffer.WriteByte(SET_BITS_HIGH);
			this.commandBuffer.WriteByte(0);
			this.commandBuffer.WriteByte(0);

			// These keep the fields in step with the pin setup queued above, because later port
			// writes re-send whichever half is not being changed.
			this.portDirection = 11;
			this.portValue = 8;

			// Set JTAG clock divisor.
			this.commandBuffer.WriteByte(TCK_DIVISOR);
			// This uses the divisor already stored, which the constructor has checked as 0 to
			// 65535. The low byte is sent first.
			this.commandBuffer.WriteByte((byte) (clockDivisor & 0xff));
			this.commandBuffer.WriteByte((byte) ((clockDivisor >> 8) & 0xff));
			// The queued pin and clock setup must reach the adapter before the purge below. That
			// purge clears only the driver buffers, not settings already applied.
			this.Flush();

			// Reset again.
			FtdiJtag.CheckStatus(FTD2XXNative.FT_ResetDevice(this.handle), "FT_ResetDevice");
			FtdiJtag.CheckStatus(FTD2XXNative.FT_Purge(
				this.handle, FTD2XXNative.FT_PurgeFlags.All), "FT_Purge");
			
			// Raise JTAG TMS to get JTAG to TestLogicReset.
			this.ResetTapController();

			// Move to RunTestIdle.
			this.SetTapState(TapStates.RunTestIdle);
		}

		/// <summary>
		/// Resets the state of the TAP controller without resetting the adapter, by clocking
		/// TCK five times with TMS high.
		/// </summary>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void ResetTapController()
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");
					
			// Raise JTAG TMS to get JTAG to TestLogicReset.
			this.WriteTms(0x1f, 5, 0);
			// Only the command is queued here. The hardware reaches this state when the buffer is
			// next flushed.
			this.currentState = TapStates.TestLogicReset;
		}

		/// <summary>
		/// Gets or sets the direction of the port pins of the adapter.
		/// </summary>
		/// <value>
		/// The direction of the port pins, low port in the low byte and high port in the next
		/// byte: one means an output, zero means an input.
		/// </value>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public int PortDirection
		{
			get { return this.portDirection; }
			set
			{
				// Throw if disposed.
				if (this.disposed)
					throw new ObjectDisposedException("FtdiJtag");

				// The pin-setting commands take the pin values first and then the direction mask.
				// The stored portValue is re-sent so that changing the direction does not change
				// the outputs.
				this.commandBuffer.WriteByte(SET_BITS_HIGH);
				this.commandBuffer.WriteByte((byte) ((this.portValue >> 8) & 0xff));
				this.commandBuffer.WriteByte((byte) ((value >> 8) & 0xff));
				this.commandBuffer.WriteByte(SET_BITS_LOW);
				this.commandBuffer.WriteByte((byte) (this.portValue & 0xff));
				this.commandBuffer.WriteByte((byte) (value & 0xff));
				this.Flush();
				// The field is updated only after the write succeeds. If Flush throws, the old
				// direction stays recorded.
				this.portDirection = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the port pins on the adapter.
		/// </summary>
		/// <value>
		/// Reading this property reads the high and low ports and returns the high port in the
		/// upper byte and the low port in the lower byte. Writing it sets the outputs of both ports.
		/// </value>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public int PortValue
		{
			get
			{
				// Throw if disposed.
				if (this.disposed)
					throw new ObjectDisposedException("FtdiJtag");

				// Read the current value.
				this.commandBuffer.WriteByte(GET_BITS_HIGH);
				// Both pin reads are answered together after the single SEND_IMMEDIATE below, so
				// the adapter returns two bytes.
				this.commandBuffer.WriteByte(GET_BITS_LOW);
				this.commandBuffer.WriteByte(SEND_IMMEDIATE);
				this.Flush();
				byte[] buf = new byte[2];
				int bytesRead;
				FtdiJtag.CheckStatus(
					FTD2XXNative.FT_Read(this.handle, buf, 2, out bytesRead), "FT_Read");
				// The first byte returned comes from GET_BITS_HIGH because it was queued first.
				// That byte goes in the upper byte of the result.
				return (buf[0] << 8) | buf[1];
					
			}
			set
			{
				// Throw if disposed.
				if (this.disposed)
					throw new ObjectDisposedException("FtdiJtag");

				// Note the new value.
				this.commandBuffer.WriteByte(SET_BITS_HIGH);
				// The stored direction is re-sent alongside the new values, because each set-bits
				// command always carries both.
				this.commandBuffer.WriteByte((byte) ((value >> 8) & 0xff));
				this.commandBuffer.WriteByte((byte) ((this.portDirection >> 8) & 0xff));
				this.commandBuffer.WriteByte(SET_BITS_LOW);
				this.commandBuffer.WriteByte((byte) (value & 0xff));
				this.commandBuffer.WriteByte((byte) (this.portDirection & 0xff));
				this.Flush();
				// This stores the requested output value. The getter reads the pins back from the
				// adapter instead of returning this field.
				this.portValue = value;
			}
		}

		/// <summary>
		/// Sets the TAP controller in the Run/Test/Idle state, then clocks TCK the specified
		/// number of times, generating bytes or bits of all zeroes when clocking TDI.
		/// </summary>
		/// <param name="count">
		/// The number of times to clock the TAP controller's TCK.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The count is negative.
		/// </exception>
		public void CycleTck(int count)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Throw if bad.
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", count, "Count must not be negative.");

			// Go to Run/Test/Idle.
			this.SetTapState(TapStates.RunTestIdle);

			// Clock TCK the specified number of times, while generating zeroes for TDI.
			while (count >= 8)
			{
				count -= 8;
				this.WriteTdi(0, 8);
			}
			this.WriteTdi(0, count);
		}

		/// <summary>
		/// Sets the TAP controller in the shift-DR state, then clocks TCK the specified number of
		/// times, supplying the specified bit for each clock and not sampling TDO.
		/// </summary>
		/// <param name="count">
		/// The number of bits to shift DR.
		/// </param>
		/// <param name="tdiValue">
		/// The value to write to TDI for each bit.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void ShiftBitsDR(int count, int tdiValue, TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-DR.
			this.SetTapState(TapStates.ShiftDR);
			// If the next state is still Shift-DR, the last bit is sent with TMS low and the TAP
			// stays in Shift-DR. This lets a later call continue the same shift.
			if (nextState != TapStates.ShiftDR)
			{
				// ShiftBits itself moves the TAP to Exit1-DR. SetTapState then continues from
				// there to nextState.
				this.ShiftBits(tdiValue, count, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.ShiftBits(tdiValue, count, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-DR state, then clocks TCK enough times to write
		/// the specified number of bits, supplying bits and not sampling TDO.
		/// </summary>
		/// <param name="buffer">
		/// The buffer that contains the DR values to send.
		/// </param>
		/// <param name="offset">
		/// The offset in the buffer at which to start reading DR values.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to shift DR.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller. If this value is not ShiftDR, TMS is raised for the
		/// last bit written.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void WriteDR(byte[] buffer, int offset, int bitCount, TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-DR.
			this.SetTapState(TapStates.ShiftDR);

			// Write the bits and perhaps the last one.
			if (nextState != TapStates.ShiftDR)
			{
				// nextState must differ from Shift-DR for the final bit to carry TMS high. Any
				// following state is reached from Exit1-DR.
				this.WriteBlock(buffer, offset, bitCount, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.WriteBlock(buffer, offset, bitCount, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-DR state, then clocks TCK enough times to read
		/// the specified number of bits into the specified byte array, sampling TDO.
		/// </summary>
		/// <param name="buffer">
		/// The buffer in which to write DR values.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to read DR.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller. If this value is not ShiftDR, TMS is raised for the
		/// last bit read.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void ReadDR(byte[] buffer, int bitCount, TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-DR.
			this.SetTapState(TapStates.ShiftDR);

			// Read the bits.
			if (nextState != TapStates.ShiftDR)
			{
				// The output bits are written from index 0 of buffer. No offset is taken.
				this.ReadBlock(buffer, bitCount, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.ReadBlock(buffer, bitCount, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-DR state, then clocks TCK enough times to write
		/// the value in the specified byte array, supplying bits and sampling TDO.
		/// </summary>
		/// <param name="tdiValue">
		/// The buffer that contains the DR values to send.
		/// </param>
		/// <param name="offset">
		/// The offset in the buffer at which to start reading DR values.
		/// </param>
		/// <param name="tdoValue">
		/// The buffer in which to write the DR values read back.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write DR.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller. If this value is not ShiftDR, TMS is raised for the
		/// last bit written.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void WriteReadDR(byte[] tdiValue, int offset, byte[] tdoValue, int bitCount,
			TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-DR.
			this.SetTapState(TapStates.ShiftDR);

			// Write the bits and perhaps the last one.
			if (nextState != TapStates.ShiftDR)
			{
				// tdoValue is filled from index 0, while tdiValue is read from offset.
				this.WriteReadBlock(tdiValue, offset, tdoValue, bitCount, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.WriteReadBlock(tdiValue, offset, tdoValue, bitCount, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-IR state, then clocks TCK the specified number of
		/// times, supplying the specified bit for each clock and not sampling TDO.
		/// </summary>
		/// <param name="count">
		/// The number of bits to shift IR.
		/// </param>
		/// <param name="tdiValue">
		/// The value to write to TDI for each bit.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void ShiftBitsIR(int count, int tdiValue, TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-IR.
			this.SetTapState(TapStates.ShiftIR);
			// This works like the DR variant, but stays in or leaves Shift-IR.
			if (nextState != TapStates.ShiftIR)
			{
				this.ShiftBits(tdiValue, count, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.ShiftBits(tdiValue, count, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-IR state, then clocks TCK enough times to write
		/// the specified number of bits, supplying bits and not sampling TDO.
		/// </summary>
		/// <param name="buffer">
		/// The buffer that contains the IR values to send.
		/// </param>
		/// <param name="offset">
		/// The offset in the buffer at which to start reading IR values.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to shift IR.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller. If this value is not ShiftIR, TMS is raised for the
		/// last bit written.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void WriteIR(byte[] buffer, int offset, int bitCount, TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-IR.
			this.SetTapState(TapStates.ShiftIR);

			// Write the bits and perhaps the last one.
			if (nextState != TapStates.ShiftIR)
			{
				this.WriteBlock(buffer, offset, bitCount, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.WriteBlock(buffer, offset, bitCount, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-IR state, then clocks TCK enough times to read
		/// the specified number of bits into the specified byte array, sampling TDO.
		/// </summary>
		/// <param name="buffer">
		/// The buffer in which to write IR values.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to read IR.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller. If this value is not ShiftIR, TMS is raised for the
		/// last bit read.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void ReadIR(byte[] buffer, int bitCount, TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-IR.
			this.SetTapState(TapStates.ShiftIR);

			// Read the bits.
			if (nextState != TapStates.ShiftIR)
			{
				this.ReadBlock(buffer, bitCount, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.ReadBlock(buffer, bitCount, false);
			}
		}

		/// <summary>
		/// Sets the TAP controller in the shift-IR state, then clocks TCK enough times to write
		/// the value in the specified byte array, supplying bits and sampling TDO.
		/// </summary>
		/// <param name="tdiValue">
		/// The buffer that contains the IR values to send.
		/// </param>
		/// <param name="offset">
		/// The offset in the buffer at which to start reading IR values.
		/// </param>
		/// <param name="tdoValue">
		/// The buffer in which to write the IR values read back.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write IR.
		/// </param>
		/// <param name="nextState">
		/// The next state of the TAP controller. If this value is not ShiftIR, TMS is raised for the
		/// last bit written.
		/// </param>
		/// <exception cref="ObjectDisposedException">
		/// The instance was disposed.
		/// </exception>
		public void WriteReadIR(byte[] tdiValue, int offset, byte[] tdoValue, int bitCount,
			TapStates nextState)
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Go to shift-IR.
			this.SetTapState(TapStates.ShiftIR);

			// Write the bits and perhaps the last one.
			if (nextState != TapStates.ShiftIR)
			{
				this.WriteReadBlock(tdiValue, offset, tdoValue, bitCount, true);
				this.SetTapState(nextState);
			}
			else
			{
				this.WriteReadBlock(tdiValue, offset, tdoValue, bitCount, false);
			}
		}

		/// <summary>
		/// Flushes the buffer of MPSSE commands to the adapter.
		/// </summary>
		/// <exception cref="IxviTecException">
		/// An error occurred while trying to flush the adapter.
		/// </exception>
		public void Flush()
		{
			// Throw if disposed.
			if (this.disposed)
				throw new ObjectDisposedException("FtdiJtag");

			// Send the buffer of MPSSE commands to the adapter now.
			int bytesWritten;
			// The queue is copied and then emptied before the write. As a result, a failed
			// FT_Write throws with the queued commands already discarded.
			byte[] aryCommandBuffer = this.commandBuffer.ToArray();
			this.commandBuffer.SetLength(0);
			// bytesWritten is not compared with the length sent. Only the driver status is
			// checked.
			FtdiJtag.CheckStatus(FTD2XXNative.FT_Write(this.handle, aryCommandBuffer, 
				aryCommandBuffer.Length, out bytesWritten), "FT_Write");
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Sets the current state of the TAP controller to the one specified.
		/// </summary>
		/// <param name="desired">
		/// One of the members of the <see cref="TapStates"/> enumeration indicating the
		/// desired state of the TAP controller.
		/// </param>
		private void SetTapState(TapStates desired)
		{
			byte tms = 0;

			// Exit when we're at the right state.
			while (this.currentState != desired)
			{
				// The walk follows the standard TAP graph. A target outside the current column is
				// reached by passing through Select-DR-Scan, Select-IR-Scan and, if needed,
				// Test-Logic-Reset. For example, getting from Shift-IR to Shift-DR goes Exit1-IR,
				// Update-IR, Select-DR-Scan, Capture-DR, Shift-DR, which is five TMS clocks.
				switch (this.currentState)
				{
					case TapStates.TestLogicReset:
						if (desired == TapStates.TestLogicReset)
						{
							tms = 1;
						}
						else
						{
							tms = 0;
							this.currentState = TapStates.RunTestIdle;
						}
						break;

					case TapStates.RunTestIdle:
						if (desired == TapStates.RunTestIdle)
						{
							tms = 0;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.SelectDRScan;
						}
						break;

					case TapStates.SelectDRScan:
						if ((desired == TapStates.CaptureDR) || (desired == TapStates.ShiftDR) ||
							(desired == TapStates.Exit1DR) || (desired == TapStates.PauseDR) ||
							(desired == TapStates.Exit2DR) || (desired == TapStates.UpdateDR))
						{
							tms = 0;
							this.currentState = TapStates.CaptureDR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.SelectIRScan;
						}
						break;

					case TapStates.CaptureDR:
						if (desired == TapStates.ShiftDR)
						{
							tms = 0;
							this.currentState = TapStates.ShiftDR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.Exit1DR;
						}
						break;

					case TapStates.ShiftDR:
						if (desired == TapStates.ShiftDR)
						{
							tms = 0;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.Exit1DR;
						}
						break;

					case TapStates.Exit1DR:
						// Going back into Shift-DR from Exit1-DR has to loop through Pause-DR and
						// Exit2-DR. That path is the only way back into Shift-DR that skips a new
						// capture.
						if ((desired == TapStates.ShiftDR) || (desired == TapStates.Exit1DR) ||
							(desired == TapStates.PauseDR) || (desired == TapStates.Exit2DR))
						{
							tms = 0;
							this.currentState = TapStates.PauseDR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.UpdateDR;
						}
						break;

					case TapStates.PauseDR:
						if (desired == TapStates.PauseDR)
						{
							tms = 0;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.Exit2DR;
						}
						break;

					case TapStates.Exit2DR:
						if ((desired == TapStates.ShiftDR) || (desired == TapStates.Exit1DR) ||
							(desired == TapStates.PauseDR))
						{
							tms = 0;
							this.currentState = TapStates.ShiftDR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.UpdateDR;
						}
						break;

					case TapStates.UpdateDR:
						if (desired == TapStates.RunTestIdle)
						{
							tms = 0;
							this.currentState = TapStates.RunTestIdle;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.SelectDRScan;
						}
						break;

					case TapStates.SelectIRScan:
						if ((desired == TapStates.CaptureIR) || (desired == TapStates.ShiftIR) ||
							(desired == TapStates.Exit1IR) || (desired == TapStates.PauseIR) ||
							(desired == TapStates.Exit2IR) || (desired == TapStates.UpdateIR))
						{
							tms = 0;
							this.currentState = TapStates.CaptureIR;
						}
						else
						{
							tms = 1;
							// Any target outside the IR column, other than via Update-IR, falls
							// through Test-Logic-Reset. That resets the TAP on the way to the
							// target.
							this.currentState = TapStates.TestLogicReset;
						}
						break;

					case TapStates.CaptureIR:
						if (desired == TapStates.ShiftIR)
						{
							tms = 0;
							this.currentState = TapStates.ShiftIR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.Exit1IR;
						}
						break;

					case TapStates.ShiftIR:
						if (desired == TapStates.ShiftIR)
						{
							tms = 0;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.Exit1IR;
						}
						break;

					case TapStates.Exit1IR:
						if ((desired == TapStates.ShiftIR) || (desired == TapStates.Exit1IR) ||
							(desired == TapStates.PauseIR) || (desired == TapStates.Exit2IR))
						{
							tms = 0;
							this.currentState = TapStates.PauseIR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.UpdateIR;
						}
						break;

					case TapStates.PauseIR:
						if (desired == TapStates.PauseIR)
						{
							tms = 0;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.Exit2IR;
						}
						break;

					case TapStates.Exit2IR:
						if ((desired == TapStates.ShiftIR) || (desired == TapStates.Exit1IR) ||
							(desired == TapStates.PauseIR))
						{
							tms = 0;
							this.currentState = TapStates.ShiftIR;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.UpdateIR;
						}
						break;

					case TapStates.UpdateIR:
						if (desired == TapStates.RunTestIdle)
						{
							tms = 0;
							this.currentState = TapStates.RunTestIdle;
						}
						else
						{
							tms = 1;
							this.currentState = TapStates.SelectDRScan;
						}
						break;
				}
				// Each pass through the loop moves exactly one TAP state and queues exactly one
				// TMS clock for it. This keeps currentState in step with the hardware, as long as
				// the queued commands are later flushed.
				this.WriteTms(tms, 1, 0);
			}
		}

		/// <summary>
		/// Clocks TCK the specified number of times while supplying the specified value for TDI.
		/// </summary>
		/// <param name="tdiValue">
		/// The value to write to TDI for each bit.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write.
		/// </param>
		/// <param name="goToExitState">
		/// True if we're to go to an exit state in DR or IR, false otherwise.
		/// </param>
		private void ShiftBits(int tdiValue, int bitCount, bool goToExitState)
		{
			byte b;

			// If there are bits to write,
			if (bitCount > 0)
			{
				// Get the bits to write into a single byte for defaulting if we need it.
				b = (byte) ((tdiValue == 1) ? 0xff : 0);

				// Clock TCK but don't attempt to read TDO.
				bitCount--;
				while (bitCount >= 8)
				{
					bitCount -= 8;
					this.WriteTdi(b, 8);
				}
				this.WriteTdi(b, bitCount);

				// If we're to go to an exit state upon exit (as from Read or Write),
				if (goToExitState)
				{
					// Raise the TMS bit from TRUE to cause us to exit the shift-DR or shift-IR states.
					this.WriteTms(1, 1, tdiValue);
					// The state is set here by hand because this TMS clock bypasses SetTapState.
					// The code assumes the current state is Shift-DR or Shift-IR.
					if (this.currentState == TapStates.ShiftDR)
						this.currentState = TapStates.Exit1DR;
					else
						this.currentState = TapStates.Exit1IR;
				}
				else
				{
					// Otherwise  write the last bit.
					this.WriteTdi(tdiValue, 1);
				}
			}
		}

		/// <summary>
		/// Clocks TCK enough times to write the specified number of bits from the buffer,
		/// not sampling TDO.
		/// </summary>
		/// <param name="tdiValue">
		/// An array of 8-bit unsigned integers that is the buffer from which TDI values are read.
		/// </param>
		/// <param name="offset">
		/// The zero based index of the value in buf at which to start writing to the device.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write.
		/// </param>
		/// <param name="goToExitState">
		/// True if we're to go to an exit state in DR or IR, false otherwise.
		/// </param>
		private void WriteBlock(byte[] tdiValue, int offset, int bitCount, bool goToExitState)
		{
			int remainingCount, lastByte, shiftBits;

			// If there are bits to write,
			if (bitCount > 0)
			{
				// Get the number of bytes we need.
				remainingCount = (bitCount - 1) / 8;

				// Write as many complete 64K blocks as we can.
				while (remainingCount >= 65536)
				{
					// The byte-mode length field is 16 bits wide and holds the count minus one.
					// One command can therefore carry at most 65536 bytes.
					remainingCount -= 65536;
					this.WriteTdi(tdiValue, offset, 65536);
					offset += 65536;
				}

				// Write the rest of the bytes.
				this.WriteTdi(tdiValue, offset, remainingCount);
				offset += remainingCount;

				// Get the last byte, which has extra bits.
				lastByte = tdiValue[offset];

				// Write the rest of the bits.
				shiftBits = (bitCount - 1) % 8;
				// Bit-mode writes send the low shiftBits bits of lastByte, LSB first. A shiftBits
				// of 0 queues nothing.
				this.WriteTdi(lastByte, shiftBits);

				// If we're to go to an exit state upon exit (as from Write),
				if (goToExitState)
				{
					// Raise the TMS bit from TRUE to cause us to exit the shift-DR or shift-IR states.
					this.WriteTms(1, 1, lastByte >> shiftBits);
					if (this.currentState == TapStates.ShiftDR)
						this.currentState = TapStates.Exit1DR;
					else
						this.currentState = TapStates.Exit1IR;
				}
				else
				{
					// Otherwise  write the last bit.
					this.WriteTdi(lastByte >> shiftBits, 1);
				}
			}
		}

		/// <summary>
		/// Clocks TCK enough times to write the specified number of bits, supplying values from
		/// an input array of 8-bit unsigned integers and writing the resulting TDO values to an
		/// output array of 8-bit unsigned integers.
		/// </summary>
		/// <param name="tdiValue">
		/// An array of 8-bit unsigned integers that is the buffer from which TDI values are read.
		/// </param>
		/// <param name="offset">
		/// The zero based index of the value in buf at which to start writing to the device.
		/// </param>
		/// <param name="tdoValue">
		/// An array of 8-bit unsigned integers that is the buffer to which values from the device
		/// are written.
		/// </param>
		/// <param name="bitCount">
		/// Number of bits to write.
		/// </param>
		/// <param name="goToExitState">
		/// True if we're to go to an exit state in DR or IR, false otherwise.
		/// </param>
		private void WriteReadBlock(byte[] tdiValue, int offset, byte[] tdoValue, int bitCount,
				bool goToExitState)
		{
			int remainingCount, bits, lastByte, shiftBits;
			int iStart = 0;

			// If there are bits to write,
			if (bitCount > 0)
			{
				// Get the number of bytes we need.
				remainingCount  = (bitCount - 1) / 8;

				// If the remaining count is greater than 64 KB, we must use a temporary buffer.
				if (remainingCount > 0x10000)
				{
					// Get a temporary buffer.
					byte[] tempTdoValue = new byte[65536];

					// Write as many complete 64K reads as we can.
					while (remainingCount >= 65536)
					{
						// Write 64 K into the temporary buffer then copy it to the destination.
						remainingCount -= 65536;
						// Each read sends SEND_IMMEDIATE and flushes, so every chunk is a separate
						// USB round trip, and the chunk is complete in tempTdoValue before it is
						// copied.
						this.WriteReadTdi(tdiValue, offset, tempTdoValue, 65536);
						Buffer.BlockCopy(tempTdoValue, 0, tdoValue, iStart, 65536);
						offset += 65536;
						iStart += 65536;
					}

					// Get the rest of the bytes into the temporary buffer, then copy them.
					this.WriteReadTdi(tdiValue, offset, tempTdoValue, remainingCount);
					Buffer.BlockCopy(tempTdoValue, 0, tdoValue, iStart, remainingCount);
					offset += remainingCount;
					iStart += remainingCount;
				}
				else
				{
					// Get the rest of the bytes.
					this.WriteReadTdi(tdiValue, offset, tdoValue, remainingCount);
					offset += remainingCount;
					iStart += remainingCount;
				}

				// Get the last byte, which has extra bits.
				lastByte = tdiValue[offset];

				// Get the rest of the bits.
				shiftBits = (bitCount - 1) % 8;
				bits = this.WriteReadTdi(lastByte, shiftBits);

				// If we're to go to an exit state upon exit (as from Read or Write),
				if (goToExitState)
				{
					// Raise the TMS bit from TRUE to cause us to exit the shift-DR or shift-IR states.
					bits |= this.WriteReadTms(1, 1, lastByte >> shiftBits) << shiftBits;
					if (this.currentState == TapStates.ShiftDR)
						this.currentState = TapStates.Exit1DR;
					else
						this.currentState = TapStates.Exit1IR;
				}
				else
				{
					// Otherwise write the last bit.
					bits |= this.WriteReadTdi(lastByte >> shiftBits, 1) << shiftBits;
				}

				// Put the bits in the buffer.
				tdoValue[iStart] = (byte) bits;
			}
		}

		/// <summary>
		/// Clocks TCK enough times to read the specified number of bits, not supplying TDI.
		/// </summary>
		/// <param name="tdoValue">
		/// The buffer in which to write DR or IR values.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to read DR or IR.
		/// </param>
		/// <param name="goToExitState">
		/// True if we're to go to an exit state in DR or IR, false otherwise.
		/// </param>
		private void ReadBlock(byte[] tdoValue, int bitCount, bool goToExitState)
		{
			int remainingCount, bits, shiftBits;
			int iStart = 0;

			// If there are bits to read,
			if (bitCount > 0)
			{
				// Get the number of bytes we need.
				remainingCount  = (bitCount - 1) / 8;

				// If the remaining count is greater than 64 KB, we must use a temporary buffer.
				if (remainingCount > 0x10000)
				{
					// Get a temporary buffer.
					byte[] tempTdoValue = new byte[65536];

					// Read as many complete 64K reads as we can.
					while (remainingCount >= 65536)
					{
						// Read 64 K into the temporary buffer then copy it to the destination.
						remainingCount -= 65536;
						this.ReadTdi(tempTdoValue, 65536);
						Buffer.BlockCopy(tempTdoValue, 0, tdoValue, iStart, 65536);
						iStart += 65536;
					}

					// Get the rest of the bytes into the temporary buffer, then copy them.
					this.ReadTdi(tempTdoValue, remainingCount);
					Buffer.BlockCopy(tempTdoValue, 0, tdoValue, iStart, remainingCount);
					iStart += remainingCount;
				}
				else
				{
					// Get the rest of the bytes.
					this.ReadTdi(tdoValue, remainingCount);
					iStart += remainingCount;
				}

				// Get the rest of the bits.
				shiftBits = (bitCount - 1) % 8;
				// The partial-byte read does not drive TDI data. The final bit below is sampled
				// with TDI 0.
				bits = this.ReadTdi(shiftBits);

				// If we're to go to an exit state upon exit (as from Read),
				if (goToExitState)
				{
					// Raise the TMS bit from TRUE to cause us to exit the shift-DR or shift-IR states.
					bits |= this.WriteReadTms(1, 1, 0) << shiftBits;
					if (this.currentState == TapStates.ShiftDR)
						this.currentState = TapStates.Exit1DR;
					else
						this.currentState = TapStates.Exit1IR;
				}
				else
				{
					// Otherwise read the last bit.
					bits |= this.WriteReadTdi(0, 1) << shiftBits;
				}

				// Put the bits in the buffer.
				tdoValue[iStart] = (byte) bits;
			}
		}

		/// <summary>
		/// Clocks TCK with TMS the specified value.
		/// </summary>
		/// <param name="tmsValue">
		/// The value to be supplied to TMS for each clock.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write.
		/// </param>
		/// <param name="tdiValue">
		/// The value to supply for TDI. If non-zero, this must be 1.
		/// </param>
		/// <remarks>
		/// If the bit count is 0, this method does nothing.
		/// </remarks>
		private void WriteTms(int tmsValue, int bitCount, int tdiValue)
		{
			int op = MPSSE_WRITE_TMS | MPSSE_LSB | MPSSE_BITMODE | MPSSE_WRITE_NEG;

			// If the bit count is 0, we do nothing.
			if (bitCount > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				// The bit-mode length byte holds the clock count minus one. One command therefore
				// carries 1 to 8 bits, and the callers never pass more than that.
				commandBuffer.WriteByte((byte) (bitCount - 1));
				// The third byte packs two things. Bit 7 holds the TDI level kept for every clock,
				// and the low bits hold the TMS sequence, sent LSB first. For example,
				// WriteTms(0x1f, 5, 0) queues 4 as the length byte and 0x1F as the data, which
				// gives five TMS-high clocks.
				commandBuffer.WriteByte((byte)((tdiValue << 7) | tmsValue));
			}
		}

		/// <summary>
		/// Clocks TCK with TMS the specified value, setting TDI the specified value, returning
		/// the resulting TDO value.
		/// </summary>
		/// <param name="tmsValue">
		/// The value to be supplied to TMS for each clock.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write.
		/// </param>
		/// <param name="tdiValue">
		/// The value to supply for TDI. If non-zero, this must be 1.
		/// </param>
		/// <returns>
		/// The resulting TDO value.
		/// </returns>
		/// <remarks>
		/// If the bit count is 0, this function returns 0.
		/// </remarks>
		private int WriteReadTms(int tmsValue, int bitCount, int tdiValue)
		{
			int op = MPSSE_DO_READ | MPSSE_LSB | MPSSE_WRITE_TMS | MPSSE_BITMODE | 
				MPSSE_WRITE_NEG;
			int bytesRead;
			int bits = 0;

			// If the bit count is 0, we do nothing.
			if (bitCount > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				commandBuffer.WriteByte((byte) (bitCount - 1));
				commandBuffer.WriteByte((byte) (tdiValue << 7 | tmsValue));
				// SEND_IMMEDIATE makes the adapter return the sampled byte now, instead of holding
				// it until its latency timer runs out.
				commandBuffer.WriteByte(SEND_IMMEDIATE);
				this.Flush();

				// Get the resulting TDO bits.
				byte[] byteVal = new byte[1];
				// FT_Read asks for exactly one byte, because one bit-mode read command returns one
				// byte.
				FtdiJtag.CheckStatus(FTD2XXNative.FT_Read(this.handle, byteVal, 1, out bytesRead), "FT_Read");
				bits = byteVal[0];
				// In bit mode, bits read LSB first arrive at the top of the byte. For bitCount 1,
				// the sampled bit is bit 7, and shifting right by 7 moves it to bit 0.
				bits >>= 8 - bitCount;
			}
			return bits;
		}

		/// <summary>
		/// Clocks TCK with TDI the specified values.
		/// </summary>
		/// <param name="tdiValue">
		/// An array of 8-bit unsigned integers that is the buffer from which TDI values are read.
		/// </param>
		/// <param name="offset">
		/// The zero based index of the value in buf at which to start writing to the device.
		/// </param>
		/// <param name="count">
		/// The number of bytes to write.
		/// </param>
		private void WriteTdi(byte[] tdiValue, int offset, int count)
		{
			int op = MPSSE_WRITE_NEG | MPSSE_LSB | MPSSE_DO_WRITE;

			// If the bit count is 0, we do nothing.
			if (count > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				// The byte count minus one is sent as 16 bits, low byte first. For example, 300
				// bytes is sent as 0x2B and then 0x01.
				commandBuffer.WriteByte((byte) ((count - 1) & 0xff));
				commandBuffer.WriteByte((byte) (((count - 1) >> 8) & 0xff));
				// The data bytes follow the header directly in the queue. Nothing is sent until
				// the next Flush.
				commandBuffer.Write(tdiValue, offset, count);
			}
		}

		/// <summary>
		/// Clocks TCK with TDI the specified value, setting TDI the specified value in the command
		/// buffer for sending the individual bits to the adapter. No data is read from the adapter.
		/// </summary>
		/// <param name="tdiValue">
		/// The value to be supplied to TDI for each clock.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write.
		/// </param>
		private void WriteTdi(int tdiValue, int bitCount)
		{
			int op = MPSSE_WRITE_NEG | MPSSE_LSB | MPSSE_DO_WRITE | MPSSE_BITMODE;

			// If the bit count is 0, we do nothing.
			if (bitCount > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				commandBuffer.WriteByte((byte) (bitCount - 1));
				// Only the low bitCount bits of this byte are clocked, LSB first.
				commandBuffer.WriteByte((byte) tdiValue);
			}
		}

		/// <summary>
		/// Clocks TCK for the specified number of bytes without supplying TDI, returning the
		/// resulting bytes from TDO in the specified buffer.
		/// </summary>
		/// <param name="tdoValue">
		/// An array of 8-bit unsigned integers that is the buffer to which TDO values are written.
		/// </param>
		/// <param name="count">
		/// The number of bytes to read.
		/// </param>
		private void ReadTdi(byte[] tdoValue, int count)
		{
			int op = MPSSE_READ_NEG | MPSSE_LSB | MPSSE_DO_READ;

			// If the bit count is 0, we do nothing.
			if (count > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				commandBuffer.WriteByte((byte) ((count - 1) & 0xff));
				commandBuffer.WriteByte((byte) (((count - 1) >> 8) & 0xff));

				// Send the immediate command.
				commandBuffer.WriteByte(SEND_IMMEDIATE);
				// The flush also sends any TMS or TDI commands queued earlier, so they run before
				// this read.
				this.Flush();

				// Get the resulting TDO bits.
				int bytesRead;
				// This reads count bytes, one for each byte clocked. bytesRead is not checked
				// against count.
				FtdiJtag.CheckStatus(FTD2XXNative.FT_Read(this.handle, tdoValue, count, out bytesRead), "FT_Read");
			}
		}

		/// <summary>
		/// Clocks TCK for the specified number of bits without supplying TDI, returning the
		/// resulting bits from TDO.
		/// </summary>
		/// <param name="bitCount">
		/// The number of bits to read.
		/// </param>
		private int ReadTdi(int bitCount)
		{
			int op = MPSSE_LSB | MPSSE_DO_READ | MPSSE_BITMODE;
			int bytesRead;
			int bits = 0;

			// If the bit count is 0, we do nothing.
			if (bitCount > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				commandBuffer.WriteByte((byte) (bitCount - 1));
				commandBuffer.WriteByte(SEND_IMMEDIATE);
				this.Flush();

				// Get the resulting TDO bits.
				byte[] aryBytes = new byte[1];
				FtdiJtag.CheckStatus(FTD2XXNative.FT_Read(this.handle, aryBytes, 1, out bytesRead), "FT_Read");
				bits = aryBytes[0];
				// With bitCount 3, the three samples land in bits 5 to 7. Shifting right by 5 puts
				// them in bits 0 to 2, in the order they were clocked.
				bits >>= 8 - bitCount;
			}
			return bits;
		}

		/// <summary>
		/// Clocks TCK with TDI the specified values, setting TDI the specified values in the command
		/// buffer for sending the bytes to the adapter and returning the resulting bytes from TDO
		/// in a separate buffer.
		/// </summary>
		/// <param name="tdiValue">
		/// An array of 8-bit unsigned integers that is the buffer from which TDI values are read.
		/// </param>
		/// <param name="offset">
		/// The zero based index of the value in buf at which to start writing to the device.
		/// </param>
		/// <param name="tdoValue">
		/// An array of 8-bit unsigned integers that is the buffer to which TDO values are written.
		/// </param>
		/// <param name="count">
		/// The number of bytes to write.
		/// </param>
		private void WriteReadTdi(byte[] tdiValue, int offset, byte[] tdoValue, int count)
		{
			int op = MPSSE_WRITE_NEG | MPSSE_LSB | MPSSE_DO_READ | MPSSE_DO_WRITE;

			// If the bit count is 0, we do nothing.
			if (count > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				commandBuffer.WriteByte((byte) ((count - 1) & 0xff));
				commandBuffer.WriteByte((byte) (((count - 1) >> 8) & 0xff));
				// The write data and the matching read share one command, so the adapter returns
				// count bytes.
				commandBuffer.Write(tdiValue, offset, count);

				// Send the immediate command.
				commandBuffer.WriteByte(SEND_IMMEDIATE);
				this.Flush();

				// Get the resulting TDO bits.
				int bytesRead;
				// tdoValue must hold at least count bytes from index 0.
				FtdiJtag.CheckStatus(FTD2XXNative.FT_Read(this.handle, tdoValue, count, out bytesRead), "FT_Read");
			}
		}

		/// <summary>
		/// Clocks TCK with TDI the specified values, setting TDI the specified values in the command
		/// buffer for sending the bits to the adapter and returning the resulting bits from TDO.
		/// </summary>
		/// <param name="tdiValue">
		/// The value to be supplied to TDI for each clock.
		/// </param>
		/// <param name="bitCount">
		/// The number of bits to write.
		/// </param>
		private int WriteReadTdi(int tdiValue, int bitCount)
		{
			int op = MPSSE_WRITE_NEG | MPSSE_LSB | MPSSE_DO_READ | MPSSE_DO_WRITE | 
				MPSSE_BITMODE;
			int bytesRead;
			int bits = 0;

			// If the bit count is 0, we do nothing.
			if (bitCount > 0)
			{
				// Write the command.
				commandBuffer.WriteByte((byte) op);
				commandBuffer.WriteByte((byte) (bitCount - 1));
				commandBuffer.WriteByte((byte) tdiValue);

				// Send the immediate command.
				commandBuffer.WriteByte(SEND_IMMEDIATE);
				this.Flush();

				// Get the resulting TDO bits.
				byte[] aryBytes = new byte[1];
				FtdiJtag.CheckStatus(FTD2XXNative.FT_Read(this.handle, aryBytes, 1, out bytesRead), "FT_Read");
				bits = aryBytes[0];
				// This uses the same alignment as the other bit-mode reads: the result holds
				// bitCount bits in its low end, and the first clocked bit is bit 0.
				bits >>= 8 - bitCount;
			}
			return bits;
		}

		#endregion Private Methods

		#region Implementation of IDisposable

		/// <summary>
		/// Finalizes the current instance of the system by calling the <b>Dispose</b> method.
		/// </summary>
		~FtdiJtag()
		{
			// The finalizer also closes the native handle if Dispose was never called.
			Dispose(false);
		}

		/// <summary>
		/// Disposes the system.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose, the finalizer has nothing left to release.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the object
		/// </summary>
		/// <param name="disposing">True if we're disposing, false if we're finalizing.</param>
		private void Dispose(bool disposing)
		{
			// If we still have our handle,
			if (!this.disposed)
			{
				// Release our driver.
				FTD2XXNative.FT_Close(this.handle);
				// The handle is zeroed and the object is marked disposed so that a second Dispose
				// or the finalizer does not close the handle again. FT_Close's status is ignored.
				this.handle = IntPtr.Zero;
				this.disposed = true;
			}
		}

		#endregion Implementation of IDisposable

		#region Private methods

		/// <summary>
		/// Checks an FTD2XX status, and throws an exception if the status isn't OK.
		/// </summary>
		/// <param name="status">
		/// The status value to check.
		/// </param>
		/// <param name="method">
		/// The name of the method that returned the status value.
		/// </param>
		/// <exception cref="IxviTecException">
		/// The status value wasn't OK.
		/// </exception>
		private static void CheckStatus(FTD2XXNative.FT_STATUS status, string method)
		{
			// Any status other than FT_OK becomes a IxviTecException that names the driver call.
			if (status != FTD2XXNative.FT_STATUS.FT_OK)
				throw new IxviTecException(String.Format("{0} returned {1}.", method,
					status.ToString()));
		}

		/// <summary>
		/// Verifies that the specified clock divisor is valid.
		/// </summary>
		/// <param name="value">
		/// The value to check.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The clock divisor wasn't in range.
		/// </exception>
		private static void CheckClockDivisor(int value)
		{
			// The divisor is sent as a 16-bit field, so 0 to 65535 is accepted.
			if ((value < 0) || (value > 0xffff))
				throw new ArgumentOutOfRangeException("value", value,
					"Clock divisor must be between zero and 65535.");
		}

		#endregion Private methods
	}
}
