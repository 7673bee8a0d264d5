namespace Lernplattform.Logic;

/// <summary>
/// The scores handed to a learning algorithm together with its questions.
/// </summary>
public class FrageScoreCollection<T> : List<T>
{
    public FrageScoreCollection(IEnumerable<T> scores) : base(scores)
    {
    }
}
