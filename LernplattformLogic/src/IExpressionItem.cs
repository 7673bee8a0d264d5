/*
 * An evaluatable expression node that carries a settable integer Priority.
 */
namespace Lernplattform.Logic
{
    public interface IExpressionItem
    {
        double Evaluate();
        int Priority { get; set; }
    }
}
