namespace briredor.NetLog
{
    /// <summary>
    /// A record LogServer sends: it is serialized to JSON as it stands.
    /// </summary>
    public interface ILog
    {
    }
}
