using System;
using IxviTec.Server.Util;
using System.IO;
using IxviTec.Server.Mpsse.Commands;
using System.Collections.Generic;

namespace IxviTec.Server.Mpsse
{
    /// <summary>
    /// Base class for MPSSE interfaces.
    /// Provides useful methods to use with ftdi_chip 
    /// in asynchronous bit bang mode with MPSSE engine.
    /// </summary>
    public abstract class MpsseInterface : IDisposable
    {
        /// <summary>
        /// GPIO values are kept masked to 12 bits, so only the low 12 pins are held.
        /// </summary>
        private IntPtr handle;				// Handle to device.
		private double frequency;			// Clock frequency to use.
		private bool isLoopbackEnabled;		// Is loopback mode activated?
		private int portDirection;			// Direction of port pins.
		private int portValue;				// Output value of port pins.

		/// <summary>
        /// Max clock frequency for SPI communication.
        /// </summary>
        public const double MaxFrequency = 6000000;

		/// <summary>
		/// MpsseInterface constructor.
		/// </summary>
		/// <param name="handle">Native device handle to ftdi chip.</param>
		/// <param name="frequency">Clock frequency to use.</param>
		/// <param name="portDirection">Direction of port pins.</param>
		/// <param name="portValue">Output value of port pins.</param>
        public MpsseInterface(IntPtr handle, double frequency, int portDirection, int portValue)
        {
            this.handle = handle;
			
			this.isLoopbackEnabled = false;
			this.frequency = frequency;
			this.portDirection = portDirection & 0xfff;
			this.portValue = portValue & 0xfff;

			// The constructor talks to the device. Construction therefore fails if the handle is
			// invalid or any setup step reports an error.
			Reset();
        }
        
        /// <summary>
        /// Gets native device handle of this ftdi interface.
        /// </summary>
        public IntPtr Handle
        {
            get { return this.handle; }
        }

		/// <summary>
		/// Gets or sets clock frequency used.
		/// </summary>
        /// <exception cref="ArgumentException">If frequency is not in valid range.</exception>
		public double Frequency
		{
			get { return this.frequency; }
			set
			{
				// The frequency is stored only after the divisor command succeeds, so a failed
				// write leaves the old value in place. This range check is not applied to the
				// value passed to the constructor.
				if (value > MpsseInterface.MaxFrequency || value < 91)
				{
					throw new ArgumentException("Valid frequency range from 91Hz zo 6MHz.");
				}

				ExecuteCommand(new SetClockDivisorCommand(value));

				this.frequency = value;
			}
		}

		/// <summary>
		/// Gets or sets state of loopback mode (used for testing purposes).
		/// </summary>
		public bool IsLoopbackEnabled
		{
			get { return this.isLoopbackEnabled; }
			set
			{
				if (value)
				{
					ExecuteCommand(new LoopbackCommand(true));
				}
				else
				{
					ExecuteCommand(new LoopbackCommand(false));
				}

				this.isLoopbackEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets the direction of the GPIO pins.
		/// </summary>
		public int PortDirection
		{
			get { return this.portDirection; }
			set
			{
				// The chip sets direction and value together, so the value cached in portValue is
				// sent along with the new direction.
				ExecuteCommand(new SetBitsCommand(value & 0xfff, this.portValue));
				this.portDirection = value & 0xfff;
			}
		}

		/// <summary>
		/// Gets or sets the value of the GPIO pins.
		/// </summary>
		public int PortValue
		{
			// The getter reads the pins back from the chip, not the cached portValue. It may
			// differ from what was last set, for example on input pins.
			get
			{
				ReadBitsCommand cmd = new ReadBitsCommand();
				ExecuteCommand(cmd);

				return cmd.RxValue;
			}
			set
			{
				ExecuteCommand(new SetBitsCommand(this.portDirection, value & 0xfff));
				this.portValue = value & 0xfff;
			}
		}
        
		#region Public (non-MPSSE-specific methods).

		/// <summary>
		/// Closes connection to dll interface.
		/// </summary>
		public void Dispose()
		{
			// Close dll connection, will also empty output buffer.
			FTD2XXNative.FT_Close(this.handle);
			// After Dispose the handle is zero, and any further command fails at CheckStatus.
			this.handle = IntPtr.Zero;
        }

		/// <summary>
		/// Resets the ftdi device.
		/// </summary>
		/// <remarks>
		/// This includes some necessary steps to make the device
		/// runs properly at highspeed.
		/// </remarks>
		public virtual void Reset()
		{
			// Reset and enable MPSSE engine.
			CheckStatus(FTD2XXNative.FT_ResetDevice(this.handle), "FT_ResetDevice");
			CheckStatus(FTD2XXNative.FT_Purge(this.handle, FTD2XXNative.FT_PurgeFlags.All), "FT_Purge");

			CheckStatus(FTD2XXNative.FT_SetLatencyTimer(this.handle, 16), "FT_SetLatencyTimer");
			CheckStatus(FTD2XXNative.FT_SetTimeouts(this.handle, -1, -1), "FT_SetTimeouts");
			CheckStatus(FTD2XXNative.FT_SetBitMode(this.handle, 0xfb, FTD2XXNative.BitModes.ResetBitMode), "FT_SetBitMode");
			// The mode is reset first, and only then is MPSSE enabled. The order matters and
			// should be kept.
			CheckStatus(FTD2XXNative.FT_SetBitMode(this.handle, 0xfb, FTD2XXNative.BitModes.MPSSE), "FT_SetBitMode");

			// Reset device and try sending 65537 bit mode commands (send immediate command)
			// to mpsse engine to assure that host and device are synchronized.
			CheckStatus(FTD2XXNative.FT_ResetDevice(this.handle), "FT_ResetDevice");
			CheckStatus(FTD2XXNative.FT_Purge(this.handle, FTD2XXNative.FT_PurgeFlags.All), "FT_Purge");

			// 65537 SEND_IMMEDIATE bytes are sent as bit mode commands, so that host and device
			// end up synchronised.
			byte[] buffer = new byte[65537];
			for (int i = 0; i < 65537; i++)
			{
				buffer[i] = MpsseCommand.SEND_IMMEDIATE;
			}

			int nb;
			CheckStatus(FTD2XXNative.FT_Write(this.handle, buffer, buffer.Length, out nb), "FT_Write");

			// Again, reset device and purge everything.
			CheckStatus(FTD2XXNative.FT_ResetDevice(this.handle), "FT_ResetDevice");
			// The purge after the flood discards any bytes the flood produced, so the basic
			// commands start with empty buffers.
			CheckStatus(FTD2XXNative.FT_Purge(this.handle, FTD2XXNative.FT_PurgeFlags.All), "FT_Purge");
			
			// Execute some basic multiple commands to set clock rate, loopback mode and data port pins.
			MpsseCommand[] basicCommands = new MpsseCommand[] { 
				new LoopbackCommand(this.isLoopbackEnabled),
				new SetClockDivisorCommand(this.frequency),
				new SetBitsCommand(this.portDirection, this.portValue)
			};

			// The cached loopback, clock and pin settings are reapplied, so a Reset keeps the
			// current configuration.
			ExecuteCommand(basicCommands);
		}

		/// <summary>
		/// Creates a transaction object.
		/// </summary>
		/// <remarks>
		/// A transaction object implements some methods which provide
		/// an easy to use interface to the mpsse interface.
		/// Instead of calling the base methods directly, the calls and the parameters 
		/// are cached to an internal buffer and will be executed in a single call to the FTDI chip.
		/// In order to read back the responded data, the backfed data must be sent back to the host
		/// <b>before</b> execution. It cannot be read after execution!
		/// </remarks>
		/// <returns></returns>
		public virtual MpsseTransaction CreateTransaction()
		{
			return new MpsseTransaction(this);
		}

		/// <summary>
		/// Executes all commands which are currently in the executable list of the transaction.
		/// </summary>
		/// <param name="transaction">
		/// Transaction object used to provide a list of commands to be executed.
		/// </param>
		/// <exception cref="ArgumentNullException">If transaction is null.</exception>
		/// <exception cref="ArgumentException">If transaction is not from this interface or if the transaction already has been executed.</exception>
		public virtual void ExecuteTransaction(MpsseTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (transaction.Owner != this)
			{
				throw new ArgumentException("Transaction created from other interface.", "transaction");
			}

			if (transaction.Executed)
			{
				throw new ArgumentException("Transaction already executed.", "transaction");
			}

			// If the write or read throws, Executed stays false.
			ExecuteCommand(transaction.Commands);

			transaction.Executed = true;
		}
		#endregion

		#region Methods dealing with command lists.
		
		/// <summary>
		/// Queues a single command for the specified transaction.
		/// </summary>
		/// <param name="command">Command to execute.</param>
		/// <param name="transaction">Transaction to queue command to.</param>
        /// <exception cref="ArgumentNullException">If command or transaction is null.</exception>
        /// <exception cref="ArgumentException">If transaction is not from this interface or transaction has already been executed.</exception>
		protected void QueueCommand(MpsseCommand command, MpsseTransaction transaction)
		{
			if (command == null) 
			{
				throw new ArgumentNullException("command");
			}

			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (transaction.Owner != this)
			{
				throw new ArgumentException("Transaction created from other interface.", "transaction");
			}

			if (transaction.Executed)
			{
				throw new ArgumentException("Transaction already executed.", "transaction");
			}

			transaction.Commands.Add(command);
		}
		
		/// <summary>
		/// Queues a range of commands for the specified transaction.
		/// </summary>
        /// <param name="commands">Commands to be queued.</param>
		/// <param name="transaction">Transaction to queue commands to.</param>
        /// <exception cref="ArgumentNullException">If command or transaction is null.</exception>
        /// <exception cref="ArgumentException">If transaction is not from this interface or transaction has already been executed.</exception>
		protected void QueueCommand(IList<MpsseCommand> commands, MpsseTransaction transaction)
		{
			if (commands == null)
			{
				throw new ArgumentNullException("commands");
			}

			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (transaction.Owner != this)
			{
				throw new ArgumentException("Transaction created from other interface.", "transaction");
			}

			if (transaction.Executed)
			{
				throw new ArgumentException("Transaction already executed.", "transaction");
			}

			transaction.Commands.AddRange(commands);
		}
		#endregion
		
		#region Protected utility methods to communicate with MPSSE engine (the command need to be in one of the three internal mpsse engine modes!).

		/// <summary>
		/// Executes a single MPSSE command.
		/// </summary>
		/// <remarks>
		/// A command executed with ExecuteCommand(...) is committed immediately.
		/// </remarks>
        /// <param name="command">MpsseCommand to execute.</param>
        /// <exception cref="Exception">If communication via dll with chip fails.</exception>
		protected void ExecuteCommand(MpsseCommand command)
		{
			int written;

			int txLen = command.TxByteCount;
			int rxLen = command.RxByteCount;

            // One extra byte is reserved for SEND_IMMEDIATE, which is appended after the payload
            // and counted in txLen.
            byte[] buffer = new byte[txLen + 1];
			command.SerializeRequest(new MemoryStream(buffer, true));
			buffer[txLen++] = MpsseCommand.SEND_IMMEDIATE;

			CheckStatus(FTD2XXNative.FT_Write(this.handle, buffer, txLen, out written), "FT_Write");

			if (txLen != written ) 
			{
                throw new Exception("FT_Write failed to write all bytes.");
			}
				
			if (rxLen > 0) 
			{
				buffer = new byte[rxLen];

				CheckStatus(FTD2XXNative.FT_Read(this.handle, buffer, rxLen, out written), "FT_Read");

				if (rxLen != written)
				{
					throw new Exception("FT_Read failed to read expected length.");
				}
			} 
			else 
			{
                buffer = new byte[0];
            }

			// When rxLen is 0, an empty stream is still passed so that every command gets its
			// DeserializeResponse call.
			command.DeserializeResponse(new MemoryStream(buffer, false));
		}

		/// <summary>
		/// Executes MPSSE commands from list of commands.
		/// </summary>
		/// <remarks>
		/// A command executed with ExecuteCommand(...) is committed immediately.
		/// </remarks>
        /// <param name="commands">List of MPSSE commands to execute.</param>
		protected void ExecuteCommand(IList<MpsseCommand> commands)
		{
			int written;
			
			int txLen = 0;
			int rxLen = 0;
			
			for (int i=0; i<commands.Count; i++)
			{
				txLen += commands[i].TxByteCount;
				rxLen += commands[i].RxByteCount;
			}

			// All commands go out in one write and their responses come back in one read. Each
			// command then consumes its own slice of the response in list order.
			byte[] request = new byte[txLen + 1];

			MemoryStream stream = new MemoryStream(request, true);

			for (int i=0; i<commands.Count; i++)
			{
				commands[i].SerializeRequest(stream);
			}

			request[txLen++] = MpsseCommand.SEND_IMMEDIATE;

			CheckStatus(FTD2XXNative.FT_Write(this.handle, request, txLen, out written), "FT_Write");

			if (txLen != written ) 
			{
				throw new Exception("FT_Write failed to write all bytes.");
			}

			byte[] response;

			// Read only if there are data to receive.
			if (rxLen > 0) 
			{
				response = new byte[rxLen];

				CheckStatus(FTD2XXNative.FT_Read(this.handle, response, rxLen, out written), "FT_Read");

				if (rxLen != written)
				{
					throw new Exception("FT_Read failed to read expected length.");
				}
			} 
			else 
			{
				response = new byte[0];
			}

			stream = new MemoryStream(response, false);

			for (int i=0; i<commands.Count; i++)
			{
				commands[i].DeserializeResponse(stream);
			}
		}

		/// <summary>
        /// Checks return code of a FTD2XX-API dll call.
		/// </summary>
		/// <param name="status">Return code to check.</param>
		/// <param name="method">Name of method to be called when exception is raised.</param>
		private static void CheckStatus(FTD2XXNative.FT_STATUS status, string method) 
		{
			if (status != FTD2XXNative.FT_STATUS.FT_OK) 
			{
				throw new Exception(string.Format("{0} returned {1}.", method, status.ToString()));
			}
		}
		#endregion
	}
}
