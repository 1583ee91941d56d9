using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;

namespace IxviTec.Server
{
	/// <summary>
	/// Sponsors the remoting lease of a <see cref="MasterBoard"/>.
	/// </summary>
	internal class MasterBoardSponsor : ISponsor
	{
		private MasterBoard masterBoard;
		/// <summary>
		/// Grants the one extra renewal after disposal; it is never set back, so it can happen only
		/// once.
		/// </summary>
		private bool firstCallAfterClose;

		
		public MasterBoardSponsor(MasterBoard masterBoard)
		{
			this.masterBoard = masterBoard;
			this.firstCallAfterClose = true;
		}

		public TimeSpan Renewal(ILease lease)
		{
			TimeSpan renewTime = TimeSpan.Zero;

			// While the board is alive every renewal is two minutes. After disposal there is one
			// last two-minute grace, then zero, so the lease ends.
			if (this.masterBoard.Disposed)
			{
				if (this.firstCallAfterClose)
				{
					// Sponsors are only notified right before a lease expires.  While the MasterBoard
					// is not disposed, the lease is always extended by the default renewal time.
					//  When Disposed is true and we are called for the first time after the MasterBoard has been disposed,
					// we must assume that the client is still holding a reference to the object so we must
					// keep the server alive.  In this case we ask for 2 minutes to give the client time
					// to release the object.  Any later call returns a 0 timespan, so the lease expires
					// and the object will be garbage collected normally.
					this.firstCallAfterClose = false;
					renewTime = this.DefaultRenewalTime;
				}
			}
			else
			{
				renewTime = this.DefaultRenewalTime;
			}

			return renewTime;
		}

		private TimeSpan DefaultRenewalTime
		{
			get { return TimeSpan.FromMinutes(2.0); }
		}
	}
}
