using System.Net;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// Request headers whose Host is fixed to a name, so a request sent to an IP address still
    /// names the site it is for.
    /// </summary>
    public class CusteredHeaderCollection : WebHeaderCollection
    {
        public string Host { get; private set; }

        public CusteredHeaderCollection(string host)
        {
            Host = host;
        }

        public override string ToString()
        {
            Set("Host", Host);
            return base.ToString();
        }
    }
}
