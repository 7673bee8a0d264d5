/*
 * Checks that an app started with no stored login opens the login page, with its user name field
 * and both the sign-in and sign-up buttons.
 */
namespace Lernplattform.Tests;

public class AppStartTests
{
    [Fact]
    public void Start_WithoutStoredLogin_OpensTheLoginPage()
    {
        Assert.StartsWith("== LoginPage ==", TestApp.StartScreen);
        Assert.Contains("[Eingabe Benutzername: ]", TestApp.StartScreen);
        Assert.Contains("[Anmelden]", TestApp.StartScreen);
        Assert.Contains("[Registrieren]", TestApp.StartScreen);
    }
}
