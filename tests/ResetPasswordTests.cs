public class ResetPasswordTests
{
    internal static readonly string WebConfig = Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config");

    static Browser Reset(string password) =>
        new Browser().LogIn("staff", "staff123").Get("ResetPassword.aspx")
            .Post(("TextBox2", password), ("TextBox3", password), ("Button1", "确定"));

    [Fact]
    public void TheNewPasswordLogsIn_AndTheOldNoLonger_WhateverCommentsWebConfigHolds()
    {
        string before = File.ReadAllText(WebConfig);
        try
        {
            File.WriteAllText(WebConfig, before.Replace("<appSettings>", "<!-- 设置 --><appSettings><!-- 用户 -->"));
            Thread.Sleep(1000);
            Assert.EndsWith("/Login.aspx", Reset("changed1").Url);
            Assert.Contains("<add key=\"staff\" value=\"" + Convert.ToHexString(System.Security.Cryptography.MD5.HashData("changed1"u8)) + "\"", File.ReadAllText(WebConfig));
            Assert.EndsWith("/Default.aspx", new Browser().LogIn("staff", "changed1").Url);
            Assert.Contains("用户名或密码不正确", new Browser().LogIn("staff", "staff123").Html);
        }
        finally
        {
            File.WriteAllText(WebConfig, before);
            Thread.Sleep(1000); // Mono drops a request that comes while this change unloads the site
        }
    }

    [Fact]
    public void AShortPasswordChangesNothing()
    {
        string before = File.ReadAllText(WebConfig);
        Assert.Contains("密码不能少于6个字符", Reset("abc12").Html);
        Assert.Equal(before, File.ReadAllText(WebConfig));
    }
}
