/*
 * Event data carrying the identifier of a client that disconnected.
 */
namespace norlelio.BLL.AcceleService
{
    public class ClientDisconnectedEventArgs : System.EventArgs
    {
        public string ClientId { get; set; }
    }
}
