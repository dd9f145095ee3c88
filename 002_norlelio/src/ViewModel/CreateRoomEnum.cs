
/*
 * Marks whether a room is being created or modified.
 */
namespace norlelio.ViewModel
{
    public enum CreateRoomEnum
    {
        create,
        modify
    }
}
