/*
 * Four hall filter modes; default_filter is 0, the enum's default value.
 */
namespace norlelio.LocalModel
{
    public enum LocalHallFilterType
    {
        default_filter,
        all_filter,
        room_filter,
        hall_filter
    }
}
