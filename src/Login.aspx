<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="Login2" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            用户名：<asp:TextBox ID="txtUsername" runat="server" Enabled="false"></asp:TextBox><br />
            密　码：<asp:TextBox ID="txtPwd" runat="server" TextMode="Password" Enabled="false"></asp:TextBox><br />
            <asp:Button ID="btnLogin" runat="server" Text="登录" Enabled="false" OnClick="btnLogin_Click" />
        </div>
    </form>
</body>
</html>
