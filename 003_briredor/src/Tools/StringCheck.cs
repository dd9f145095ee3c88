using System.Text.RegularExpressions;

namespace briredor.Tools
{
    /// <summary>
    /// The account and password rules of the sign-up and transfer forms.
    /// </summary>
    public static class StringCheck
    {
        /// <summary>
        /// A mainland mobile number: 11 digits starting with 1 and a second digit 3-9.
        /// </summary>
        public static bool IsPhoneNum(this string value)
        {
            return value != null && Regex.IsMatch(value, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// The password rule of StringResources.CryptographicCheckString: letters and digits both
        /// present, nothing else, 8 to 20 long. On failure msg holds that rule.
        /// </summary>
        public static bool IsValidPassword(this string value, ref string msg)
        {
            if (value != null && Regex.IsMatch(value, @"^(?=.*[A-Za-z])(?=.*\d)[A-Za-z\d]{8,20}$"))
                return true;
            msg = StringResources.CryptographicCheckString;
            return false;
        }
    }
}
