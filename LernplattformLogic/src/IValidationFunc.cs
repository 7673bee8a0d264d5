/*
 * Declares account input checks that return nothing, and Fragesuche, which turns a search text
 * into a string.
 */
namespace Lernplattform.Logic;

public interface IValidationFunc
{
    void Username(string username);
    void UsernameOrEmail(string usernameOrEmail);
    void Password(string password);
    void RepeatedPassword(string password, string repeatedPassword);
    void Email(string email);
    void Agb(bool agb);
    string Fragesuche(string suche);
}
