/*
 * Lets a logged-in session store a new MD5-hashed password in Web.config. Page_Load turns away
 * requests without a login and pre-fills the user name. Button1_Click checks the length, hashes
 * the password in the same form Login compares, and calls WriteWebConfig, then sends the browser
 * to login.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
public partial class ResetPassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if ((Session["login"] as string) != "admin" && (Session["login"] as string) != "user")
        {
            Response.Redirect("Login.aspx", true);
        }
        else
        {
            TextBox1.Text = Session["userName"].ToString();
        }
        // For admin the name field is locked to the session name; other sessions may edit it.
        if (Session["login"].ToString() != "admin")
        {
            TextBox1.Enabled = true;
        }
        else
        {
            TextBox1.Enabled = false;
        }
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        bool flag = false;
        string username = TextBox1.Text;
        string pwd = TextBox2.Text;

        // Only the length is checked here. Matching against TextBox3 is left to CompareValidator1
        // on the page.
        if (pwd.Length < 6)
        {
            Label4.Text = "密码不能少于6个字符";
            return;
        }

        string[] keys = System.Web.Configuration.WebConfigurationManager.AppSettings.AllKeys; //获得所有key key对应用户名
        string pass = FormsAuthentication.HashPasswordForStoringInConfigFile(pwd, "MD5");

        foreach (string str in keys)
        {
            if (str == username)
            {
                flag = true;
                WriteWebConfig(username, pass);
            }
        }
        if (!flag)
        {
            WriteWebConfig(username, pass);
        }
        
        Response.Redirect("Login.aspx");
    }

    public void WriteWebConfig(string strKey, string strValue)
    {
        //修改web.config文件
        string path = Server.MapPath("") + "\\Web.config";
        XmlDocument doc = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities.
        doc.XmlResolver = null;
        doc.Load(path);
        XmlNodeList nodes = doc.DocumentElement.SelectNodes("*");   //取得所有第一层子元素， <configuration>
        foreach (XmlElement xe1 in nodes)          //对第一层子元素进行遍例
        {
            if (xe1.Name == "appSettings")        //如果找到<appSettings> 
            {
                XmlNodeList nls = xe1.SelectNodes("*");     //继续查它的子元素
                //遍例<appSettings>的所有子元素
                if (nls.Count > 0)
                {
                    foreach (XmlElement xe2 in nls)
                    {                                 //如果找到
                        // Only entries already present are changed, and the key match is
                        // case-sensitive. Every entry with that key gets the new value.
                        if (xe2.Attributes["key"].Value == strKey)
                        {                          //就修改它的value属性
                            xe2.Attributes["value"].Value = strValue;
                        }

                    }
                }
            }

        }
        // Writing Web.config normally restarts the ASP.NET application, which drops in-process
        // session state.
        doc.Save(path);
    }
}
