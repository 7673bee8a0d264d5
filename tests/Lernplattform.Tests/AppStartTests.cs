using Lernplattform.Core;
using Lernplattform.Logic;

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
        // the update step's recorded version is checked in EinstellungenTests: any logout resets it
    }
}
