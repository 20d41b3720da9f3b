namespace GameDesign
{
    /// <summary>
    /// Helpers shared by the design elements.
    /// </summary>
    public static class GDUtils
    {
        /// <summary>
        /// Compares the left value with the right one; for example GreaterThan is left > right.
        /// </summary>
        public static bool Compare(GDComparator comparator, float left, float right)
        {
            switch (comparator)
            {
                case GDComparator.EqualTo:          return left == right;
                case GDComparator.NotEqualTo:       return left != right;
                case GDComparator.GreaterThan:      return left > right;
                case GDComparator.LessThan:         return left < right;
                case GDComparator.GreaterOrEqualTo: return left >= right;
                case GDComparator.LessOrEqualTo:    return left <= right;
            }
            return false;
        }
    }
}
