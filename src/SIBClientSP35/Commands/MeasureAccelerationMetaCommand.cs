/*
 * Starts an acceleration measurement on the device over I2C and returns the one status byte it
 * answers with. PrepareCommand queues three sub-commands in order: an I2C write of the request, a
 * SleepCommand of 20000 and a one-byte I2C read, so the read happens only after the pause.
 * InterpretCommand then takes the read result from slot 2 and turns it into a StatusCode.
 */
using System;
using SIBInterfaceSP35;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    internal class MeasureAccelerationMetaCommand : MetaCommand
    {
        private int gain;
        private int adcOffset;
        private int sampleRate;
        private int resultLocation;
        private bool isSp37A1;

        /// <summary>
        /// Passing -1 for both sample rate and result location makes PrepareCommand send the
        /// shorter request without them.
        /// </summary>
        public MeasureAccelerationMetaCommand(int gain, int adcOffset, bool isSp37A1)
            : this(gain, adcOffset, -1, -1, isSp37A1)
        { }

        public MeasureAccelerationMetaCommand(int gain, int adcOffset, int sampleRate, int resultLocation, bool isSp37A1)
            : base(3) 
        {
            this.gain = gain;
            this.adcOffset = adcOffset;
            this.sampleRate = sampleRate;
            this.resultLocation = resultLocation;
            this.isSp37A1 = isSp37A1;
        }

        protected override void InterpretCommand()
        {
            byte[] returnValue = (byte[])((Command)SubCommands[2]).ReturnValue;

            // A byte that is not a defined StatusCode value is rejected with an exception instead
            // of being cast.
            if (!Enum.IsDefined(typeof(StatusCode), returnValue[0]))
            {
                throw new ApplicationException(string.Format("Unable to parse response;'{0}' is not a valid Status Code status.", returnValue[0]));
            }

            this.internalReturnValue = (StatusCode)returnValue[0];
        }

        protected override void PrepareCommand()
        {
            byte[] arr;

            // Only sampleRate is compared with -1; if it is set but resultLocation is -1, the last
            // byte sent is (byte)-1, which is 0xFF.
            if (sampleRate == -1)
            {
                // With isSp37A1 the gain takes two bytes, high byte first, otherwise just its low
                // byte: gain 0x0123 is sent as 01 23 or as 23.
                if (isSp37A1) {
                    arr = new byte[4];
                    arr[0] = (byte)0x45;
                    arr[1] = (byte)(gain >> 8 & 0xFF);
                    arr[2] = (byte)(gain & 0xFF);
                    arr[3] = (byte)adcOffset;
                }
                else {
                    arr = new byte[3];
                    arr[0] = (byte)0x45;
                    arr[1] = (byte)gain;
                    arr[2] = (byte)adcOffset;
                }
            }
            else if (isSp37A1)
            {
                arr = new byte[6];
                arr[0] = (byte)0x45;
                arr[1] = (byte)(gain >> 8 & 0xFF);
                arr[2] = (byte)(gain & 0xFF);
                arr[3] = (byte)adcOffset;
                arr[4] = (byte)sampleRate;
                arr[5] = (byte)resultLocation;
            }
            else
            {
                arr = new byte[5];
                arr[0] = (byte)0x45;
                arr[1] = (byte)gain;
                arr[2] = (byte)adcOffset;
                arr[3] = (byte)sampleRate;
                arr[4] = (byte)resultLocation;
            }

            this.SubCommands[0] = new I2CWriteCommand(arr);
            this.SubCommands[1] = new IxviTec.Server.Commands.SleepCommand(20000);
            this.SubCommands[2] = new I2CReadCommand(1);
        }
    }
}
