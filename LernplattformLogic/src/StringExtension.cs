using System.Text;

namespace Lernplattform.Logic;

public static class StringExtension
{
    /// <summary>
    /// Replaces every occurrence of oldValue by newValue through a StringBuilder.
    /// </summary>
    public static string ReplaceStringBuilder(this string text, string oldValue, string newValue)
    {
        return new StringBuilder(text).Replace(oldValue, newValue).ToString();
    }
}
