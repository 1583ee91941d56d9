using System;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  /// <summary>
  /// Sets a voltage source through its DAC, the counterpart of GetVoltageMetaCommand: register
  /// 0x80 gets the reference setting and register 0x00 the setting that gives the voltage by
  /// GetVoltageMetaCommand's formula, (255 - set) / (255 - reference) + 1 = millivolts / 1235.
  /// </summary>
  public class SetVoltageMetaCommand : MetaCommand
  {
    private const int Reference = 122;

    private int voltageSourceId;
    private int millivolts;

    public SetVoltageMetaCommand(int voltageSourceId, int millivolts)
      : base(6)
    {
      this.voltageSourceId = voltageSourceId;
      this.millivolts = millivolts;
    }

    protected override void InterpretCommand()
    {
    }

    protected override void PrepareCommand()
    {
      byte dacAddress = 0;
      switch (voltageSourceId)
      {
        case 1: dacAddress = 0x2d * 2; break;
        case 2: dacAddress = 0x2c * 2; break;
      }
      double set = 255 - (millivolts / 1235.0 - 1) * (255 - Reference);
      byte setValue = (byte)Math.Max(0, Math.Min(255, Math.Round(set)));

      SubCommands[0] = new I2CConditionCommand(I2CBus.Bus0, I2CMode.Start);
      SubCommands[1] = new I2CWriteCommand(new byte[] { (byte)(dacAddress & 0xfe), 0x80, Reference });
      SubCommands[2] = new I2CConditionCommand(I2CBus.Bus0, I2CMode.Stop);
      SubCommands[3] = new I2CConditionCommand(I2CBus.Bus0, I2CMode.Start);
      SubCommands[4] = new I2CWriteCommand(new byte[] { (byte)(dacAddress & 0xfe), 0x00, setValue });
      SubCommands[5] = new I2CConditionCommand(I2CBus.Bus0, I2CMode.Stop);
    }
  }
}
