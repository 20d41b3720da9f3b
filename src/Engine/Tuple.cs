namespace Engine
{
    /// <summary>
    /// A mutable pair held by reference, so an entry taken from a list can be updated in place.
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 first;
        public T2 second;

        public Tuple(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }
    }
}
