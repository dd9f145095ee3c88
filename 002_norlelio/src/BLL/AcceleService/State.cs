/*
 * Service lifecycle states, from Waiting through Started and Stopped to Terminating.
 */
namespace norlelio.BLL.AcceleService
{
    public enum State
    {
        Waiting,
        Starting,
        Started,
        Stopping,
        Stopped,
        Terminating
    }
}
