/*
 * Runs a CRC-protected acceleration measurement and returns a MeasureAccelerationItem holding a
 * status and three 16-bit readings. PrepareCommand builds the request with a two-byte CRC appended
 * and queues an I2C write, a SleepCommand of 1000 and a nine-byte I2C read. InterpretCommand
 * checks the CRC of that reply before decoding it. The srate byte is included only when srate is
 * not -1, and isSp37A1 widens the gain to two bytes.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MeasureAccelerationProgramMetaCommand : MetaCommand
    {
        private int gain;
        private int srate;
        private bool isSp37A1;

        /// <summary>
        /// Basic form: srate -1 leaves the sample rate byte out of the request.
        /// </summary>
        public MeasureAccelerationProgramMetaCommand(int gain, bool isSp37A1) : this(gain, -1, isSp37A1) {}

        public MeasureAccelerationProgramMetaCommand(int gain, int srate, bool isSp37A1) : base(3) { this.gain = gain; this.srate = srate; this.isSp37A1 = isSp37A1; }

        protected override void InterpretCommand()
        {
            byte[] arr = (byte[])((Command)SubCommands[2]).ReturnValue;

            // The reply is accepted only when the CRC computed over all nine bytes, the two
            // trailing check bytes included, is zero in its low 16 bits; any other result throws
            // before a field is read.
            if ((CrcUtil.CalculateCrc(arr, 9) & 0xFFFF) != 0x0000)
            {
                throw new System.Exception("CRC sent by target in function 'Measure Acceleration' is incorrect!");
            }

            StatusCode sc = StatusCode.Undefined;

            // The status byte is cast without being checked against the defined StatusCode values.
            sc = (StatusCode)arr[0];
            int mX = 0, mY = 0, mZ = 0;
            // Bytes 1-6 hold three values, high byte first, each from 0 to 65535: bytes 0x01 and
            // 0x2C give 300.
            mX = (int)(arr[1] << 8 | arr[2]);
            mY = (int)(arr[3] << 8 | arr[4]);
            mZ = (int)(arr[5] << 8 | arr[6]);

            this.internalReturnValue = new MeasureAccelerationItem(sc, mX, mY, mZ);
        }

        protected override void PrepareCommand()
        {
            byte[] arr;
            uint crc;

            // basic measurement
            if (srate == -1)
            {
                if (isSp37A1) {
                    arr = new byte[5];
                    arr[0] = 0xA8;
                    arr[1] = (byte)(gain >> 8 & 0xFF);
                    arr[2] = (byte)(gain & 0xFF);
                    // The CRC covers only the bytes before it and fills the last two positions,
                    // high byte first.
                    crc = CrcUtil.CalculateCrc(arr, 3);
                    arr[3] = (byte)(crc >> 8 & 0xFF);
                    arr[4] = (byte)(crc & 0xFF);
                }
                else {
                    arr = new byte[4];
                    arr[0] = 0xA8;
                    arr[1] = (byte)gain;
                    crc = CrcUtil.CalculateCrc(arr, 2);
                    arr[2] = (byte)(crc >> 8 & 0xFF);
                    arr[3] = (byte)(crc & 0xFF);
                }
            }
            // extended measurement
            else
            {
                if (isSp37A1) {
                    arr = new byte[6];
                    arr[0] = 0xA8;
                    arr[1] = (byte)(gain >> 8 & 0xFF);
                    arr[2] = (byte)(gain & 0xFF);
                    arr[3] = (byte)srate;
                    crc = CrcUtil.CalculateCrc(arr, 4);
                    arr[4] = (byte)(crc >> 8 & 0xFF);
                    arr[5] = (byte)(crc & 0xFF);
                }
                else {
                    arr = new byte[5];
                    arr[0] = 0xA8;
                    arr[1] = (byte)gain;
                    arr[2] = (byte)srate;
                    crc = CrcUtil.CalculateCrc(arr, 3);
                    arr[3] = (byte)(crc >> 8 & 0xFF);
                    arr[4] = (byte)(crc & 0xFF);
                }
            }

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(1000);
            this.SubCommands[2] = new I2CReadCommand(9);
        }
    }
}
