public class ResetPasswordTests
{
    static readonly string WebConfig = Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config");

    static Browser Reset(string password) =>
        new Browser().LogIn("staff", "staff123").Get("ResetPassword.aspx")
            .Post(("TextBox2", password), ("TextBox3", password), ("Button1", "确定"));

    // Runs the steps with Web.config changed as given, then gives it back.
    internal static void WithWebConfig(Func<string, string> change, Action steps)
    {
        string before = File.ReadAllText(WebConfig);
        try
        {
            Write(change(before));
            steps();
        }
        finally
        {
            Write(before);
        }
    }

    // Each change restarts the site, and Mono fails a request that comes in while the old one unloads:
    // the file is replaced whole, which Mono sees as one change and not two, and this waits until a session
    // from before the change is gone, as the restart takes it along.
    static void Write(string config)
    {
        var earlier = new Browser().LogIn("admin", "admin123");
        File.WriteAllText(WebConfig + ".new", config);
        File.Move(WebConfig + ".new", WebConfig, true);
        for (int tries = 0; earlier.Get("Default.aspx").Url.EndsWith("/Default.aspx"); tries++)
        {
            Assert.True(tries < 100, "the site did not restart on Web.config's change");
            Thread.Sleep(100);
        }
    }

    [Fact]
    public void TheNewPasswordLogsIn_AndTheOldNoLonger_WhateverCommentsWebConfigHolds() =>
        WithWebConfig(config => config.Replace("<appSettings>", "<!-- 设置 --><appSettings><!-- 用户 -->"), () =>
        {
            Assert.EndsWith("/Login.aspx", Reset("changed1").Url);
            Assert.Contains("<add key=\"staff\" value=\"" + Convert.ToHexString(System.Security.Cryptography.MD5.HashData("changed1"u8)) + "\"", File.ReadAllText(WebConfig));
            Assert.EndsWith("/Default.aspx", new Browser().LogIn("staff", "changed1").Url);
            Assert.Contains("用户名或密码不正确", new Browser().LogIn("staff", "staff123").Html);
        });

    [Fact]
    public void AShortPasswordChangesNothing()
    {
        string before = File.ReadAllText(WebConfig);
        Assert.Contains("密码不能少于6个字符", Reset("abc12").Html);
        Assert.Equal(before, File.ReadAllText(WebConfig));
    }
}
