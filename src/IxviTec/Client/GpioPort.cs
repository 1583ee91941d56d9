/*
 * Byte port selectors; GPIO_PORT_0, GPIO_PORT_1 and PortF are aliases equal to A, B and F, and X
 * to Z start at 128.
 */
using System;

namespace IxviTec.Client
{
	[Serializable]
	public enum GpioPort : byte
	{
		A = 0,
		GPIO_PORT_0 = A,
		B = 1,
		GPIO_PORT_1 = B,
		C = 2,
		D = 3,
		E = 4,
		F = 5,
		PortF = F,
		Led = 6,
		Switch = 7,
		Vadj = 8,
		X = 128,
		Y = 129,
		Z = 130
	}
}
