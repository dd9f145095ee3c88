namespace norlelio.Config
{
    /// <summary>
    /// One stored account: the account name and, when auto log-in was on, its password as
    /// PasswordProtect.EncryptPassword made it (empty otherwise).
    /// </summary>
    public class AccountItem
    {
        public string Account { get; set; }

        public string Password { get; set; }
    }
}
