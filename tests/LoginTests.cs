/// <summary>
/// Checks the login form: each account lands on Default.aspx, bad input gets its alert, only an
/// allowed client address gets a usable form, and root's password comes from Web.config.
/// </summary>
public class LoginTests
{
    [Fact]
    public void AccountsLandOnTheOrdersPage_AndBadInputIsAnswered()
    {
        Assert.EndsWith("/Default.aspx", new Browser().LogIn("admin", "admin123").Url);
        Assert.EndsWith("/Default.aspx", new Browser().LogIn("staff", "staff123").Url);
        Assert.EndsWith("/Default.aspx", new Browser().LogIn("root", "ROOT_PASSWORD").Url);

        var wrong = new Browser().LogIn("admin", "staff123");
        Assert.EndsWith("/Login.aspx", wrong.Url);
        Assert.Contains("alert('用户名或密码不正确！')", wrong.Html);
        Assert.Contains("alert('请输入用户名或密码！')", new Browser().LogIn("admin", "").Html);
    }

    [Fact]
    public void OnlyWhitelistedAddressesMayLogIn_WhateverTheProxyHeadersSay()
    {
        var local = new Browser("192.0.2.50").Get("Login.aspx");
        Assert.Matches(@"<title>\s*127\.0\.0\.1\s*</title>", local.Html);
        Assert.DoesNotContain("disabled", local.Html);

        var other = new Browser(from: "127.0.0.2").Get("Login.aspx");
        Assert.Matches(@"<title>\s*127\.0\.0\.2\s*</title>", other.Html);
        Assert.Matches("<input [^>]*name=\"btnLogin\"[^>]*disabled=", other.Html);
        Assert.Matches("<input [^>]*name=\"txtUsername\"[^>]*disabled=", other.Html);
    }

    [Fact]
    public void RootsPasswordIsWebConfigs() =>
        ResetPasswordTests.WithWebConfig(config => config.Replace("value=\"ROOT_PASSWORD\"", "value=\"changed1\""), () =>
        {
            Assert.EndsWith("/Default.aspx", new Browser().LogIn("root", "changed1").Url);
            Assert.EndsWith("/Login.aspx", new Browser().LogIn("root", "ROOT_PASSWORD").Url);
        });
}
