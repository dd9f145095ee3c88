using System;
using System.Collections.Generic;
using System.IO;
using briredor.Tools;

namespace norlelio.Config
{
    /// <summary>
    /// The accounts that signed in on this computer, kept as JSON in the config folder
    /// (accounts.json). The last one stored comes first.
    /// </summary>
    public class AccountStore
    {
        private static string FilePath => Path.Combine(ConfigHelper.CreateConfigDirectory(""), "accounts.json");

        public List<AccountItem> Instances { get; set; } = new List<AccountItem>();

        /// <summary>
        /// The stored accounts, or null when there is no store or it cannot be read.
        /// </summary>
        public static AccountStore Get()
        {
            try
            {
                return SerializationHelper.DeserializeFileToData<AccountStore>(FilePath);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "AccountStore.Get");
                return null;
            }
        }

        /// <summary>
        /// Puts the account first in the store with the password given (already protected, or
        /// empty), replacing an earlier entry of the same account.
        /// </summary>
        public static void Store(string account, string password)
        {
            AccountStore store = Get() ?? new AccountStore();
            store.Instances.RemoveAll(x => string.Equals(x.Account, account, StringComparison.OrdinalIgnoreCase));
            store.Instances.Insert(0, new AccountItem { Account = account, Password = password });
            SerializationHelper.SerializationDataToFile(store, FilePath);
        }
    }
}
