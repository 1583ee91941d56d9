using System;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  /// <summary>
  /// Writes bytes to an I2C slave: start condition, address byte with the data, and a stop
  /// condition if asked.
  /// </summary>
  public class I2CWriteMetaCommand : MetaCommand
  {
    private I2CBus bus;
    private int address;
    private byte[] buffer;
    private int offset;
    private int count;
    private bool sendStop;

    public I2CWriteMetaCommand(I2CBus bus, int address, byte[] buffer, int offset, int count, bool sendStop)
    {
      this.bus = bus;
      this.address = address;
      this.buffer = buffer;
      this.offset = offset;
      this.count = count;
      this.sendStop = sendStop;
    }

    protected override void InterpretCommand()
    {
      internalReturnValue = SubCommands[1].ReturnValue;
    }

    protected override void PrepareCommand()
    {
      // Bit 0 of the address byte is cleared to mark a write.
      byte[] data = new byte[count + 1];
      data[0] = (byte)(address & 0xfe);
      Buffer.BlockCopy(buffer, offset, data, 1, count);

      SubCommands.Add(new I2CConditionCommand(bus, I2CMode.Start));
      SubCommands.Add(new I2CWriteCommand(data));
      if (sendStop)
        SubCommands.Add(new I2CConditionCommand(bus, I2CMode.Stop));
    }
  }
}
