/*
 * Starts a temperature measurement over I2C and returns only the device's status byte as a
 * StatusCode. PrepareCommand queues a write of the request, a SleepCommand of 1000 and a one-byte
 * read. InterpretCommand throws when the read byte is not a defined StatusCode.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    class MeasureTemperatureMetaCommand : MetaCommand
    {
        private int resultLocation;

        public MeasureTemperatureMetaCommand() : this (-1) { }

        public MeasureTemperatureMetaCommand(int resultLocation) : base(3) { this.resultLocation = resultLocation; }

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

            // Without a result location only the command byte is sent; otherwise the result
            // location's low byte follows as a second byte.
            if (resultLocation == -1) {
                arr = new byte[1];
                arr[0] = (byte)0x48;
            }
            else {
                arr = new byte[2];
                arr[0] = (byte)0x48;
                arr[1] = (byte)resultLocation;
            }

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(1000);
            this.SubCommands[2] = new I2CReadCommand(1);
        }
    }
}
