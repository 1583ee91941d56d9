/*
 * Measures temperature with CRC-checked framing and returns a MeasureTemperatureItem built from a
 * status and two 16-bit values. A three-byte request, a command byte plus its CRC, is written, a
 * SleepCommand of 600 follows, and seven reply bytes are read.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MeasureTemperatureProgramMetaCommand : MetaCommand
    {
        public MeasureTemperatureProgramMetaCommand() : base(3) { }

        protected override void InterpretCommand()
        {
            byte[] arr = (byte[])((Command)SubCommands[2]).ReturnValue;

            // A correct reply gives a CRC of zero over all seven bytes; bytes 1-2 and 3-4 are then
            // decoded high byte first, so 0x00, 0x64 gives 100.
            if ((CrcUtil.CalculateCrc(arr, 7) & 0xFFFF) != 0x0000)
            {
                throw new System.Exception("CRC sent by target in function 'Measure Temperature' is incorrect!");
            }

            StatusCode sc = StatusCode.Undefined;

            sc = (StatusCode)arr[0];
            int o, s;
            o = (int)(arr[1] << 8 | arr[2]);
            s = (int)(arr[3] << 8 | arr[4]);

            this.internalReturnValue = new MeasureTemperatureItem(sc, o, s);
        }

        protected override void PrepareCommand()
        {
            byte[] arr;
            uint crc;

            arr = new byte[3];
            arr[0] = 0xA9;
            crc = CrcUtil.CalculateCrc(arr, 1);
            arr[1] = (byte)(crc >> 8 & 0xFF);
            arr[2] = (byte)(crc & 0xFF);

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(600);
            this.SubCommands[2] = new I2CReadCommand(7);
        }
    }
}
