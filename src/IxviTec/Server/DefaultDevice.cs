using System;
using IxviTec.Client;
using IxviTec.Client.Eeprom;

namespace IxviTec.Server
{
    /// <summary>
    /// Stands in when no board is attached: every I/O call and voltage setting throws
    /// NotSupportedException.
    /// </summary>
    public sealed class DefaultDevice : DeviceBase
    {
        internal DefaultDevice()
            : base()
        {
        }

        /// <summary>
        /// Reset and Initialize do nothing, so code that sets up the device works without hardware
        /// present.
        /// </summary>
        public override void Reset()
        {
        }

        protected override void SetVoltageCore(VoltageSourceEntry source, int value)
        {
            // Changing a voltage is refused, so callers must handle NotSupportedException.
            throw new NotSupportedException("The default device does not support this operation");
        }

        protected internal override void Initialize()
        {
        }

        /// <summary>
        /// Sends the specified byte array to the serial port
        /// </summary>
        /// <param name="buffer">The array of bytes to send</param>
        public override void Write(byte[] buffer)
        {
            throw new NotSupportedException("The default device does not support this operation");
        }

        /// <summary>
        /// Sends the specified byte array to the serial port
        /// </summary>        
        /// <param name="buffer">The array of bytes to send</param>
        /// <param name="transaction">The transaction which must be complete when the I/O execution finishes</param>
        public override void Write(byte[] buffer, ITransaction transaction)
        {
            throw new NotSupportedException("The default device does not support this operation");
        }

        /// <summary>
        /// Formats the <paramref name="buffer"/>, beginning at <paramref name="offset"/>, and writes for the next <paramref name="count"/> bytes to 
        /// the serial port
        /// </summary>
        /// <param name="buffer">The array of bytes to send</param>
        /// <param name="offset">The offset in the array where the bytes to send begin</param>
        /// <param name="count">The number of bytes to send</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("The default device does not support this operation");
        }

        /// <summary>
        /// Formats the <paramref name="buffer"/>, beginning at <paramref name="offset"/>, and writes for the next <paramref name="count"/> bytes to 
        /// the serial port
        /// </summary>        
        /// <param name="buffer">The array of bytes to send</param>
        /// <param name="offset">The offset in the array where the bytes to send begin</param>
        /// <param name="count">The number of bytes to send</param>
        /// <param name="transaction">The transaction which must be complete when the I/O execution finishes</param>
        public override void Write(byte[] buffer, int offset, int count, ITransaction transaction)
        {
            throw new NotSupportedException("The default device does not support this operation");
        }

        /// <summary>
        /// Reads data from the serial port
        /// </summary>
        /// <param name="count">The maximum number of bytes to read</param>
        public override byte[] Read(int count)
        {
            throw new NotSupportedException("The default device does not support this operation");
        }

        /// <summary>
        /// Reads data from the serial port
        /// </summary>
        /// <param name="count">The maximum number of bytes to read</param>
        /// <param name="transaction">The transaction which must be complete when the I/O execution finishes</param>
        public override void Read(int count, ITransaction transaction)
        {
            throw new NotSupportedException("The default device does not support this operation");
        }

        public override int FpgaVersion
        {
            // Reports -1 because there is no FPGA to read a version from.
            get { return -1; }
        }

        public override byte[] GetFpgaProgram(MasterBoardType type)
        {
            // Returns null, so callers must check before using a program image.
            return null;
        }

        public override int FirmwareVersion
        {
            // Reports -1 for the firmware version, meaning no board is present.
            get { return -1; }
        }

        public override byte[] GetFirmwareProgram(MasterBoardType type)
        {
            // There is no firmware image to give, so this returns null.
            return null;
        }
    }
}
