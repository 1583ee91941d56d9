/*
 * Plain record of three public fields describing one JTAG device, with no behavior.
 */
namespace IxviTec.Server.Jtag
{
	class JtagDevice
	{
		public uint    IdCode;
		public int     IrLength;
		public string  DeviceName;
	}
}
