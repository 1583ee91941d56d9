/*
 * Starts a supply voltage measurement over I2C and returns the status byte the device sends back.
 * PrepareCommand queues a write, a SleepCommand of 420 and a one-byte read. InterpretCommand
 * converts that byte to a StatusCode, or throws when it is not a defined value.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MeasureSupplyVoltageMetaCommand : MetaCommand
    {
        private int resultLocation;

        public MeasureSupplyVoltageMetaCommand() : this (-1) { }

        public MeasureSupplyVoltageMetaCommand(int resultLocation) : base(3) { this.resultLocation = resultLocation; }

        protected override void InterpretCommand()
        {
            byte[] returnValue = (byte[])((Command)SubCommands[2]).ReturnValue;

            if (!Enum.IsDefined(typeof(StatusCode), returnValue[0]))
            {
                throw new ApplicationException(string.Format("Unable to parse response;'{0}' is not a valid Status Code status.", returnValue[0]));
            }

            this.internalReturnValue = (StatusCode)returnValue[0];
        }

        protected override void PrepareCommand()
        {
            byte[] arr;

            // The default -1 sends only the command byte; any other value is appended as a second
            // byte, low eight bits only.
            if (resultLocation == -1) {
                arr = new byte[1];
                arr[0] = (byte)0x4B;
            }
            else {
                arr = new byte[2];
                arr[0] = (byte)0x4B;
                arr[1] = (byte)resultLocation;
            }

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(420);
            this.SubCommands[2] = new I2CReadCommand(1);
         
        }
    }
}
