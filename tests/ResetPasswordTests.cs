public class ResetPasswordTests
{
    internal static readonly string WebConfig = Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config");

    static Browser Reset(string password) =>
        new Browser().LogIn("staff", "staff123").Get("ResetPassword.aspx")
            .Post(("TextBox2", password), ("TextBox3", password), ("Button1", "确定"));

    // Runs the steps with Web.config changed as given, then gives it back. Each change unloads the site,
    // and Mono drops a request that comes in meanwhile, so each is given a second.
    internal static void WithWebConfig(Func<string, string> change, Action steps)
    {
        string before = File.ReadAllText(WebConfig);
        try
        {
            File.WriteAllText(WebConfig, change(before));
            Thread.Sleep(1000);
            steps();
        }
        finally
        {
            File.WriteAllText(WebConfig, before);
            Thread.Sleep(1000);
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
