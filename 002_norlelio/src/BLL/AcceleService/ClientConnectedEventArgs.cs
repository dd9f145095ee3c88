/*
 * Event data carrying the identifier of a client that connected.
 */
namespace norlelio.BLL.AcceleService
{
    public class ClientConnectedEventArgs : System.EventArgs
    {
        public string ClientId { get; set; }
    }
}
