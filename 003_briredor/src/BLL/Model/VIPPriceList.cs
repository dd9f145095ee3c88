using System.Collections.Generic;

namespace briredor.BLL.Model
{
    /// <summary>
    /// Price plans keyed by the name the server gives them (the month count, e.g. "12").
    /// </summary>
    public class VIPPriceList
    {
        public Dictionary<string, VIPPriceInfo> List { get; set; } = new Dictionary<string, VIPPriceInfo>();
    }
}
