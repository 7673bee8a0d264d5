/*
 * Declares a calculator that builds a formula from numbers, operators, functions and constants,
 * with clear and undo, and exposes the formula, current result and last result as strings.
 */
namespace Lernplattform.Logic;

public interface ITaschenrechner
{
    void AddNummer(int nummer);
    void AddKomma();
    void AddPI();
    void AddWurzel();
    void AddLn();
    void AddE_Func();
    void AddX_Hoch();
    void AddEFunc();
    void AddLog();
    void AddSinus();
    void AddCosinus();
    void AddQuadrat();
    void ChangeVorzeichen();
    void AddOperator(string value);
    void AddKlammer();
    void AddFunction(string name);
    void AddConst(string name);
    void Clear();
    void Undo();
    string GetErgebnis();
    string GetFormel();
    string GetLastErgebnis();
}
