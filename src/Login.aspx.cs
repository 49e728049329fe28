/*
 * Login page that sets Session["login"] to "admin" or "user" and Session["userName"], which the
 * other pages check. Page_Load enables the inputs only for client addresses listed in WhiteIp. The
 * root account is checked against the plain rootPwd setting. Any other name is looked up as an
 * appSettings key whose value must equal the MD5 hash of the password.
 */
using System;

using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public partial class Login2 : System.Web.UI.Page
{
    /// <summary>
    /// 获取IP
    /// </summary>
    /// <returns></returns>
    public static string GetIPAddress()
    {
        //获取客户端IP：HTTP_VIA、HTTP_X_FORWARDED_FOR 由客户端自行填写，不可信，直接取连接的IP
        return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        //验证IP只有白名单才可激活登录按钮
        string loginip = GetIPAddress();
        // The page title shows the address used for the whitelist check.
        this.Page.Title = loginip;
        string whiteip = System.Configuration.ConfigurationManager.AppSettings["WhiteIp"];

        // If WhiteIp is empty or missing, this handler enables nothing and the controls stay as
        // the markup sets them.
        if (whiteip != null && whiteip != "")
        {
            string[] whites = whiteip.Split(',');
            foreach (string str in whites)
            {
                // "*" admits any client. Other entries must equal the address exactly; ranges are
                // not supported.
                if (loginip == str || str == "*")
                {
                    btnLogin.Enabled = true;
                    txtUsername.Enabled = true;
                    txtPwd.Enabled = true;
                    break;
                }
            }
        }
    }
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        string[] keys = System.Web.Configuration.WebConfigurationManager.AppSettings.AllKeys; //获得所有key key对应用户名
        if (txtUsername.Text.Trim() == "" || txtPwd.Text.Trim() == "")
        {
            Response.Write("<script>alert('请输入用户名或密码！');</script>");
            return;
        }
        // Root is checked before any hashing and compares the trimmed text with the stored plain
        // value.
        if (txtUsername.Text.Trim() == "root" && txtPwd.Text.Trim() == System.Configuration.ConfigurationManager.AppSettings["rootPwd"])
        {
            Session["login"] = "admin";
            Session["userName"] = "root";
            Response.Redirect("Default.aspx");
            return;
        }
        // Hashes the untrimmed text, although the empty check above used trimmed text. The result
        // is a hex string, the form the stored values are compared in.
        string pwd = FormsAuthentication.HashPasswordForStoringInConfigFile(txtPwd.Text, "MD5");
        
        foreach (string str in keys)
        {
            if (txtUsername.Text.Trim() == str && pwd == System.Web.Configuration.WebConfigurationManager.AppSettings[str]) //str 是key值
            {
                // Matching is case-insensitive here, so a key spelled "Admin" also gets the admin
                // role.
                if (str.ToLower() == "admin")
                {
                    Session["login"] = "admin";
                    Session["userName"] = "admin";
                }
                else
                {
                    Session["login"] = "user";
                    Session["userName"] = txtUsername.Text.Trim();
                }
                // Redirect ends the response, so the alert below is written only when no key
                // matched.
                Response.Redirect("Default.aspx");
                break;
            }

        }
        Response.Write("<script>alert('用户名或密码不正确！');</script>");

    }
}
