/*
 * Checks registration and login input and throws InvalidInputException with a message from
 * Translation when a rule fails; valid input returns silently. Each check tests emptiness first,
 * then length, then a generated regular expression, so the caller gets the most specific message.
 * Fragesuche also turns a purely numeric search into an "org:" query.
 */
using Lernplattform.Core;
using System.Text.RegularExpressions;

namespace Lernplattform.Logic;

public partial class ValidationFunc : BasisFunc, IValidationFunc
{
    #region Username
    /// <summary>
    /// The first and last characters are word characters or umlauts/ß, with 3–46 characters between
    /// them that may also be spaces or hyphens, giving 5–48 in total as the length checks require.
    /// "Anna Maria" passes; " Anna" does not.
    /// </summary>
    [GeneratedRegex(@"^[\wäöüÄÖÜß][\wäöüÄÖÜß -]{3,46}[\wäöüÄÖÜß]$")]
    protected static partial Regex UsernameValidate();

    public void Username(string username)
    {
        if (string.IsNullOrWhiteSpace(username))
        {
            throw new InvalidInputException(Translation("ValidationFunc_UsernameEmpty"));
        }
        if (username.Length < 5)
        {
            throw new InvalidInputException(Translation("ValidationFunc_UsernameToShort"));
        }
        if (username.Length > 48)
        {
            throw new InvalidInputException(Translation("ValidationFunc_UsernameToLong"));
        }
        if (!UsernameValidate().Match(username).Success)
        {
            throw new InvalidInputException(Translation("ValidationFunc_UsernameInvalidChar"));
        }
    }

    /// <summary>
    /// Input shaped like an email is accepted as it is; anything else must meet the username rules.
    /// </summary>
    public void UsernameOrEmail(string usernameOrEmail)
    {
        if (string.IsNullOrWhiteSpace(usernameOrEmail))
        {
            throw new InvalidInputException(Translation("ValidationFunc_UsernameEmpty"));
        }
        if (!EmailValidate().Match(usernameOrEmail).Success)
        {
            Username(usernameOrEmail);
        }
    }
    #endregion
    #region Password
    /// <summary>
    /// Allows 5–30 characters from word characters, umlauts, ß and the listed symbols, so a
    /// password containing a space fails here.
    /// </summary>
    [GeneratedRegex(@"^[\wäöüÄÖÜß@#§%^+\-=^?*!.]{5,30}$")]
    protected static partial Regex PasswordValidate();
    public void Password(string password)
    {
        if (string.IsNullOrWhiteSpace(password))
        {
            throw new InvalidInputException(Translation("ValidationFunc_PasswordEmpty"));
        }
        if (password.Length < 5)
        {
            throw new InvalidInputException(Translation("ValidationFunc_PasswordToShort"));
        }
        if (password.Length > 30)
        {
            throw new InvalidInputException(Translation("ValidationFunc_PasswordToLong"));
        }
        if (!PasswordValidate().Match(password).Success)
        {
            throw new InvalidInputException(Translation("ValidationFunc_PasswordInvalidChar"));
        }
    }

    /// <summary>
    /// Passwort wiederholen
    /// </summary>
    public void RepeatedPassword(string password, string repeatedPassword)
    {
        // String equality is ordinal, so letter case must match.
        if (password != repeatedPassword)
        {
            throw new InvalidInputException(Translation("ValidationFunc_RepeatedPasswordWrong"));
        }
    }
    #endregion
    #region Email
    [GeneratedRegex(@"^[a-zA-Z_0-9]+([-+.'][-a-zA-Z_0-9]+)*@[a-zA-Z_0-9]+([-.][a-zA-Z_0-9]+)*\.[a-zA-Z_0-9]+([-.][a-zA-Z_0-9]+)*$")]
    protected static partial Regex EmailValidate();

    public void Email(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            throw new InvalidInputException(Translation("ValidationFunc_EmailEmpty"));
        }
        if (!EmailValidate().Match(email).Success)
        {
            throw new InvalidInputException(Translation("ValidationFunc_EmailNotValid"));
        }
    }
    #endregion
    #region AGB
    /// <summary>
    /// Schauen das Checkbox für AGB Ausgewahlt ist zurückgeben
    /// </summary>
    /// <exception cref="InvalidInputException"></exception>
    public void Agb(bool agb)
    {
        if (!agb)
        {
            throw new InvalidInputException(Translation("ValidationFunc_AgbNotValid"));
        }
    }
    #endregion
    #region
    /// <summary>
    /// Gibt true zurück, wenn die gegebene Zeichenfolge ausschließlich aus Ziffern (0-9) besteht.
    /// Leere Zeichenfolgen werden als gültig (true) betrachtet.
    /// </summary>
    /// <returns>true, if consits only of digits otherwise false</returns>
    [GeneratedRegex(@"^\d*$", RegexOptions.Compiled)]
    private static partial Regex IsNumberOnly();
    public string Fragesuche(string suche)
    {
        if (string.IsNullOrWhiteSpace(suche))
        {
            throw new InvalidInputException(Translation("ValidationFunc_QuestionSearchNoInput"));
        }

        // An all-digit search such as "123" becomes "org:123"; any other input is returned
        // unchanged.
        return IsNumberOnly().IsMatch(suche) ? "org:" + suche : suche;
    }
    #endregion
}
