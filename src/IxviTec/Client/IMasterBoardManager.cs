/*
 * Top-level contract that lists connected master boards, reports the server, FTDI library and
 * driver versions, and manages listeners.
 */
using System;
using IxviTec.Client.Event;

namespace IxviTec.Client
{
	public interface IMasterBoardManager
	{
		IMasterBoard[] GetConnectedMasterBoards();

		Version ServerVersion { get; }

		Version FtdiLibraryVersion { get; }

		Version FtdiDriverVersion { get; }

		void AddListener(MasterBoardManagerListener listener);
		void RemoveListener(MasterBoardManagerListener listener);
	}
}
