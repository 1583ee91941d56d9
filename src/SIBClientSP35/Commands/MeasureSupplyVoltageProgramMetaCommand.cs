/*
 * Measures supply voltage with CRC-protected framing and returns a MeasureVoltageItem of a status
 * and two 16-bit readings. The request is one command byte plus its two-byte CRC; after a
 * SleepCommand of 420 a seven-byte reply is read and checked.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MeasureSupplyVoltageProgramMetaCommand : MetaCommand
    {
        public MeasureSupplyVoltageProgramMetaCommand() : base(3) { }

        protected override void InterpretCommand()
        {
            byte[] arr = (byte[])((Command)SubCommands[2]).ReturnValue;

            // The reply holds the status, two values in bytes 1-4 (high byte first) and two CRC
            // bytes; the CRC run over all seven bytes must come out zero in its low 16 bits.
            if ((CrcUtil.CalculateCrc(arr, 7) & 0xFFFF) != 0x0000)
            {
                throw new System.Exception("CRC sent by target in function 'Measure Supply Voltage' is incorrect!");
            }

            StatusCode sc = StatusCode.Undefined;

            sc = (StatusCode)arr[0];
            int vDut = 0, vIO = 0;
            vDut = (int)(arr[1] << 8 | arr[2]);
            vIO = (int)(arr[3] << 8 | arr[4]);

            this.internalReturnValue = new MeasureVoltageItem(sc, vDut, vIO);
        }

        protected override void PrepareCommand()
        {
            byte[] arr;
            uint crc;

            arr = new byte[3];
            arr[0] = 0xAA;
            crc = CrcUtil.CalculateCrc(arr, 1);
            arr[1] = (byte)(crc >> 8 & 0xFF);
            arr[2] = (byte)(crc & 0xFF);

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(420);
            this.SubCommands[2] = new I2CReadCommand(7);

        }
    }
}
