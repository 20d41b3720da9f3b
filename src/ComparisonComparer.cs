/*
 * Wraps a two-argument function as an IComparer<T>, so a lambda can be passed to APIs that need a
 * comparer; a null function throws at construction.
 */
using System;
using System.Collections.Generic;

public class ComparisonComparer<T> : IComparer<T>
{
    private readonly Comparison<T> comparison;

    public ComparisonComparer(Func<T, T, int> compare)
    {
        if (compare == null)
        {
            throw new ArgumentNullException("comparison");
        }

        comparison = new Comparison<T>(compare);
    }

    public int Compare(T x, T y)
    {
        return comparison(x, y);
    }
}
