/*
 * Runs a CRC-checked pressure measurement and returns a MeasurePressureItem with the status and
 * three 16-bit values. The request is a first byte, the gain (one byte, or two for isSp37A1), a
 * sample rate byte when srate is not -1, and then a two-byte CRC of everything before it. The
 * sub-commands write that request, sleep 1000 and read nine bytes, which InterpretCommand verifies
 * and decodes.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MeasurePressureProgramMetaCommand : MetaCommand
    {
        private int gain;
        private int srate;
        private bool isSp37A1;

        public MeasurePressureProgramMetaCommand(int gain, bool isSp37A1) : this (gain, -1, isSp37A1) { }

        public MeasurePressureProgramMetaCommand(int gain, int srate, bool isSp37A1): base(3) { this.gain = gain; this.srate = srate; this.isSp37A1 = isSp37A1; }

        protected override void InterpretCommand()
        {
            byte[] arr = (byte[])((Command)SubCommands[2]).ReturnValue;

            // Running the CRC over the whole reply, including its last two check bytes, must give
            // zero in the low 16 bits; otherwise the reply is rejected before decoding.
            if ((CrcUtil.CalculateCrc(arr, 9) & 0xFFFF) != 0x0000)
            {
                throw new System.Exception("CRC sent by target in function 'Measure Pressure' is incorrect!");
            }

            StatusCode sc = StatusCode.Undefined;

            // Cast directly, so a status byte outside the defined StatusCode values is not
            // rejected here.
            sc = (StatusCode)arr[0];
            int pX = 0, pY = 0, pZ = 0;
            // Each value is built high byte first from a byte pair, so 0xFF, 0xFE gives 65534;
            // bytes 7 and 8 take part only in the CRC check.
            pX = (int)(arr[1] << 8 | arr[2]);
            pY = (int)(arr[3] << 8 | arr[4]);
            pZ = (int)(arr[5] << 8 | arr[6]);

            this.internalReturnValue = new MeasurePressureItem (sc, pX, pY, pZ);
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
                    arr[0] = 0xA7;
                    arr[1] = (byte)(gain >> 8 & 0xFF);
                    arr[2] = (byte)(gain & 0xFF);
                    // For gain 0x0102 the CRC input is the three bytes A7 01 02, and its result
                    // fills bytes 3 and 4, high byte first.
                    crc = CrcUtil.CalculateCrc(arr, 3);
                    arr[3] = (byte)(crc >> 8 & 0xFF);
                    arr[4] = (byte)(crc & 0xFF);
                }
                else {
                    arr = new byte[4];
                    arr[0] = 0xA7;
                    arr[1] = (byte)gain;
                    crc = CrcUtil.CalculateCrc(arr, 2);
                    arr[2] = (byte)(crc >> 8 & 0xFF);
                    arr[3] = (byte)(crc & 0xFF);
                }
            }
            // extended measurement
            else
            {
                if (isSp37A1)
                {
                    arr = new byte[6];
                    arr[0] = 0xA7;
                    arr[1] = (byte)(gain >> 8 & 0xFF);
                    arr[2] = (byte)(gain & 0xFF);
                    arr[3] = (byte)srate;
                    crc = CrcUtil.CalculateCrc(arr, 4);
                    arr[4] = (byte)(crc >> 8 & 0xFF);
                    arr[5] = (byte)(crc & 0xFF);
                }
                else
                {
                    arr = new byte[5];
                    arr[0] = 0xA7;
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
