/*
 * Two dialog outcomes; OK is 0, the default value.
 */
namespace norlelio.ViewModel
{
    public enum MessageBoxResult
    {
        OK,
        Cancel,
    }
}
