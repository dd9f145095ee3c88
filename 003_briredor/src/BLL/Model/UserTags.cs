using System.Collections.Generic;

namespace briredor.BLL.Model
{
    /// <summary>
    /// The user's tags, the "tags" array of the profile.
    /// </summary>
    public class UserTags : List<string>
    {
    }
}
