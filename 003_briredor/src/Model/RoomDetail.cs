/*
 * Gives rooms the same name and member-count fields as halls, adding nothing of its own.
 */
namespace briredor.Model
{
    public class RoomDetail : HallDetail
    {

    }
}
