public partial class Login2
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.WebControls.TextBox txtUsername;
    protected System.Web.UI.WebControls.TextBox txtPwd;
    protected System.Web.UI.WebControls.Button btnLogin;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
}
