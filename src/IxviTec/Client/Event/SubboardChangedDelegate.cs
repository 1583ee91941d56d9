/*
 * Handler signature for subboard changes, carrying the sender and a SubboardChangedEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void SubboardChangedDelegate(object sender, SubboardChangedEventArgs args);
}
