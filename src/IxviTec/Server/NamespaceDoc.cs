namespace IxviTec.Server
{
	/// <summary>
	/// Provides the concrete implementation of a IxviTec server.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The server contains the server object model.  This object model is remoteable, and the
	/// only class that the client should explicitly instantiate is the MasterBoardManager
	/// class.  The MasterBoardManager is a singleton class, which means it is not
	/// possible to create more than one instance per appdomain.  It exposes an events
	/// that allow clients to track the learning (or loss) of an MasterBoard.
	/// It also has a method to return en array of the MasterBoards
	/// currently detected.  The MasterBoard class allows the client to access
	/// individual registers in the SIB, and, execute batches of commands contained in
	/// Transactions.  Though the client doesn't have control over Transaction
	/// object creation, it can populate the transaction with Commands using Transaction.Enqueue() and
	/// then execute the transaction using Transaction.Execute().
	/// </para>
	/// </remarks>
	public class NamespaceDoc
	{
	}
}
