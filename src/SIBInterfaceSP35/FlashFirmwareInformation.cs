/*
 * Holders for status-and-value results, for a configuration and register set, and for event
 * arguments. The CRC and measurement items take all their values in the constructor and expose
 * them only through getters. LFConfiguration and RegisterSet check each value in their setters and
 * throw on out-of-range input, leaving the stored value unchanged. Every type is marked
 * Serializable, and most override ToString to print numbers as zero-padded hexadecimal for logs.
 */
using System;
using System.ComponentModel;

namespace SIBInterfaceSP35
{
	[Serializable]
	public class FlashCheckCrcItem
	{
		private CrcError crcError;
			
		private int crc;

		public FlashCheckCrcItem(CrcError crcError, int crc)
		{
			this.crcError = crcError;
			this.crc = crc;
		}

		public CrcError CrcError
		{
			get
			{
				return crcError;
			}
		}
			
		public int Crc
		{
			get
			{
				return crc;
			}
		}

		/// <summary>
		/// X4 sets a minimum of four hex digits, so crc 0x1A2B prints as CRC=0x1A2B and 0x12 as
		/// CRC=0x0012. A wider or negative value prints every digit, so -1 becomes CRC=0xFFFFFFFF.
		/// </summary>
		public override string ToString()
		{
			return String.Format("[CRC Status={0};CRC=0x{1:X4}]", 
				crcError, crc);
		}

	}
	

	/// <summary>
	/// Mutable pair with no range checks on either setter; both values start at zero.
	/// </summary>
	[Serializable]
	public class OffsetPoint
	{
		int adcOffset;
		
		int adcValue;


		public int AdcOffset
		{
			get
			{
				return adcOffset;
			}
			set
			{
				adcOffset = value;
			}
		}
		
		public int AdcValue
		{
			get
			{ 
				return adcValue;
			}
			set
			{ 
				adcValue = value;
			}
		}

		public override string ToString()
		{
			// AdcOffset is padded to two hex digits and AdcValue to four, so offset 5 and value
			// 0x123 print as [AdcOffset=0x05;AdcValue=0x0123].
			return String.Format("[AdcOffset=0x{0:X2};AdcValue=0x{1:X4}]", AdcOffset, AdcValue);
		}

	}

	[Serializable]
	public class MeasureVoltageItem
	{
		private StatusCode statusCode;
		
		private int compensatedVoltage;
		
		private int rawVoltage;


		/// <summary>
		/// Stores the three values exactly as given; no check relates the compensated reading to
		/// the raw one.
		/// </summary>
		public MeasureVoltageItem(StatusCode statusCode, int compensatedVoltage, int rawVoltage)
		{
			this.statusCode = statusCode;
			this.compensatedVoltage = compensatedVoltage;
			this.rawVoltage = rawVoltage;
		}


		public StatusCode StatusCode
		{
			get
			{
				return statusCode;
			}
		}
		
		public int CompensatedVoltage
		{
			get
			{
				return compensatedVoltage;
			}
		}
		
		public int RawVoltage
		{
			get
			{
				return rawVoltage;
			}
		}


		public override string ToString()
		{
			// Status prints through its own ToString, while both voltages get at least four hex
			// digits.
			return String.Format("[Status={0};Compensated Voltage=0x{1:X4};Raw Voltage=0x{2:X4}]", 
				statusCode, compensatedVoltage, rawVoltage);
		}

	}


	[Serializable()]
	public class MeasurePressureItem
	{
		private StatusCode statusCode;
		
		private int compensatedPressure;
		
		private int rawPressure;
		
		private int rawTemperature;


		public MeasurePressureItem(StatusCode statusCode, int compensatedPressure, int rawPressure, int rawTemperature)
		{ 
			this.statusCode = statusCode;
			this.compensatedPressure = compensatedPressure;
			this.rawPressure = rawPressure;
			this.rawTemperature = rawTemperature;
		}


		public StatusCode StatusCode
		{
			get
			{
				return statusCode;
			}
		}
		
		public int CompensatedPressure
		{
			get
			{
				return compensatedPressure;
			}
		}
		
		public int RawPressure
		{
			get
			{
				return rawPressure;
			}
		}	
				
		public int RawTemperature
		{
			get
			{
				return rawTemperature;
			}
		}

		public override string ToString()
		{
			// The same four-digit minimum applies to all three numbers, so a raw temperature of
			// 0x7F prints as 0x007F.
			return String.Format("[Status={0};Compensated Pressure=0x{1:X4};Raw Pressure=0x{2:X4};Raw Temperature=0x{3:X4}]", 
				statusCode, compensatedPressure, rawPressure, rawTemperature);
		}

	}
	
	[Serializable()]
	public class MeasureAccelerationItem
	{
		private StatusCode statusCode;
		
		private int compensatedAcceleration;
		
		private int rawAcceleration;
		
		private int rawTemperature;


		public MeasureAccelerationItem(StatusCode statusCode, int compensatedAcceleration, int rawAcceleration, int rawTemperature)
		{ 
			this.statusCode = statusCode;
			this.compensatedAcceleration = compensatedAcceleration;
			this.rawAcceleration = rawAcceleration;
			this.rawTemperature = rawTemperature;
		}


		public StatusCode StatusCode
		{
			get
			{
				return statusCode;
			}
		}
		
		public int CompensatedAcceleration
		{
			get
			{
				return compensatedAcceleration;
			}
		}
		
		public int RawAcceleration
		{
			get
			{
				return rawAcceleration;
			}
		}	
				
		public int RawTemperature
		{
			get
			{
				return rawTemperature;
			}
		}

		public override string ToString()
		{
			return String.Format("[Status={0};Compensated Acceleration=0x{1:X4};Raw Acceleration=0x{2:X4};Raw Temperature=0x{3:X4}]", 
				statusCode, compensatedAcceleration, rawAcceleration, rawTemperature);
		}

	}


	
	[Serializable()]
	public class LFConfiguration
	{
		private int dataRate;
		
		private int dutyCycle;
		
		private DutyCycleType dutyCycleType;
		
		private int validBits;


		/// <summary>
		/// These defaults bypass the setters, but each one would pass their checks: 100000 is
		/// within the data-rate range, 0 is a valid bit count and A is a declared member.
		/// </summary>
		public LFConfiguration()
		{
			dataRate = 100000;
			dutyCycle = 0;
			dutyCycleType = DutyCycleType.A;
			validBits = 0;
		}


		public int DataRate
		{
			get
			{
				return dataRate;
			}
			set
			{
				// The accepted range is 256 to 12500000 inclusive, so 255 throws and 256 is
				// stored.
				if ((value < 256)||(value > 12500000))
					throw new ArgumentOutOfRangeException("value", value, "Value cannot be less than 100kHz or more than 25MHz.");
				dataRate = value;
			}
		}

		public int DutyCycle
		{
			get
			{
				return dutyCycle;
			}
			set
			{
				// Any integer is stored here; no range is enforced.
				dutyCycle = value;
			}
		}
		
		public DutyCycleType DutyCycleType
		{
			get
			{
				return dutyCycleType;
			}
			set
			{
				// Enum.IsDefined rejects a number cast into the enum that has no named member, so
				// only declared members are stored.
				if (!Enum.IsDefined(typeof(DutyCycleType), value))
					throw new InvalidEnumArgumentException("value", (byte)value, typeof(DutyCycleType));
				dutyCycleType = value;
			}
		}
		
		public int ValidBits
		{
			get
			{
				return validBits;
			}
			set
			{
				// Valid values are 0 to 7 inclusive. Both 8 and -1 throw and leave the previous
				// value unchanged.
				if ((value < 0)||(value > 7))
					throw new ArgumentOutOfRangeException("value", value, "Value cannot be less than zero or more than 7.");
				validBits = value;
			}
		}


	}

	[Serializable()]
	public class MeasureTemperatureItem
	{
		private StatusCode statusCode;
		
		private int compensatedTemperature;
		
		private int rawTemperature;


		public MeasureTemperatureItem(StatusCode statusCode, int compensatedTemperature, int rawTemperature)
		{
			this.statusCode = statusCode;
			this.compensatedTemperature = compensatedTemperature;
			this.rawTemperature = rawTemperature;
		}


		public StatusCode StatusCode
		{
			get
			{
				return statusCode;
			}
		}
		
		public int CompensatedTemperature
		{
			get
			{
				return compensatedTemperature;
			}
		}
		
		public int RawTemperature
		{
			get
			{
				return rawTemperature;
			}
		}

		public override string ToString()
		{
			return String.Format("[Status={0};Compensated Temperature=0x{1:X4};Raw Temperature=0x{2:X4}]", statusCode, compensatedTemperature, rawTemperature);
		}

	}

	/// <summary>
	/// The public fields have no validation. registers stays null until a caller assigns an array,
	/// and nothing ties its length to a register count.
	/// </summary>
	[Serializable]
	public class Registers8051
	{
		public int programCounter;
		public int programStatusWord;
		public int accumulator;
		public int registerB;
		public int stackPointer;
		public int dataPointer;
		
		public byte[] registers;

		public Registers8051()
		{
		}
	}

	/// <summary>
	/// Storage is narrow, byte for R0 to R7 and ushort for the data pointer. Every setter rejects
	/// values that would not fit, so the casts into the fields never truncate.
	/// </summary>
	[Serializable()]
	public class RegisterSet
	{
		private ushort dataPointer;
		
		private byte r0;
		
		private byte r1;
		
		private byte r2;
		
		private byte r3;
		
		private byte r4;
		
		private byte r5;
		
		private byte r6;
		
		private byte r7;


		public RegisterSet()
		{
		}

		/// <summary>
		/// Assigns through the properties rather than the fields, so each argument gets the same
		/// range check as a later set.
		/// </summary>
		public RegisterSet(int r0, int r1, int r2, int r3, int r4, int r5, int r6, int r7, int dataPointer)
		{
			this.R0 = r0;
			this.R1 = r1;
			this.R2 = r2;
			this.R3 = r3;
			this.R4 = r4;
			this.R5 = r5;
			this.R6 = r6;
			this.R7 = r7;
			this.DataPointer = dataPointer;
		}

		
		public int DataPointer
		{
			get
			{
				return dataPointer;
			}
			set
			{
				// 0 to 65535 fits a ushort exactly, so 65536 throws rather than wrapping to 0.
				if ((value < 0)||(value > 65535))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFFFF.");
				dataPointer = (ushort)value;
			}
		}
		
		/// <summary>
		/// Maps index 0 to 7 onto R0 to R7, so this[3] and R3 read and write the same field. Any
		/// other index throws.
		/// </summary>
		public int this[int index]
		{
			get
			{
				switch(index)
				{
					case 0:
						return r0;

					case 1:
						return r1;

					case 2:
						return r2;

					case 3:
						return r3;

					case 4:
						return r4;

					case 5:
						return r5;

					case 6:
						return r6;

					case 7:
						return r7;
				
					default:
						throw new ArgumentOutOfRangeException("index", index, "Index must be between 0 and 7.");

				}
			}
			set
			{
				// The value is checked before the index, so a call with both a bad value and a bad
				// index reports the value.
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");

				switch(index)
				{
					case 0:
						r0 = (byte)value;
						break;

					case 1:
						r1 = (byte)value;
						break;

					case 2:
						r2 = (byte)value;
						break;

					case 3:
						r3 = (byte)value;
						break;

					case 4:
						r4 = (byte)value;
						break;

					case 5:
						r5 = (byte)value;
						break;

					case 6:
						r6 = (byte)value;
						break;

					case 7:
						r7 = (byte)value;
						break;
				
					default:
						throw new ArgumentOutOfRangeException("index", index, "Index must be between 0 and 7.");

				}
			}
		}

		/// <summary>
		/// Each register property repeats the 0 to 255 check of the indexer setter, so both ways of
		/// writing a register keep the same rule.
		/// </summary>
		public int R0
		{
			get
			{
				return r0;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r0 = (byte)value;
			}
		}
		
		public int R1
		{
			get
			{
				return r1;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r1 = (byte)value;
			}
		}
		
		public int R2
		{
			get
			{
				return r2;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r2 = (byte)value;
			}
		}
		
		public int R3
		{
			get
			{
				return r3;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r3 = (byte)value;
			}
		}
		
		public int R4
		{
			get
			{
				return r4;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r4 = (byte)value;
			}
		}
		
		public int R5
		{
			get
			{
				return r5;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r5 = (byte)value;
			}
		}
		
		public int R6
		{
			get
			{
				return r6;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r6 = (byte)value;
			}
		}
		
		public int R7
		{
			get
			{
				return r7;
			}
			set
			{
				if ((value < 0)||(value > 255))
					throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and 0xFF.");
				r7 = (byte)value;
			}
		}

		public override string ToString()
		{
			// The data pointer prints with four hex digits and each register with two, for example
			// DP=0x0100;R0=0x0A.
			return String.Format("[DP=0x{0:X4};R0=0x{1:X2};R1=0x{2:X2};R2=0x{3:X2};R3=0x{4:X2};R4=0x{5:X2};R5=0x{6:X2};R6=0x{7:X2};R7=0x{8:X2}]", dataPointer, r0, r1, r2, r3, r4, r5, r6, r7);
		}

	}

	[Serializable()]
	public class SlaveModeReadRequestedEventArgs : EventArgs
	{
		private int readCount;

		public SlaveModeReadRequestedEventArgs(int readCount)
		{
			this.readCount = readCount;
		}

		public int ReadCount
		{
			get
			{
				return readCount;
			}
		}

	}

	[Serializable()]
	public class SlaveModeDataReceivedEventArgs : EventArgs
	{
		private byte[] data;


		public SlaveModeDataReceivedEventArgs(byte[] data)
		{
			// Keeps the caller's array reference without copying, so changes the caller makes
			// afterwards show up in later GetData results.
			this.data = data;
		}

		/// <summary>
		/// Returns a fresh copy on each call, so a handler that changes its array does not alter
		/// the stored bytes or another handler's copy. A null array comes back as null.
		/// </summary>
		public byte[] GetData()
		{
			if (data != null)
				return (byte[])data.Clone();

			return null;
		}

	}

	[Serializable]
	public class BreakpointReachedEventArgs : EventArgs
	{
		private int breakpoint;

		public BreakpointReachedEventArgs(int breakpoint)
		{
			this.breakpoint = breakpoint;
		}

		public int Breakpoint
		{
			get
			{
				return breakpoint;
			}
		}
	}
}
