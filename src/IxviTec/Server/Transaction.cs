using System;
using System.Collections;
using IxviTec.Client;
using IxviTec.Server.Commands;

namespace IxviTec.Server
{
	#region Transaction class

	/// <summary>
	/// Provides an object where commands may be enqueued that will be executed in a batch operation.
	/// </summary>
	internal class Transaction : MarshalByRefObject, ITransaction
	{
		#region internal fields

		private MasterBoard masterBoard;
        private IList items;
		private Command transactionStart;
		private Command transactionStop;

        #endregion

		public Transaction(MasterBoard masterBoard)
		{
			this.masterBoard = masterBoard;
			this.items = new ArrayList();
		}

		/// <summary>
		/// Provides the number of commands that have been enqueued in this transaction.
		/// </summary>
		public int ItemCount
		{
			get 
			{
				lock (this.items.SyncRoot)
				{
					return this.items.Count;
				}
			}
		}

		/// <summary>
		/// Provides the instance of the <see cref="MasterBoard"/> that this instance is associated with.
		/// </summary>
		public MasterBoard Owner
		{
			get { return masterBoard; }
		}

		/// <summary>
		/// Removes all the commands that are currently enqueued.
		/// </summary>
		public void ClearItems()
		{
			lock (this.items.SyncRoot)
			{
				this.items.Clear();
			}
		}

		/// <summary>
		/// Enqueues the specified command for later execution.
		/// </summary>
		public void Enqueue(Command cmd)
		{
			lock (this.items.SyncRoot)
			{
				this.items.Add(cmd);
			}
		}

		/// <summary>
		/// Executes all enqueued commands in the current transaction. The method will return an array containing
		/// objects that represent the results of each individual command executed in the transaction.
		/// </summary>
		public IList Execute()
		{
			IList requestFrames;
			IList responseFrames;
			IList responseMessages;
			lock (this.items.SyncRoot)
			{
				// The whole build, query and parse runs under the items lock, so nothing can be
				// enqueued or cleared between the request frames and the parsing of their replies.
				requestFrames = GenerateRequestFrameList();
				responseFrames = masterBoard.Query(requestFrames);
				responseMessages = InvokeResponseHandlers(responseFrames);
				// Start and stop are made again on each run, and the queue is emptied after each
				// run; an exception leaves the items queued.
				this.transactionStart = null;
				this.transactionStop = null;
				items.Clear();
			}
			return responseMessages;
		}

		/// <summary>
		/// Executes all enqueued commands in the current transaction, specifying the amount of milliseconds to wait for device responsiveness.
		/// The method will return an array containing
		/// objects that represent the results of each individual command executed in the transaction.
		/// </summary>
		/// <param name="timeout">The amount of milliseconds to wait for the device to respond to any of the commands.</param>
		public IList Execute(int timeout)
		{
			IList requestFrames;
			IList responseFrames;
			IList responseMessages;
			lock (this.items.SyncRoot)
			{
				requestFrames = GenerateRequestFrameList();
				responseFrames = masterBoard.Query(requestFrames, timeout);
				responseMessages = InvokeResponseHandlers(responseFrames);
				this.transactionStart = null;
				this.transactionStop = null;
				items.Clear();
			}
			return responseMessages;
		}

		/// <summary>
		/// Executes all enqueued commands in the current transaction, specifying the amount of time to wait for device responsiveness.
		/// The method will return an array containing
		/// objects that represent the results of each individual command executed in the transaction.
		/// </summary>
		/// <param name="timeout">The <see cref="TimeSpan"/> to wait for the device to respond to any of the commands.</param>
		public IList Execute(TimeSpan timeout)
		{
			IList requestFrames;
			IList responseFrames;
			IList responseMessages;
			lock (this.items.SyncRoot)
			{
				requestFrames = GenerateRequestFrameList();
				responseFrames = masterBoard.Query(requestFrames, timeout);
				responseMessages = InvokeResponseHandlers(responseFrames);
				this.transactionStart = null;
				this.transactionStop = null;
				items.Clear();
			}
			return responseMessages;
		}

		private IList GenerateRequestFrameList()
		{
			lock (this.items.SyncRoot)
			{
				ArrayList requestFrames = new ArrayList();
				// The transaction start and stop commands wrap the enqueued commands, so the board
				// receives them as one batch.
				this.transactionStart = new TransactionCommand(true);
				requestFrames.AddRange(this.transactionStart.GenerateRequestFrames());
				foreach (Command cmd in this.items)
				{
					requestFrames.AddRange(cmd.RequestFrames);
				}
				this.transactionStop = new TransactionCommand(false);
				requestFrames.AddRange(this.transactionStop.GenerateRequestFrames());
				return requestFrames;
			}
		}

		private IList InvokeResponseHandlers(IList responseFrames)
		{
			lock (this.items.SyncRoot)
			{
				// Results come back one per enqueued command in queue order; the start and stop
				// replies are parsed but not returned.
				ArrayList responseMessages = new ArrayList(this.items.Count);
				// Frames are split only by position: each command takes as many reply frames as it
				// sent request frames. Fewer replies make GetRange throw.
				ArrayList responseFrameList = (ArrayList)ArrayList.Adapter(responseFrames);
				ArrayList responseFrameSublist;
				int beginIndex;
				int count = this.transactionStart.RequestFrames.Count;
				responseFrameSublist = responseFrameList.GetRange(0, count);
				this.transactionStart.HandleResponseFrames(responseFrameSublist);
				beginIndex = count;
				foreach (Command cmd in this.items)
				{
					count = cmd.RequestFrames.Count;
					responseFrameSublist = responseFrameList.GetRange(beginIndex, count);
					beginIndex += count;
					responseMessages.Add(cmd.HandleResponseFrames(responseFrameSublist));
				}
				count = this.transactionStop.RequestFrames.Count;
				responseFrameSublist = responseFrameList.GetRange(beginIndex, count);
				this.transactionStop.HandleResponseFrames(responseFrameSublist);

				return responseMessages;
			}
		}
	}

	#endregion
}
