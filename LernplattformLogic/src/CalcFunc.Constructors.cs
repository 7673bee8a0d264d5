/*
 * Constructors of the Operator and Function classes nested in Expression; each stores its
 * arguments unchanged in the properties of the same names, without any checks.
 */
namespace Lernplattform.Logic;

public partial class Expression
{
    internal partial class Operator
    {
        public Operator(char value, int priority)
        {
            Value = value;
            Priority = priority;
        }
    }

    public partial class Function
    {
        public Function(string name, IExpressionItem parameter, int priority)
        {
            Name = name;
            Parameter = parameter;
            Priority = priority;
        }
    }
}
