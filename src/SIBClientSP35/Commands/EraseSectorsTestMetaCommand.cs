/*
 * Erases by writing one of two request forms over I2C and pausing. One byte is read back only on
 * the isRevSp37A1 path, and that byte becomes the int return value; otherwise the result is 0.
 */
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;

namespace SIBClientSP35.Commands
{
	class EraseSectorsTestMetaCommand : MetaCommand
	{
		private int sectors;
        private bool isReduced;
        private bool isRevSp37A1;

		public EraseSectorsTestMetaCommand(int sectors, bool isReduced, bool isRevSp37A1)
		{
			this.sectors = sectors;
            this.isReduced = isReduced;
            this.isRevSp37A1 = isRevSp37A1;
		}

		protected override void InterpretCommand()
		{
            if (isRevSp37A1)
            {
                byte[] eraseSectorsResponse = (byte[])SubCommands[2].ReturnValue;
                internalReturnValue = (int)eraseSectorsResponse[0];
            }
            else
            {
                internalReturnValue = 0;
            }
		}

		protected override void PrepareCommand()
		{
            byte[] request;
            // The reduced form sends only 0xc9 and ignores sectors. The full form sends 0x30
            // followed by the sector value as one byte.
            if (isReduced)
            {
                request = new byte[1];
                request[0] = 0xc9;
            }
            else
            {
                request = new byte[2];
                request[0] = 0x30;
                request[1] = (byte)sectors;
            }
			// Sub-commands are appended rather than indexed, so the list holds two of them, or
			// three when isRevSp37A1 is set. InterpretCommand reads index 2 only in that case.
			SubCommands.Add(new I2CWriteCommand(request));
			SubCommands.Add(new SleepCommand(200000));
            if (isRevSp37A1)
            {
                SubCommands.Add(new I2CReadCommand(1));
            }
		}
	}
}
