<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>订单管理</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <asp:RadioButton ID="RadioButton1" runat="server" GroupName="range" Text="今天" Checked="true" />
            <asp:RadioButton ID="RadioButton2" runat="server" GroupName="range" Text="最近三天" />
            <asp:RadioButton ID="RadioButton3" runat="server" GroupName="range" Text="全部" />
            <asp:Button ID="Button1" runat="server" Text="查看订单" OnClick="Button1_Click" />
            <asp:Button ID="Button2" runat="server" Text="退出登录" OnClick="Button2_Click" />
            <asp:Button ID="Button5" runat="server" Text="修改密码" OnClick="Button5_Click" />
        </div>
        <div>
            <asp:Label ID="Label1" runat="server" Text="用户名："></asp:Label><asp:TextBox ID="TextBox1" runat="server"></asp:TextBox>
            <asp:Label ID="Label2" runat="server" Text="电话："></asp:Label><asp:TextBox ID="TextBox2" runat="server"></asp:TextBox>
            <asp:Label ID="Label3" runat="server" Text="地址："></asp:Label><asp:TextBox ID="TextBox3" runat="server"></asp:TextBox>
            <asp:Label ID="Label4" runat="server" Text="IP："></asp:Label><asp:TextBox ID="TextBox4" runat="server"></asp:TextBox>
            <asp:Button ID="Button4" runat="server" Text="搜索" OnClick="Button4_Click" />
            <asp:Button ID="Button3" runat="server" Text="删除选中" OnClick="Button3_Click" />
        </div>
        <div>共 <%= dgCount %> 条记录</div>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="False" DataKeyNames="id"
            AllowPaging="True" AllowSorting="True" OnPageIndexChanging="GridView1_PageIndexChanging"
            OnSorting="GridView1_Sorting" OnRowDeleting="GridView1_RowDeleting">
            <Columns>
                <asp:BoundField DataField="id" HeaderText="编号" SortExpression="id" />
                <asp:BoundField DataField="userName" HeaderText="用户名" SortExpression="userName" />
                <asp:BoundField DataField="userMobile" HeaderText="手机" SortExpression="userMobile" />
                <asp:BoundField DataField="userTel" HeaderText="电话" SortExpression="userTel" />
                <asp:BoundField DataField="userAddress" HeaderText="地址" SortExpression="userAddress" />
                <asp:BoundField DataField="userIp" HeaderText="用户IP" SortExpression="userIp" />
                <asp:BoundField DataField="orderTime" HeaderText="下单时间" SortExpression="orderTime" />
                <asp:BoundField DataField="product" HeaderText="商品" SortExpression="product" />
                <asp:BoundField DataField="quantity" HeaderText="数量" SortExpression="quantity" />
                <asp:BoundField DataField="remark" HeaderText="备注" SortExpression="remark" />
                <asp:BoundField DataField="serverIp" HeaderText="服务器IP" SortExpression="serverIp" />
                <asp:CommandField ShowDeleteButton="True" DeleteText="删除" />
                <asp:TemplateField>
                    <ItemTemplate>
                        <input type="checkbox" id="chkSelect" runat="server" value='<%# Eval("id") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
