namespace Lernplattform.Logic;

/// <summary>
/// A filter list that holds one item, e.g. the one Kapitel to learn.
/// </summary>
public class SingleItemFilter<T> : List<T>
{
    public SingleItemFilter(T item) : base(1)
    {
        Add(item);
    }
}
