/*
 * Holds a lost count plus average, maximum and minimum values as plain settable properties.
 */
namespace briredor.Model
{
    public class TcpRelayEntity
    {
        public int Lost { get; set; }
        public long Average { get; set; }
        public long Maximum { get; set; }
        public long Minimum { get; set; }
    }
}
