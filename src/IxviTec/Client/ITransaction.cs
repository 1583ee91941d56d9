/*
 * Item batch: ItemCount and ClearItems inspect or empty it, and Execute returns an IList, with an
 * optional int or TimeSpan timeout.
 */
using System;
using System.Collections;

namespace IxviTec.Client
{
	public interface ITransaction
	{
		int ItemCount { get; }

		void ClearItems();

		IList Execute();
		IList Execute(int timeout);
		IList Execute(TimeSpan timeout);
	}
}
