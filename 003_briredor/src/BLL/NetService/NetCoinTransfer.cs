/*
 * Sends a signed POST to the transfer path carrying a target mobile, amount, verification code and
 * comment, and can take an existing token so that no token request is made.
 */
namespace briredor.BLL.NetService
{
  using Extension;
  using System;
  using System.Collections.Generic;
  public class NetCoinTransfer : NetBase
  {
    public string OtherAccount { get; set; }
    public string Amount { get; set; }
    public string Verify { get; set; }
    public string Comment { get; set; }
    /// <summary>
    /// JointString always gets true, whatever urlEncode is, so the body and the signature input are
    /// the same string. Any exception yields an empty string, and AdditionRequest then sends no
    /// body.
    /// </summary>
    public override string GetParameterData(bool urlEncode = false)
    {
      try
      {
        return new List<Extension.Tuple<string, string>>()
        {
          Extension.Tuple.Create("target_mobile", this.OtherAccount),
          Extension.Tuple.Create("amount", this.Amount),
          Extension.Tuple.Create("verify_code", this.Verify),
          Extension.Tuple.Create("comment", this.Comment)
        }.JointString(true, "&", "=");
      }
      catch (Exception)
      {
      }
      return string.Empty;
    }
    public NetCoinTransfer(TokenInfo token, string OtherAccount, string Amount, string Verify, string Comment)
    {
      // A non-null token here means GetTokenInfo skips its own request.
      Token = token;
      Path = "/jsAPI/user/transfer";
      Method = "POST";
      this.OtherAccount = OtherAccount;
      this.Amount = Amount;
      this.Verify = Verify;
      this.Comment = Comment;
    }
  }
}
