/*
 * Builds a calculator formula as a list of tokens from button-style calls and evaluates it.
 * Taschenrechner keeps the tokens in a static list that every instance shares. Each Add method
 * looks at the last token and may insert an implicit multiplication or choose between opening and
 * closing a parenthesis. Formel joins the tokens into text. GetErgebnis closes open parentheses,
 * passes that text to Expression and stores the result. Expression reads the text one character at
 * a time into numbers, constants, functions, operators and nested sub-expressions, tags operands
 * with operator priorities, and then folds the items left to right, recursing into higher-priority
 * runs.
 */
using Lernplattform.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lernplattform.Logic;

/// <summary>
/// Taschenrechner
/// </summary>
public class Taschenrechner : ITaschenrechner
{


    #region Getter
    public string Formel
    {
        get
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < FormulaItems.Count; i++)
            {
                result.Append(FormulaItems[i].ToString());
            }

            // When the exponential function token "Ehx" is present, every 'E' and 'h' is rewritten
            // so the text reads "e^x". Expression's parser recognises this text and turns it back
            // into the function name "Ehx".
            if (result.ToString().Contains("Ehx"))
            {
                return result.ToString().Replace('E', 'e').Replace('h', '^');
            }
            return result.ToString();
        }
    }
    /// <summary>
    /// Static, so every Taschenrechner instance reads and edits the same formula, and Clear resets
    /// it for all of them.
    /// </summary>
    public static List<IFormulaItem> FormulaItems { get; set; } = new List<IFormulaItem>();
    /// <summary>
    /// Text of the last successful evaluation; null before any result and after Clear.
    /// </summary>
    public static string LastErgebnis { get; private set; } = null;
    public string GetFormel()
    {
        return Formel;
    }
    public string GetLastErgebnis()
    {
        return LastErgebnis;
    }
    #endregion

    #region AddMethoden
    /// <summary>
    /// Appends one digit. A new Number token is started at the start of the formula or after an
    /// operator or "(". After ")" or a constant, "×" is inserted first, so π then 3 gives "π×3". A
    /// digit after an existing Number extends that number.
    /// </summary>
    public void AddNummer(int nummer)
    {
        if (FormulaItems.LastOrDefault() is Operator or KlammerAuf || FormulaItems.Count == 0)
        {
            FormulaItems.Add(new Number());
        }
        if (FormulaItems.LastOrDefault() is KlammerZu or Constant)
        {
            FormulaItems.Add(new Operator(Operator.MAL));
            FormulaItems.Add(new Number());
        }
        if (FormulaItems.LastOrDefault() is Number)
        {
            FormulaItems.Last().Set(nummer.ToString());
        }
    }

    /// <summary>
    /// Adds the culture's decimal separator to the current number. When no number is open, a "0"
    /// number is started first, so on an empty formula the result is "0." with a '.' culture. After
    /// ")" a multiplication is inserted first. Number.Set ignores a second separator in the same
    /// number.
    /// </summary>
    public void AddKomma()
    {
        IFormulaItem item = FormulaItems.LastOrDefault();
        if (item is KlammerZu)
        {
            AddOperator(Operator.MAL);
            AddNummer(0);
        }
        else if (item is not Number)
        {
            AddNummer(0);
        }
        FormulaItems.Last().Set(Expression.Number.KommaToken);
    }

    public void AddPI()
    {
        AddConst("π");
    }

    public void AddWurzel()
    {
        AddFunction("√");
    }

    public void AddLn()
    {
        AddFunction("ln");
    }

    /// <summary>
    /// Uses the internal name "Ehx" for e^x; Formel and the parser convert between this name and
    /// the displayed "e^x".
    /// </summary>
    public void AddE_Func()
    {
        AddFunction("Ehx");
    }

    public void AddX_Hoch()
    {
        AddOperator(Operator.POW);
    }

    /// <summary>
    /// Adds Euler's number as a constant, unlike AddE_Func, which adds the exponential function.
    /// </summary>
    public void AddEFunc()
    {
        AddConst("e");
    }

    public void AddLog()
    {
        AddFunction("log");
    }

    public void AddSinus()
    {
        AddFunction("sin");
    }

    public void AddCosinus()
    {
        AddFunction("cos");
    }

    /// <summary>
    /// Appends "^(2)" through the regular steps: after the operator, AddKlammer opens a
    /// parenthesis; after the digit, it closes it because one "(" is unmatched.
    /// </summary>
    public void AddQuadrat()
    {
        AddOperator(Operator.POW);
        AddKlammer();
        AddNummer(2);
        AddKlammer();
    }

    /// <summary>
    /// Toggles a leading minus on the number being typed and does nothing unless the last token is
    /// a Number. That number then prints as "(-5)", so the parser reads it as a sub-expression.
    /// </summary>
    public void ChangeVorzeichen()
    {
        if (FormulaItems.LastOrDefault() is Number)
        {
            FormulaItems.Last().Set(Operator.MINUS);
        }
    }
    /// <summary>
    /// Ignored on an empty formula, so a formula cannot start with an operator. If the last token
    /// is already an operator, its symbol is replaced, so "+" then "×" leaves only "×".
    /// Operator.Set ignores unknown symbols.
    /// </summary>
    public void AddOperator(string value)
    {
        if (FormulaItems.Count == 0)
        {
            return;
        }
        if (FormulaItems.LastOrDefault() is not Operator)
        {
            FormulaItems.Add(new Operator());
        }
        FormulaItems.Last().Set(value);
    }

    /// <summary>
    /// Chooses "(" or ")" from the last token. It opens at the start, after "(", after a function
    /// name or after an operator. After an operand it closes when there are more "(" than ")".
    /// After an operand with balanced parentheses it inserts "×(", so "2" then AddKlammer gives
    /// "2×(".
    /// </summary>
    public void AddKlammer()
    {
        IFormulaItem item = FormulaItems.LastOrDefault();
        if (item is KlammerAuf or Function || FormulaItems.Count == 0)
        {
            FormulaItems.Add(new KlammerAuf());
        }
        else if (item is not Operator && FormulaItems.Count(item => item is KlammerAuf) > FormulaItems.Count(item => item is KlammerZu))
        {
            FormulaItems.Add(new KlammerZu());
        }
        else if (item is not Operator)
        {
            FormulaItems.Add(new Operator(Operator.MAL));
            FormulaItems.Add(new KlammerAuf());
        }
        else if (item is Operator)
        {
            FormulaItems.Add(new KlammerAuf());
        }
    }

    /// <summary>
    /// Appends the function name followed by "(" so the argument can be typed. After a number or
    /// ")", "×" is inserted first, so "2" then sin gives "2×sin(". Expression.Function.Evaluate
    /// switches on this name.
    /// </summary>
    public void AddFunction(string name)
    {
        IFormulaItem item = FormulaItems.LastOrDefault();
        if (item is Number or KlammerZu)
        {
            FormulaItems.Add(new Operator(Operator.MAL));
        }

        FormulaItems.Add(new Function(name));
        FormulaItems.Add(new KlammerAuf());
    }

    /// <summary>
    /// Appends a named constant, inserting "×" after a number, ")" or another constant, so π twice
    /// gives "π×π".
    /// </summary>
    public void AddConst(string name)
    {
        IFormulaItem item = FormulaItems.LastOrDefault();
        if (item is Number or KlammerZu or Constant)
        {
            FormulaItems.Add(new Operator(Operator.MAL));
        }

        FormulaItems.Add(new Constant(name));
    }

    public void Clear()
    {
        FormulaItems.Clear();
        LastErgebnis = null;
    }

    /// <summary>
    /// Removes the last non-number token whole. For a Number it drops one character and removes the
    /// token once its text is empty, so "12" needs two Undo calls to disappear.
    /// </summary>
    public void Undo()
    {
        if (FormulaItems.Count <= 0)
        {
            return;
        }
        IFormulaItem item = FormulaItems.Last();
        if (item is Operator or KlammerAuf or KlammerZu or Function or Constant)
        {
            FormulaItems.RemoveAt(FormulaItems.Count - 1);
        }
        else if (FormulaItems.Last() is Number)
        {
            Number itemNumber = (Number)FormulaItems.Last();
            itemNumber.Undo();
            if (itemNumber.ToString().Length == 0)
            {
                FormulaItems.RemoveAt(FormulaItems.Count - 1);
            }
        }
    }
    /// <summary>
    /// Evaluates the current formula. Unmatched "(" are closed by appending ")" tokens to the
    /// stored formula itself, so they remain after the call. Any exception from parsing or
    /// evaluation, such as an empty formula or a trailing operator, returns "Ungültige Formel" and
    /// leaves LastErgebnis unchanged.
    /// </summary>
    public string GetErgebnis()
    {
        try
        {
            while (FormulaItems.Count(item => item is KlammerAuf) > FormulaItems.Count(item => item is KlammerZu))
            {
                FormulaItems.Add(new KlammerZu());
            }
            Expression expression = new Expression(Formel);
            LastErgebnis = expression.Evaluate().ToString();
            return LastErgebnis;
        }
        catch (Exception)
        {
            return "Ungültige Formel";
        }
    }
    #endregion

    #region Nested Formulla Item Classes
    /// <summary>
    /// Text of the number being typed: digits, at most one decimal separator and an optional
    /// leading minus. Set ignores every other token.
    /// </summary>
    internal class Number : IFormulaItem
    {
        private string numberString = string.Empty;
        public void Set(string token)
        {
            if (token == Operator.MINUS)
            {
                // The minus token toggles the sign instead of appending, so applying it twice
                // restores the original text.
                numberString = (numberString.StartsWith(Operator.MINUS)) ? numberString.Remove(0, 1) : Operator.MINUS + numberString;
            }
            if (token == Expression.Number.KommaToken && !numberString.Contains(Expression.Number.KommaToken))
            {
                numberString += Expression.Number.KommaToken;
            }
            if ("0123456789".Contains(token) && token.Length == 1)
            {
                numberString += token;
            }
        }
        /// <summary>
        /// Removes the last character; returns false only when there was nothing to remove.
        /// </summary>
        public bool Undo()
        {
            if (numberString.Length == 0)
            {
                return false;
            }
            numberString = numberString[..^1];
            return true;
        }
        /// <summary>
        /// A negative number is wrapped in parentheses, so the evaluator sees "(-5)", a
        /// sub-expression that folds as 0 − 5.
        /// </summary>
        public override string ToString()
        {
            return numberString.StartsWith(Operator.MINUS) ? "(" + numberString + ")" : numberString;
        }
    }
    /// <summary>
    /// Operator symbols as display strings. MAL and GETEILT are the "×" and "÷" glyphs, and
    /// Expression's constructor turns "÷" into its own '/' symbol.
    /// </summary>
    public class Operator : IFormulaItem
    {
        public const string MAL = "×";
        public const string PLUS = "+";
        public const string MINUS = "-";
        public const string GETEILT = "÷";
        public const string POW = "^";
        private string value = string.Empty;
        public Operator() { }
        public Operator(string token)
        {
            Set(token);
        }
        public void Set(string token)
        {
            if (token == MAL || token == PLUS || token == MINUS || token == GETEILT || token == POW)
            {
                value = token;
            }
        }
        public override string ToString()
        {
            return value;
        }
    }

    /// <summary>
    /// Parenthesis tokens have fixed text, so Set ignores its argument.
    /// </summary>
    internal class KlammerAuf : IFormulaItem
    {
        public void Set(string token)
        { }
        public override string ToString()
        {
            return "(";
        }
    }
    internal class KlammerZu : IFormulaItem
    {
        public void Set(string token)
        { }
        public override string ToString()
        {
            return ")";
        }
    }
    /// <summary>
    /// Holds a function name such as "sin" or "Ehx" and prints it unchanged; AddFunction follows it
    /// with a separate "(" token.
    /// </summary>
    internal class Function : IFormulaItem
    {
        private string function = string.Empty;
        public Function(string name)
        {
            Set(name);
        }
        public void Set(string token)
        {
            function = token;
        }
        public override string ToString()
        {
            return function;
        }
    }
    internal class Constant : IFormulaItem
    {
        private string constant = string.Empty;
        public Constant(string name)
        {
            Set(name);
        }
        public void Set(string token)
        {
            constant = token;
        }
        public override string ToString()
        {
            return constant;
        }
    }

    #endregion
}
public partial class Expression : IExpressionItem
{
    #region Properties
    /// <summary>
    /// Parsed operands, operators and nested expressions in input order; Evaluate folds them left
    /// to right.
    /// </summary>
    public List<IExpressionItem> Items { get; set; } = new List<IExpressionItem>();
    /// <summary>
    /// Priority used when this expression is an operand of its parent. Parse gives a sub-expression
    /// the priority of the last operator seen before its "(".
    /// </summary>
    public int Priority { get; set; }
    #endregion
    public Expression() : base()
    {
        Items = new List<IExpressionItem>();
    }
    /// <summary>
    /// Rewrites '*' to '×' and '÷' to '/' so the parser only needs its own operator symbols, then
    /// parses the whole string into this instance.
    /// </summary>
    public Expression(string value) : this()
    {
        value = value.Replace('*', Operator.MAL);
        value = value.Replace('÷', Operator.GETEILT);
        Parse(new TokenReader(value), this);
    }

    #region Parse
    /// <summary>
    /// Reads characters until ")" or the end of input. Digits and the decimal separator build
    /// Number items, 'e' and 'π' become Constant items, and operator characters become Operator
    /// items. Other non-space characters collect into a name. A "(" parses a nested Expression from
    /// the same reader; if a name is pending it becomes a Function with that sub-expression as its
    /// argument, so "sin(30)" yields a Function named "sin".
    /// </summary>
    private static void Parse(TokenReader reader, Expression parent)
    {
        string functionName = "";
        string constantName = "";
        // Priority of the most recent operator, 1 before any; new numbers and sub-expressions take
        // this value.
        int priority = 1;
        while (reader.HasToken)
        {
            // Reads the current character plus two lookahead characters and steps back two, so the
            // reader advances by exactly one. Lookahead past the end yields ' '.
            char token = reader.GetNextToken();
            char token1 = reader.GetNextToken();
            char token2 = reader.GetNextToken();
            reader.GetPreviousToken();
            reader.GetPreviousToken();

            // Inside "e^x", 'e' and '^' become 'E' and 'h'. These fall through to the name branch,
            // so "Ehx" accumulates as a function name instead of being read as constant e and a
            // power operator.
            if (reader.GetTokenValue().Contains("e^x"))
            {
                if (token == 'e' && token1 == '^' && token2 == 'x')
                {
                    token = 'E';
                }
                else if (token == '^' && token1 == 'x')
                {
                    token = 'h';
                }
            }


            if (token == '(')
            {
                if (constantName != "")
                {
                    functionName = constantName;
                    constantName = "";
                }
                Expression subExpression = new Expression() { Priority = priority };
                Parse(reader, subExpression);
                if (functionName.Length > 0)
                {
                    parent.Items.Add(new Function(functionName, subExpression, priority));
                    functionName = "";
                }
                else
                {
                    parent.Items.Add(subExpression);
                }
            }
            else if (token == ')')
            {
                // Ends this nested level; the caller continues after ")" with the same reader.
                break;
            }
            else if (Number.IsNumberToken(token) && constantName == "")
            {
                // Consecutive digits extend the same Number item, so "12" becomes one operand with
                // Value "12".
                if (parent.Items.LastOrDefault() is not Number)
                {
                    parent.Items.Add(new Number() { Priority = priority });
                }
                Number number = (Number)parent.Items.Last();
                number.Value += token;
            }
            else if (Constant.IsConstanteToken(token))
            {
                parent.Items.Add(new Constant(token));
            }
            else if (Operator.IsOperatorToken(token))
            {
                // A name still pending when an operator arrives is taken as a constant, such as
                // "Pi".
                if (constantName != "")
                {
                    parent.Items.Add(new Constant(constantName));
                    constantName = "";
                }
                // An operator that binds tighter than the last operand raises that operand's
                // priority, marking it as the start of a higher-priority run. In "2^3+1", 2 and 3
                // get priority 3 and 1 keeps priority 1, so the fold computes 8 and then 9.
                priority = Operator.GetPriority(token);
                IExpressionItem lastSubExpression = parent.Items.LastOrDefault();
                if (lastSubExpression != null && parent.Items.Count > 0 && priority > parent.Items.LastOrDefault()?.Priority)
                {
                    lastSubExpression.Priority = priority;
                }
                if (parent.Items == null)
                {
                    throw new Exception("Calculator parent.Items is null");
                }
                parent.Items.Add(new Operator(token, priority));
            }
            else if (token != ' ')
            {
                constantName += token;
            }
        }//while
    }
    #endregion


    #region Evaluate
    /// <summary>
    /// Rejects an empty expression or one that ends in an operator, and returns a single item's
    /// value directly; otherwise it folds the items.
    /// </summary>
    public double Evaluate()
    {
        if (Items.Count == 0 || Items.LastOrDefault() is Operator)
        {
            throw new ArgumentException("Ungültiger Ausdruck");
        }
        if (Items.Count == 1)
        {
            return Items.First().Evaluate();
        }

        return Evaluate(new ItemReader(Items));
    }
    /// <summary>
    /// Left-to-right fold. When an operand's priority exceeds the previous item's, the operand and
    /// the items after it are collected and a nested fold evaluates that higher-priority run. Example: "2+3×4": 3 has priority 2
    /// and "+" has 1, so the nested fold gives 12 and the result is 14.
    /// </summary>
    private static double Evaluate(ItemReader reader)
    {
        Operator operatorItem = null;
        // Starts at 0, so a leading operator applies to zero: "-5" folds as 0 − 5 = −5.
        double result = 0;
        int? lastPriority = null;
        while (reader.HasItems)
        {
            IExpressionItem item = reader.GetNextItem() ?? throw new Exception("Calculator item is null in Evaluate");
            if (item is Operator op)
            {
                operatorItem = op;
            }
            else if (operatorItem == null)
            {
                result = item.Evaluate();
            }
            else if (operatorItem != null)
            {
                double number = 0;
                // The nested fold covers only the higher-priority run, which ends before the next
                // operator of lower priority.
                if (lastPriority != null && item.Priority > lastPriority)
                {
                    List<IExpressionItem> run = new List<IExpressionItem> { item };
                    while (reader.HasItems && !(reader.GetCurrentItem() is Operator next && next.Priority < item.Priority))
                    {
                        run.Add(reader.GetNextItem());
                    }
                    number = Evaluate(new ItemReader(run));
                }
                else
                {
                    number = item.Evaluate();
                }
                if (operatorItem.Value == Operator.PLUS)
                {
                    result += number;
                }
                if (operatorItem.Value == Operator.MINUS)
                {
                    result -= number;
                }
                if (operatorItem.Value == Operator.MAL)
                {
                    result *= number;
                }
                // GETEILT is what the constructor maps the input division sign to.
                if (operatorItem.Value == Operator.GETEILT)
                {
                    result /= number;
                }
                if (operatorItem.Value == Operator.POW)
                {
                    result = Math.Pow(result, number);
                }
            }
            // Records the priority of every item, operators included, so the next operand is
            // compared with the operator before it. After a nested run, this holds the priority of
            // the run's first operand.
            lastPriority = item.Priority;
        }
        return result;
    }
    #endregion

    #region  Nested Expression Item Klassen Deklaration
    /// <summary>
    /// Character cursor over the formula text. Reading past the end returns ' ', which Parse skips.
    /// </summary>
    internal class TokenReader
    {
        #region Private Fields
        private string _value;
        private int _tokenIndex;
        /// <summary>
        /// The full input text, exposed so Parse can test whether it contains "e^x".
        /// </summary>
        public string tokenValue;
        #endregion

        #region Public Properties
        public bool HasToken { get => _tokenIndex < _value.Length; }
        #endregion

        #region Constructor
        public TokenReader(string value)
        {
            _value = value;
            tokenValue = value;
        }
        #endregion

        #region Public Methods
        public string GetTokenValue()
        {
            return tokenValue;
        }
        public char GetNextToken()
        {
            char result = _tokenIndex < _value.Length ? _value[_tokenIndex] : ' ';
            _tokenIndex++;
            return result;
        }
        public char GetPreviousToken()
        {
            _tokenIndex--;
            return (_tokenIndex < _value.Length) ? _value[_tokenIndex] : ' ';
        }
        #endregion
    }

    /// <summary>
    /// Index cursor over a list of expression items. GetCurrentItem peeks without advancing, and
    /// reading past the end returns null.
    /// </summary>
    internal class ItemReader
    {
        private IEnumerable<IExpressionItem> _items;
        private int _itemIndex;

        public bool HasItems { get => _itemIndex < _items.Count(); }

        public ItemReader(IEnumerable<IExpressionItem> items)
        {
            _items = items;
        }

        public void Back()
        {
            _itemIndex--;
        }
        public IExpressionItem GetNextItem()
        {
            IExpressionItem result = _itemIndex < _items.Count() ? _items.ElementAt(_itemIndex) : null;
            _itemIndex++;
            return result;
        }
        public IExpressionItem GetCurrentItem()
        {
            return (_itemIndex < _items.Count()) ? _items.ElementAt(_itemIndex) : null;
        }
    }

    internal partial class Operator : IExpressionItem
    {
        #region Enums di Simboli
        public const char MINUS = '-';
        public const char PLUS = '+';
        public const char GETEILT = '/';
        public const char MAL = '×';
        public const char POW = '^';
        #endregion
        #region Properties
        public char Value { get; set; }
        public int Priority { get; set; }
        #endregion
        #region Public methods
        public static bool IsOperatorToken(char operatorToken)
        {
            return operatorToken == MINUS || operatorToken == PLUS || operatorToken == GETEILT || operatorToken == MAL || operatorToken == POW;
        }
        /// <summary>
        /// Ranks + and − as 1, × and / as 2, and ^ as 3; any other character gets 0.
        /// </summary>
        public static int GetPriority(char operatorToken)
        {
            switch (operatorToken)
            {
                case PLUS:
                case MINUS:
                    return 1;
                case MAL:
                case GETEILT:
                    return 2;
                case POW:
                    return 3;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// An operator has no value of its own; Expression.Evaluate applies it while folding.
        /// </summary>
        public double Evaluate()
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    internal class Number : IExpressionItem
    {
        #region Properties
        public string Value { get; set; } = string.Empty;

        public int Priority { get; set; }
        #endregion

        #region Public Methods
        public static string KommaToken { get => 0.1.ToString().Substring(1, 1); }
        public static bool IsNumberToken(char token)
        {
            return "0123456789".Contains(token.ToString()) || token.ToString() == KommaToken;
        }
        public double Evaluate()
        {
            return Convert.ToDouble(Value);
        }
        #endregion
    }

    public partial class Function : IExpressionItem
    {
        #region Static Fields
        /// <summary>
        /// Angle mode shared by all functions: sin and cos treat their argument as radians only
        /// when this holds "rad", and as degrees otherwise.
        /// </summary>
        public static string isRad = string.Empty;
        #endregion
        #region Properties
        public string Name { get; set; }

        public IExpressionItem Parameter { get; set; }

        public int Priority { get; set; }
        #endregion
        #region Public Methods
        /// <summary>
        /// Evaluates the argument and applies the function chosen by name, with "Ehx" as the
        /// exponential; an unknown name throws.
        /// </summary>
        public double Evaluate()
        {
            switch (Name)
            {
                case "sin":
                    return Math.Sin(CheckRad());
                case "cos":
                    return Math.Cos(CheckRad());
                case "ln":
                    return Math.Log(Parameter.Evaluate());
                case "log":
                    return Math.Log10(Parameter.Evaluate());
                case "Ehx":
                    return Math.Exp(Parameter.Evaluate());
                case "√":
                    return Math.Sqrt(Parameter.Evaluate());

                default:
                    throw new NotSupportedException("Die Funktion '" + Name + "' wird nicht unterstützt");
            }
        }

        private double CheckRad()
        {
            // Degrees are converted by π/180: sin(30) in degree mode computes sin(0.5236) = 0.5.
            return isRad == ("rad") ? Parameter.Evaluate() : (System.Math.PI / 180) * (Parameter.Evaluate());
        }
        #endregion
    }

    internal class Constant : IExpressionItem
    {
        #region Properties
        public string Name { get; set; }
        public int Priority { get; set; }
        #endregion
        #region Constructors
        public Constant(string name)
        {
            this.Name = name;
        }
        public Constant(char name)
        {
            this.Name = name.ToString();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Only 'e' and 'π' are single-character constants; "Pi" reaches Constant through the name
        /// path in Parse.
        /// </summary>
        public static bool IsConstanteToken(char a)
        {
            return a switch
            {
                'e' => true,
                'π' => true,
                _ => false,
            };
        }
        public double Evaluate()
        {
            return Name switch
            {
                "π" => Math.PI,
                "Pi" => Math.PI,
                "e" => Math.E,
                _ => throw new NotSupportedException("Die Konstante '" + Name + "' wird nicht unterstützt"),
            };
        }
        #endregion
    }
    #endregion
}
