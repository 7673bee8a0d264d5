/*
 * A formula item that is configured from a single string token.
 */
namespace Lernplattform.Logic
{
    public interface IFormulaItem
    {
        void Set(string token);
    }
}
