using System;
using System.Collections.Generic;

using IxviTec.Server.Mpsse;

namespace IxviTec.Server.Mpsse
{
	/// <summary>
	/// Queue of MPSSE commands which are executed in a single call.
	/// </summary>
	public class MpsseTransaction
	{
        private List<MpsseCommand> commands;
		private TransactionHelper transactionHelper;
		private MpsseInterface owner;
		private bool executed;
		
		protected internal MpsseTransaction(MpsseInterface owner)
		{
			this.owner = owner;
			this.commands = new List<MpsseCommand>();
		}

		internal List<MpsseCommand> Commands
		{
			get { return this.commands; }
		}

		/// <summary>
		/// Gets the parent MpsseInterface which created this transaction.
		/// </summary>
		public MpsseInterface Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// Gets or sets execution state of the transaction.
		/// </summary>
		public bool Executed
		{
			get { return this.executed; }
			internal set { this.executed = value; }
		}
        
		/// <summary>
		/// Gets the number of queued commands aka the number of return values.
		/// </summary>
		public int CommandCount
		{
			get { return this.commands.Count; }
		}

		/// <summary>
		/// Gets a list of return values from the commands queued at transaction.
		/// </summary>
		/// <remarks>
		/// Index aka order of return values is same as order in queue. 
		/// </remarks>
		public TransactionHelper ReturnValues
		{
			get 
			{
				// Return values are filled in only during execution, so reading them earlier
				// throws.
				if (!executed)
				{
					throw new InvalidOperationException("Need to execute transaction first.");
				}

				if (this.transactionHelper == null)
				{
					this.transactionHelper = new TransactionHelper(this);
				}
				return this.transactionHelper;
			}
		}

		/// <summary>
		/// Executes all commands queued in transaction.
		/// </summary>
		public void Execute()
		{
			this.owner.ExecuteTransaction(this);
        }

		/// <summary>
		/// Helper class to access return values via integer index.
		/// </summary>
		public class TransactionHelper
		{
			private MpsseTransaction parent;
			
			internal TransactionHelper(MpsseTransaction parent)
			{
				this.parent = parent;
			}

			/// <summary>
			/// Gets number of return values.
			/// </summary>
			public int Count
			{
				get { return this.parent.commands.Count; }
			}

			/// <summary>
			/// Gets a return value.
			/// </summary>
			/// <param name="index">Index of return value</param>
			/// <returns>Return value</returns>
			public object this[int index]
			{
				// The index follows queue order. For a command with no response, ReturnValue is
				// whatever that command type reports.
				get { return this.parent.commands[index].ReturnValue; }
			}
		}
	}
}
