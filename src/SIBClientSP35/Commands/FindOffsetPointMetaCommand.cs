/*
 * Sends a target value and two settings to the target, pauses, and reads three bytes back into an
 * OffsetPoint. The first byte becomes AdcOffset, and the next two bytes form AdcValue.
 */
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
	class FindOffsetPointMetaCommand : MetaCommand
	{
        private int targetValue;
        private int adcm;
        private int adcc1;

        public FindOffsetPointMetaCommand(int targetValue, int adcm, int adcc1)
            : base(3)
		{
            this.targetValue = targetValue;
            this.adcm = adcm;
            this.adcc1 = adcc1;
		}

		protected override void InterpretCommand()
		{
			byte[] offsetPointResponse = (byte[])SubCommands[2].ReturnValue;
            OffsetPoint offsetPoint = new OffsetPoint();
            offsetPoint.AdcOffset = offsetPointResponse[0];
            // The value is read high byte first, so 0x03 and 0xE8 give 1000.
            offsetPoint.AdcValue = (offsetPointResponse[1] << 8) + offsetPointResponse[2];
			internalReturnValue = offsetPoint;
		}

		protected override void PrepareCommand()
		{
            byte[] offsetPointRequest = new byte[5];
            offsetPointRequest[0] = 0x4e;
            // The target value travels as 16 bits, high byte first, while adcm and adcc1 are each
            // cut to one byte.
            offsetPointRequest[1] = (byte)((targetValue>>8) & 0xff);
            offsetPointRequest[2] = (byte)((targetValue>>0) & 0xff);
            offsetPointRequest[3] = (byte)(adcm);
            offsetPointRequest[4] = (byte)(adcc1);

            SubCommands[0] = new I2CWriteCommand(offsetPointRequest);
            SubCommands[1] = new SleepCommand(2000);
            SubCommands[2] = new I2CReadCommand(3);
		}
	}
}
