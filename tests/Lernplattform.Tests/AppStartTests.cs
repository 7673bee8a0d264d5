using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Tests;

public class AppStartTests
{
    [Fact]
    public async Task Start_WithoutStoredLogin_OpensTheLoginPage()
    {
        Assert.StartsWith("== LoginPage ==", TestApp.StartScreen);
        Assert.Contains("[Eingabe Benutzername: ]", TestApp.StartScreen);
        Assert.Contains("[Anmelden]", TestApp.StartScreen);
        Assert.Contains("[Registrieren]", TestApp.StartScreen);
        // the first appearing ran the update step, which records the running version
        Assert.Equal("13.1.27", await TestApp.Service<ISettingsFunc>().GetSetting(x => x.LastVersion));
    }
}
