using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace norlelio.Config
{
    /// <summary>
    /// Reversible protection of a stored password: AES-256 with a key derived from this computer's
    /// and user's names, so the text only opens for the same user on the same computer. The output
    /// is Base64 of a random IV followed by the cipher text.
    /// </summary>
    public static class PasswordProtect
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("norlelio.Config.PasswordProtect");

        private static byte[] DeriveKey()
        {
            string seed = Environment.MachineName + "\\" + Environment.UserDomainName + "\\" + Environment.UserName;
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(seed, Salt, 10000))
            {
                return derive.GetBytes(32);
            }
        }

        /// <summary>
        /// The protected form of password; null stays null.
        /// </summary>
        public static string EncryptPassword(string password)
        {
            if (password == null)
                return null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey();
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(password);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// The password EncryptPassword protected; empty when the text is empty, damaged or was
        /// protected for another user or computer.
        /// </summary>
        public static string DecryptPassword(string protectedPassword)
        {
            if (string.IsNullOrEmpty(protectedPassword))
                return string.Empty;
            try
            {
                byte[] data = Convert.FromBase64String(protectedPassword);
                using (Aes aes = Aes.Create())
                {
                    int ivLength = aes.BlockSize / 8;
                    if (data.Length <= ivLength)
                        return string.Empty;
                    byte[] iv = new byte[ivLength];
                    Array.Copy(data, iv, ivLength);
                    aes.Key = DeriveKey();
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }
    }
}
