/*
 * Custom element kinds for room sharing, entry, exit, kick-out and text; none is 0.
 */
namespace norlelio.LocalModel
{
    public enum LocalCustomElemType
    {
        none,
        share_room,
        enter_room,
        exit_room,
        kick_out,
        text
    }
}
