/*
 * Treats two GameInfo items as equal when both ID and Area match. Hashing on ID alone stays
 * consistent, because equal items always share an ID.
 */
using briredor.BLL.Mode;
using System.Collections.Generic;

namespace norlelio.Comparer
{
    public class GameInfComparer : IEqualityComparer<GameInfo>
    {
        public bool Equals(GameInfo x, GameInfo y)
        {
            return x.ID == y.ID && x.Area == y.Area;
        }

        public int GetHashCode(GameInfo obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
