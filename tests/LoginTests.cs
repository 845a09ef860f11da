/*
 * Checks the login screen's version and device ID, a refused password, and that restarting the app
 * on the same storage refills the user name but not the password.
 */
using CalsaVio.Droid;
using Xunit;

public class LoginTests : PhoneTest
{
    [Fact]
    public void WrongPasswordIsRefusedAndTheRightLoginIsRemembered()
    {
        Assert.Contains("Versão: 2.0.1", Screen);
        Assert.Matches(@"ID: [0-9A-F]{16}", Screen);
        Login("tecnico", "errada");
        Assert.Contains("Login e/ou Senha incorretos", Screen);
        Do("answer Fechar");
        Login();
        Assert.Contains("Agenda", Screen);
        Screen = MainActivity.Start(Url);
        Assert.Contains("\"Usuario\": tecnico", Screen);
        Assert.Matches("\"Senha\": *\r?\n", Screen);        // the password is not kept on the phone
    }
}
