/*
 * Checks the orders page as the admin and staff accounts see it, with rows put in straight through
 * Orders. The helpers post Default.aspx's form from the page a Browser last loaded and read user
 * names from the grid. A Browser keeps its latest response, so a page passed to a helper changes
 * with each post.
 */
using System.Text.RegularExpressions;

public class OrdersTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with an empty order table.
    /// </summary>
    public OrdersTests() => Orders.Clear();

    static Browser Admin() => new Browser().LogIn("admin", "admin123");

    // The user names in the grid's rows, top to bottom.
    static List<string> Names(Browser page) =>
        Regex.Matches(page.Html, @"<tr>\s*<td>\d+</td><td>([^<]*)</td>").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Every search text box is first sent empty; then the given fields replace those they name,
    /// since Post lets later values win. For example, ("TextBox1", "u1") leaves the other three
    /// empty.
    /// </summary>
    static List<string> Search(Browser page, string range, params (string, string)[] fields) =>
        Names(page.Post([("range", range), ("TextBox1", ""), ("TextBox2", ""), ("TextBox3", ""), ("TextBox4", ""), .. fields, ("Button4", "搜索")]));

    static Browser List(Browser page, string range = "RadioButton3") =>
        page.Post(("range", range), ("Button1", "查看订单"));

    /// <summary>
    /// Sends the postback a grid link would, with the command in the event argument, such as
    /// Page$2, Sort$userName or Delete$1 for the second row.
    /// </summary>
    static Browser Click(Browser page, string argument) =>
        page.Post(("__EVENTTARGET", "GridView1"), ("__EVENTARGUMENT", argument));

    [Fact]
    public void WithoutALogin_PagesSendToLogin()
    {
        Assert.EndsWith("/Login.aspx", new Browser().Get("Default.aspx").Url);
        Assert.EndsWith("/Login.aspx", new Browser().Get("ResetPassword.aspx").Url);
    }

    [Fact]
    public void List_ShowsTheChosenRange_NewestFirst_WithItsCount()
    {
        Orders.Add("old", daysAgo: 10);
        Orders.Add("recent", daysAgo: 2);
        Orders.Add("today");
        var page = Admin();
        // RadioButton1 keeps today's order, RadioButton2 also the one from two days back, and
        // RadioButton3 all three, each list newest first.
        Assert.Equal(["today"], Names(List(page, "RadioButton1")));
        Assert.Equal(["today", "recent"], Names(List(page, "RadioButton2")));
        Assert.Equal(["today", "recent", "old"], Names(List(page, "RadioButton3")));
        // page is the Browser that every List call updated, so its HTML is the last list, the full
        // range.
        Assert.Contains("共 3 条记录", page.Html);
    }

    [Fact]
    public void Search_MatchesEveryFieldGiven_InsideTheRange()
    {
        Orders.Add("张三", mobile: "13800000001", tel: "010-1111", address: "北京朝阳", ip: "10.0.0.1");
        Orders.Add("李四", mobile: "13900000002", tel: "021-1380", address: "上海浦东", ip: "10.0.0.2");
        Orders.Add("张五", daysAgo: 5, mobile: "13800000003", address: "北京海淀", ip: "10.0.0.3");
        var page = Admin();
        Assert.Equal(["张三", "张五"], Search(page, "RadioButton3", ("TextBox1", "张")));
        // TextBox2 also matches the telephone: the second order's mobile lacks 138 but its
        // telephone holds it. It comes first because it was inserted after the first order.
        Assert.Equal(["李四", "张三", "张五"], Search(page, "RadioButton3", ("TextBox2", "138")));
        // The five-day-old order drops out of RadioButton2, and both fields must match.
        Assert.Equal(["张三"], Search(page, "RadioButton2", ("TextBox2", "138"), ("TextBox3", "北京")));
        Assert.Equal(["李四"], Search(page, "RadioButton1", ("TextBox4", "10.0.0.2")));
        // The fields are combined with AND: the second order's name matches but its address does
        // not.
        Assert.Empty(Search(page, "RadioButton3", ("TextBox1", "李"), ("TextBox3", "北京")));
    }

    [Fact]
    public void Paging_TheNextPageShowsTheRest_OfThisSessionsOwnList()
    {
        for (int i = 0; i < 12; i++) Orders.Add("u" + i, daysAgo: i);
        var page = List(Admin());
        Assert.Equal(10, Names(page).Count);
        // The staff search finds u1, u10 and u11, newest first. Neither it nor the fresh admin
        // login, which shows 0 records until it lists, replaces the list that page's session is
        // paging.
        Assert.Equal(["u1", "u10", "u11"], Search(new Browser().LogIn("staff", "staff123"), "RadioButton3", ("TextBox1", "u1")));
        Assert.Contains("共 0 条记录", Admin().Html);
        // The second page holds the two oldest of the twelve.
        Assert.Equal(["u10", "u11"], Names(Click(page, "Page$2")));
    }

    [Fact]
    public void Sorting_AHeaderSorts_AndAgainReverses()
    {
        Orders.Add("b");
        Orders.Add("c", daysAgo: 1);
        Orders.Add("a", daysAgo: 2);
        var page = List(Admin());
        // The first click on the user-name header gives c, b, a; the second click reverses it.
        Assert.Equal(["c", "b", "a"], Names(Click(page, "Sort$userName")));
        Assert.Equal(["a", "b", "c"], Names(Click(page, "Sort$userName")));
    }

    [Fact]
    public void DeleteOne_RemovesAnOrderOfThisServer_AndRefusesAnother()
    {
        int here = Orders.Add("here");
        int elsewhere = Orders.Add("elsewhere", daysAgo: 1, server: "10.9.9.9");
        var page = List(Admin());
        Assert.Contains("alert('删除失败！服务器 10.9.9.9 不存在！')", Click(page, "Delete$1").Html);
        Assert.True(Orders.Exists(elsewhere));
        // page now holds the answer to the refused delete, which still lists both rows.
        Assert.Equal(["here", "elsewhere"], Names(page));
        Assert.Equal(["elsewhere"], Names(Click(page, "Delete$0")));
        Assert.False(Orders.Exists(here));
    }

    [Fact]
    public void DeleteTicked_RemovesEveryTickedOrder()
    {
        int first = Orders.Add("first");
        int kept = Orders.Add("kept", daysAgo: 1);
        int third = Orders.Add("third", daysAgo: 2);
        var page = List(Admin());
        // ctl02 and ctl04 name the checkboxes of the first and third rows, each posted with its
        // order's id as value; the second row's box is unticked, so it is not sent.
        page.Post(("range", "RadioButton3"), ("GridView1$ctl02$chkSelect", first.ToString()),
            ("GridView1$ctl04$chkSelect", third.ToString()), ("Button3", "删除选中"));
        Assert.Equal(["kept"], Names(page));
        Assert.False(Orders.Exists(first) || Orders.Exists(third));
        Assert.True(Orders.Exists(kept));
    }

    [Fact]
    public void Blacklist_EveryLoadPurgesItsOrders()
    {
        int black = Orders.Add("black", ip: "192.0.2.1");
        int white = Orders.Add("white", ip: "10.0.0.9");
        Admin();
        Assert.False(Orders.Exists(black));
        Assert.True(Orders.Exists(white));
    }

    [Fact]
    public void Roles_APlainUserSeesNoDeleting()
    {
        Orders.Add("order");
        var admin = List(Admin());
        // The admin's grid has delete links and the delete-ticked button; the staff grid has
        // neither, though it shows the same rows.
        Assert.Contains("Delete$0", admin.Html);
        Assert.Contains("name=\"Button3\"", admin.Html);
        var user = List(new Browser().LogIn("staff", "staff123"));
        Assert.Equal(["order"], Names(user));
        Assert.DoesNotContain("Delete$", user.Html);
        Assert.DoesNotContain("name=\"Button3\"", user.Html);
    }

    [Fact]
    public void LogOut_EndsTheSession_AndButton5OpensThePasswordPage()
    {
        Assert.EndsWith("/ResetPassword.aspx", Admin().Post(("Button5", "修改密码")).Url);
        // After logging out, the same Browser is sent to Login.aspx again when it asks for
        // Default.aspx, so its session cookie no longer counts.
        var page = Admin().Post(("Button2", "退出登录"));
        Assert.EndsWith("/Login.aspx", page.Url);
        Assert.EndsWith("/Login.aspx", page.Get("Default.aspx").Url);
    }
}
