using System;
using System.Text;

using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Represents an EepromRead command.
    /// </summary>
	public class EepromReadCommand : Command
	{
        #region Fields
        /// <summary>
        /// ID of the board.
        /// </summary>
        private string boardId;

        /// <summary>
        /// Address at which the eeprom is read.
        /// </summary>
        private int address;

        /// <summary>
        /// Number of bytes to read from the address.
        /// </summary>
        private int count;
		#endregion

        #region Command code

        /// <summary>
        /// Command code used when command-specific data should be sent.
        /// This code is defined in the SIB protocol.
        /// </summary>
        public const int EepromReadCommandCode = 0x21;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates new empty instance of the command.
        /// </summary>
        public EepromReadCommand() : base(1)
        {
        }
        /// <summary>
        /// Creates an instance of type EepromReadCommand and initializes a new 
        /// instance of the <see cref="EepromReadCommand"/> class to receive 
        /// <paramref name="count"/> bytes of the subboard's Eeprom, on address
        /// <paramref name="address"/>.
        /// </summary>
        /// <param name="boardId">Subboard ID of the board.</param>
        /// <param name="address">Address at which the Eeprom is read from.</param>
        /// <param name="count">Number of bytes to read.</param>
        public EepromReadCommand(string boardId, int address, int count) : base(1)
		{
			this.BoardId = boardId;
			this.Address = address;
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
        /// Gets the address at which the Eeprom is read from.
        /// </summary>
        /// <value>
        /// A value of type <see cref="int"/> that specifies the address from 
        /// which the Eeprom is read.<br/>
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
        /// Gets the the number of bytes to read.
        /// </summary>
        /// <value>
        /// A value of type <see cref="int"/> that specifies the number of bytes to read.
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
        /// Interprets response frame. Sets the return value; the byte array 
        /// read from the Eeprom is stored in its buffer.
        /// </summary>
        protected override void InterpretCommand()
		{
			// A missing entry comes out as null and is reported as a timeout. An empty response
			// list would instead throw from the indexer.
			ResponseFrame response = ResponseFrames[0] as ResponseFrame;

			if (response == null)
			{
				throw new IxviTecException("A timeout occurred while sending a 'I2C EEPROMRead' command.");
			}

			byte[] data = response.GetData();

			// A non-Ack reply still carries data when its first byte is 0x04. That byte is
			// stripped and the rest is treated as the data read.
			if (response.Status != ResponseFrameStatus.Ack)
			{
				// Check first byte, if it a NAK frame
				if (data.Length == 0)
				{
					throw new IxviTecException("Corrupted 'I2C EEPROMRead' response frame received.");
				}
				if (data[0] != 0x04)
				{
					throw new IxviTecException("Nak received while sending a 'I2C EEPROMRead' command.");
				}

				// remove NAK code from collection
				byte[] temp = new byte[data.Length - 1];
				Buffer.BlockCopy(data, 1, temp, 0, data.Length - 1);
				data = temp;
			}


			// The check only rejects more bytes than requested. A shorter reply, even an empty
			// one, is returned as it is.
			if (data.Length > count)
			{
				throw new IxviTecException("Corrupted 'I2C EEPROMRead' response frame received.");
			}

			this.internalReturnValue = data;
		}
        /// <summary>
        /// Prepares the request frame to be written.
        /// </summary>
		protected override void PrepareCommand()
		{
            RequestFrame frame;
			byte[] data = new byte[12];
            
            // At most 8 ASCII characters of the board ID are copied. Shorter IDs leave zero
            // padding in the 8-byte ID field, and longer ones are cut.
            Encoding.ASCII.GetBytes(boardId, 0, boardId.Length < 8 ? boardId.Length : 8,
                data, 0);
			// Address and count are written big-endian, 2 bytes each. For example, address 0x0123
			// and count 16 give 01 23 00 10. Count is not range-checked, so only its low 16 bits
			// are sent.
			data[8] = (byte)((this.address >> 8) & 0xFF);
			data[9] = (byte)(this.address & 0xFF);
			data[10] = (byte)((this.count >> 8) & 0xFF);
			data[11] = (byte)(this.count & 0xFF);

            frame = new RequestFrame();
            frame.CommandCode = EepromReadCommandCode;
            frame.SetData(data);
            // Index 0 is the single slot created by base(1).
            this.RequestFrames[0]  = frame;
		}
        #endregion
    }
}
