using System.Collections.Generic;

namespace FlexPath
{
    /// <summary>
    /// Descending order, so that rows removed one by one in this order never shift an index that
    /// is still to be removed.
    /// </summary>
    class ComparerForInt : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            return y.CompareTo(x);
        }
    }
}
