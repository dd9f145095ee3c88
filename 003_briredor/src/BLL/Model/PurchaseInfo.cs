namespace briredor.BLL.Model
{
    /// <summary>
    /// The plan chosen on the purchase page: its month count, its price and the buying user.
    /// </summary>
    public class PurchaseInfo
    {
        public string months { get; set; }
        public VIPPriceInfo vipInfo { get; set; }
        public UserInfo userInfo { get; set; }
    }
}
