using System;
using System.Text;

using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// This class represents a command that can be sent to the master board 
    /// that will write data in a subboard eeprom.
    /// </summary>
	public class EepromWriteCommand : Command
	{
        #region Fields
        /// <summary>
        /// ID of the board.
        /// </summary>
        private string boardId;

        /// <summary>
        /// Address to which the data is written.
        /// </summary>
        private int address;

        /// <summary>
        /// Byte array containing bytes to be written.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Offset in the byte array of bytes.
        /// </summary>
        private int offset;

        /// <summary>
        /// Number of bytes to be written.
        /// </summary>
        private int count;
		#endregion

        #region Command code

        /// <summary>
        /// Command code used when command-specific data should be sent.
        /// This code is defined in the SIB protocol.
        /// </summary>
        public const int EepromWriteCommandCode = 0x20;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates new empty instance of the command.
        /// </summary>
        public EepromWriteCommand() : base(1)
        {
        }
        /// <summary>
        /// Creates an instance of the <see cref="EepromWriteCommand"/>
        /// class.
        /// </summary>
        /// <param name="boardId">Subboard ID.</param>
        /// <param name="address">Eeprom address.</param>
        /// <param name="buffer">Buffer to be sent.</param>
        /// <param name="offset">Offset within the buffer.</param>
        /// <param name="count">Number of bytes to send.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="boardId"/> is a null reference. -or- 
        /// <paramref name="buffer"/> is a null reference.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="address"/> is less than 0, or greater 
        /// than <see cref="UInt16.MaxValue"/>. -or-
        /// <paramref name="count"/> is less than 0. -or-
        /// <paramref name="offset"/> is less than 0.
        /// </exception>
		public EepromWriteCommand(string boardId, int address, byte[] buffer, int offset, int count) : base(1)
		{
			// The setters are used so the constructor gets the same null and range checks as later
			// assignments.
			this.BoardId = boardId;
			this.Address = address;
			this.Buffer = buffer;
			this.Offset = offset;
			this.Count = count;
		}
        #endregion

        #region Properties
        /// <summary>
        /// Gets the board ID of the board.
        /// </summary>
        /// <value>
        /// A value of type <see cref="string"/> that represents the ID/name of the board. 
        /// </value>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is a null reference.
        /// </exception>
        public string BoardId
        {
            get
            {
                return this.boardId;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.boardId = value;
            }
        }
		/// <summary>
        /// Gets the address at which to write to.
        /// </summary>
        /// <value>
        /// A value of type <see cref="int"/> that represents the address where 
        /// the data will be written.<br/>
        /// Range of values: <see cref="UInt16"/> value
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="value"/> is negative, or greater than 0xFFFF.
        /// </exception>
        public int Address
        {
            get
            {
                return this.address;
            }
            set
            {
                if (value < 0 || value > 65535)
                {
                    throw new ArgumentOutOfRangeException("value", value,
                        "Value is negative or greater than 0xFFFF.");
                }

                this.address = value;
            }
        }
        /// <summary>
        /// Gets the buffer to be written in the subboard Eeprom.
        /// </summary>
        /// <value>
        /// A value of type <see cref="Array"/> that represents the data buffer. 
        /// </value>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is a null reference.
        /// </exception>
        public byte[] Buffer
        {
            get
            {
                return this.buffer;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.buffer = value;
            }
        }
        /// <summary>
        /// Gets the offset (starting position) in the buffer, to be written.
        /// </summary>
        /// <value>
        /// A value of type <see cref="int"/> that represents the position in 
        /// <see cref="Buffer"/> from which to start reading.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="value"/> is negative.
        /// </exception>
        public int Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value,
                        "Value is negative.");
                }

                this.offset = value;
            }
        }
        /// <summary>
        /// Gets the number of bytes to be written.
        /// </summary>
        /// <value>
        /// A value of type <see cref="int"/> that specifies the number of bytes to send.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="value"/> is negative.
        /// </exception>
        public int Count
        {
            get
            {
                return this.count;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value,
                        "Value is negative.");
                }

                this.count = value;
            }
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Interprets response frame.
        /// </summary>
		protected override void InterpretCommand()
		{
			ResponseFrame response = ResponseFrames[0] as ResponseFrame;

			if (response == null)
			{
				throw new IxviTecException("A timeout occurred while sending a 'I2C EEPROMWrite' command.");
			}

			// Any reply other than Ack is reported as a NAK, and the data is not looked at.
			if (response.Status != ResponseFrameStatus.Ack)
			{
				throw new IxviTecException("Nak received while sending a 'I2C EEPROMWrite' command.");
			}
		}
        /// <summary>
        /// Prepares the request frame to be written.
        /// </summary>
		protected override void PrepareCommand()
		{
            RequestFrame frame;
			// The layout is 8 bytes of ID, 2 bytes of address, then the data. For example, a count
			// of 4 gives a 14-byte payload.
			byte[] data = new byte[10 + count];

			Encoding.ASCII.GetBytes(boardId, 0, boardId.Length < 8 ? boardId.Length : 8,
                data, 0);
			data[8] = (byte)((address >> 8) & 0xFF);
			data[9] = (byte)(address & 0xFF);

			// Offset plus count is not checked against the buffer length here. BlockCopy throws
			// ArgumentException when it is too large.
			System.Buffer.BlockCopy(this.buffer, this.offset, data, 10, count);

            frame = new RequestFrame();
            frame.CommandCode = EepromWriteCommandCode;
            frame.SetData(data);
            this.RequestFrames[0] = frame;
        }
        #endregion
    }
}
