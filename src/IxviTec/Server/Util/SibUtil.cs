/*
 * Carries data between the master board manager and thread-pool callbacks, and describes a
 * firmware image. The manager builds one EventData per remote listener, queues it with
 * ThreadPool.QueueUserWorkItem, and the callback invokes Handler with Sender and Args.
 * FirmwareContent starts every version at -1 and lets callers fill in the versions and the product
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxviTec.Server.Util
{
	#region EventData class

	/// <summary>
	/// The <code>EventData</code> class stores data needed to
	/// correctly dispatch an event data 
	/// </summary>
	internal class EventData
	{
		private object					    sender;
		/// <summary>
		/// When invoking Handler throws, the manager uses this object's remoting URI to remove the
		/// listener from its table.
		/// </summary>
		private MarshalByRefObject			target;
		private Delegate                    handler;
		private EventArgs					args;

		public EventData(object sender, MarshalByRefObject target, Delegate handler, EventArgs args)
		{	
			this.sender = sender;
			this.target = target;
			this.handler = handler;
			this.args = args;
		}

		public object Sender
		{
			get { return this.sender; }
		}

		public MarshalByRefObject Target
		{
			get { return this.target; }
		}

		public Delegate Handler
		{
			get { return this.handler; }
		}

		public EventArgs Args
		{
			get { return this.args; }
		}
	}

	#endregion

	#region FirmwareContent

	/// <summary>
	/// Describes the versions and supported products contained in a firmware image.
	/// </summary>
	internal class FirmwareContent
	{
		private int firmwareVersion;
		private int fpgaVersion;
		private IList supportedProducts;
		private int bootLoaderVersion;
		private int baseFirmwareVersion;

		/// <summary>
		/// One shared instance, so setting a version or adding a product through Empty changes it
		/// for every caller.
		/// </summary>
		private static readonly FirmwareContent empty = new FirmwareContent();

		public FirmwareContent()
		{
			// -1 marks a version that was never set. ToString prints it as FFFFFFFF, because X4
			// only sets the minimum number of digits.
			this.firmwareVersion = -1;
			this.fpgaVersion = -1;
			this.supportedProducts = new ArrayList();
			this.bootLoaderVersion = -1;
			this.baseFirmwareVersion = -1;
		}

		public static FirmwareContent Empty
		{
			get { return FirmwareContent.empty; }
		}

		public int FirmwareVersion
		{
			get { return this.firmwareVersion; }
			set { this.firmwareVersion = value; }
		}

		public int FpgaVersion
		{
			get { return this.fpgaVersion; }
			set { this.fpgaVersion = value; }
		}

		public IList SupportedProducts
		{
			get { return this.supportedProducts; }
		}

		public int BootLoaderVersion
		{
			get { return bootLoaderVersion; }
			set { this.bootLoaderVersion = value; }
		}

		public int BaseFirmwareVersion
		{
			get { return this.baseFirmwareVersion; }
			set { this.baseFirmwareVersion = value; }
		}

		public override string ToString()
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();

			text.Append('[');
			text.AppendFormat("FW Version=0x{0:X4};", this.firmwareVersion);
			text.AppendFormat("FPGA Version=0x{0:X4};", this.fpgaVersion);
			text.Append("Supported Products={");
			// A comma goes between products but not after the last one. For example, two products
			// A and B give "{A,B}", and an empty list gives "{}".
			for (int i = 0; i < this.supportedProducts.Count; i++)
			{
				text.Append(this.supportedProducts[i]);
				if (i < this.supportedProducts.Count - 1)
				{
					text.Append(',');
				}
			}
			text.Append('}');
			text.AppendFormat("Bootloader Version=0x{0:X4};", this.bootLoaderVersion);
			text.AppendFormat("Base FW Version=0x{0:X4};", this.baseFirmwareVersion);
			text.Append(']');

			return text.ToString();
		}
	}

	#endregion
}
