/*
 * Acceleration states; NORMAL is value 0, so it is the enum default.
 */
namespace norlelio.BLL.Model
{
    public enum AccelerateStatus
    {
        NORMAL,
        STARTING,
        OTHERWORK,
        RUNNING,
        Checking
    }
}
