using System;
namespace SIBInterfaceSP35
{
	/// <summary>
	/// Status of the device.
	/// </summary>
	[Serializable]
	public class Status
	{
		/// <summary>
		/// The setters do no checking, so the counters can take any int, including negative values.
		/// </summary>
		private bool crcFail;	
		private bool lengthExecError;
		private int errorCount;
		private int commandCount;

		/// <summary>
		/// CRC in sent message is wrong
		/// </summary>
		public bool CrcFail
		{
			get { return this.crcFail; }
			set { this.crcFail = value; }
		}

		/// <summary>
		/// Length in sent message not correct
		/// </summary>
		public bool LengthExecError
		{
			get { return this.lengthExecError; }
			set { this.lengthExecError = value; }
		}

		/// <summary>
		/// Counter for the total amount of errors which have been occurred since last reset
		/// </summary>
		public int ErrorCount
		{
			get { return this.errorCount; }
			set { this.errorCount = value; }
		}

		/// <summary>
		/// Counter for the total amount of commands which have been processed since last reset
		/// </summary>
		public int CommandCount
		{
			get { return this.commandCount; }
			set { this.commandCount = value; }
		}

		/// <summary>
		/// String representation 
		/// </summary>
		/// <returns>"[CrcFail=;LengthExecError=;ErrorCount=;CommandCount=]"</returns>
		public override string ToString()
		{
			// The flags print as True or False and the counters in the current culture, giving for
			// example [CrcFail=False;LengthExecError=True;ErrorCount=3;CommandCount=10].
			return string.Format("[CrcFail={0};LengthExecError={1};ErrorCount={2};CommandCount={3}]", this.crcFail, this.lengthExecError,  this.errorCount, this.commandCount);
		}
	}
}
