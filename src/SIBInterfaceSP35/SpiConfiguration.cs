using System;
using System.ComponentModel;
namespace SIBInterfaceSP35
{
	/// <summary>
	/// Defines the structure that groups all configuration settings for SPI interface on a SPI-capable device.
	/// </summary>
	[Serializable]
	public class SpiConfiguration
	{
		#region Class Attributes
		private int dataRate;
		private SpiClockPolarity clockPolarity;
		private SpiClockPhase clockPhase;
		private SpiChipSelectLevel chipSelectLevel;
		private int dataLength;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SIBInterfaceSP35.SpiConfiguration class.
		/// </summary>
		public SpiConfiguration()
		{
			// Defaults go through the validating setters, so each must stay inside its range:
			// 100000 is the lowest allowed rate and 8 bits lies within 1 to 16.
			this.DataRate = 100000;
			this.ClockPolarity = SpiClockPolarity.LowToHigh;
			this.ClockPhase = SpiClockPhase.ActiveOnRisingEdge;
			this.ChipSelectLevel = SpiChipSelectLevel.LowActive;
			this.DataLength = 8;
		}
		#endregion

		#region Class Properties
		/// <summary>
		/// Gets or sets data rate (Hz) configuration for SPI interface.
		/// </summary>
		/// <remarks>Value for this property should not be lower than 100000 (100kHz) or higher than 25000000 (25MHz).</remarks>
		public int DataRate
		{
			get { return this.dataRate; }
			set
			{
				// Both limits are inclusive: 100000 and 25000000 are accepted, 99999 throws and
				// the field keeps its old value.
				if (value < 100000 || value > 25000000)
				{
					throw new ArgumentOutOfRangeException("value", value, "Value cannot be less than 100kHz or more than 25MHz.");
				}
				else
				{
					this.dataRate = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets clock polarity mode configuration for SPI interface.
		/// </summary>
		public SpiClockPolarity ClockPolarity
		{
			get { return this.clockPolarity; }
			set
			{
				// A cast such as (SpiClockPolarity)42 compiles, so the check is needed to reject
				// values outside the named members.
				if (!Enum.IsDefined(typeof(SpiClockPolarity), value))
				{
					throw new InvalidEnumArgumentException("value", (int)value, typeof(SpiClockPolarity));
				}
				else
				{
					this.clockPolarity = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets clock phase mode configuration for SPI interface.
		/// </summary>
		public SpiClockPhase ClockPhase
		{
			get { return this.clockPhase; }
			set
			{
				if (!Enum.IsDefined(typeof(SpiClockPhase), value))
				{
					throw new InvalidEnumArgumentException("value", (int)value, typeof(SpiClockPhase));
				}
				else
				{
					this.clockPhase = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets chip select level configuration for SPI interface.
		/// </summary>
		public SpiChipSelectLevel ChipSelectLevel
		{
			get { return this.chipSelectLevel; }
			set
			{
				if (!Enum.IsDefined(typeof(SpiChipSelectLevel), value))
				{
					throw new InvalidEnumArgumentException("value", (int)value, typeof(SpiChipSelectLevel));
				}
				else
				{
					this.chipSelectLevel = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets data length (in bits) configuration for SPI interface.
		/// </summary>
		public int DataLength
		{
			get { return this.dataLength; }
			set
			{
				// Bit counts from 1 to 16 inclusive are allowed; zero, negative values and 17
				// upward throw without changing the field.
				if ((value < 1) || value > 16)
				{
					throw new ArgumentOutOfRangeException("value", value, "Value cannot be less than 1 or more than 16.");
				}
				else
				{
					this.dataLength = value;
				}
			}
		}
		#endregion
	}
}
