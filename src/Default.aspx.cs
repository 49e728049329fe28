/*
 * Shows rows of the t_order_del table in the dborder database to a logged-in session, filtered by
 * time range or by name, phone, address and IP, and lets rows be deleted one at a time or in bulk.
 * Page_Load checks Session["login"] and shows grid column 11 and Button3 only to admin; on every
 * request it also deletes rows whose userIp is on the blackIp list. Button1_Click and
 * Button4_Click build SQL and pass it to ExecQuery. ExecQuery keeps the resulting DataSet in
 * session, so paging and sorting can rebind without querying again. Deletes go through ExecDelete
 * and then re-run Button1_Click to refresh the grid.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;

public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// Filled from the dbIp app setting on each Page_Load. It is used in every connection string
    /// and is the only server name ExecDelete accepts.
    /// </summary>
    string dbip = "";

    /// <summary>
    /// Kept in session rather than in a field because a page object lives for one request. Paging
    /// and sorting read the "orders" table from it, so they need an earlier ExecQuery in the same
    /// session.
    /// </summary>
    private DataSet dset { get { return Session["dset"] as DataSet; } set { Session["dset"] = value; } }//各会话自己的查询结果
    /// <summary>
    /// Row count of the view last bound to the grid; it is reset on every bind.
    /// </summary>
    public int dgCount;//定义DataGrid记录数
    #region "转换代码"
    /// <summary>
    /// 将 UTF8 编码字符串转换为 GB2312 编码字符串
    /// </summary>
    /// <param name="strUTF8">欲转换的 UTF8 编码字符串</param>
    /// <returns>转换后的 GB2312 编码字符串</returns>
    public string UTF8ToGB2312(string strUTF8)
    {
        // Any failure, such as a null argument, returns null instead of throwing. Characters that
        // GB2312 cannot hold are replaced by the encoding's fallback during Convert, so text can
        // be lost.
        try
        {
            // 创建两个编码对象
            Encoding utf8 = Encoding.GetEncoding("utf-8");
            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            // utf-8编码的字符串 -> utf-8编码的字节数组
            byte[] utf8Bytes = utf8.GetBytes(strUTF8);

            // utf-8编码的字节数组 -> gb2312编码的字节数组
            byte[] gb2312Bytes = Encoding.Convert(utf8, gb2312, utf8Bytes);

            // 最后将 gb2312编码的字节数组 -> gb2312编码的字符串
            string strGB2312 = gb2312.GetString(gb2312Bytes);

            // 返回结果
            return strGB2312;
        }
        catch { return null; }
    }
    /// <summary>
    /// 将 GB2312 编码字符串转换为 UTF8 编码字符串
    /// </summary>
    /// <param name="strGB2312">欲转换的 GB2312 编码字符串</param>
    /// <returns>转换后的 UTF8 编码字符串</returns>
    public string GB2312ToUTF8(string strGB2312)
    {
        // Mirrors UTF8ToGB2312 in the other direction, with the same rule of returning null on
        // failure.
        try
        {
            // 创建两个编码对象
            Encoding utf8 = Encoding.GetEncoding("utf-8");
            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            // gb2312编码的字符串 -> gb2312编码的字节数组
            byte[] gb2312Bytes = gb2312.GetBytes(strGB2312);

            // gb2312编码的字节数组 -> utf-8编码的字节数组
            byte[] utf8Bytes = Encoding.Convert(gb2312, utf8, gb2312Bytes);

            // 最后将 utf-8编码的字节数组 -> utf-8编码的字符串
            string strUTF8 = utf8.GetString(utf8Bytes);

            // 返回结果
            return strUTF8;
        }
        catch { return null; }
    }

    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        //验证是否登录
        if ((Session["login"] as string) != "admin" && (Session["login"] as string) != "user")
        {
            // Anything other than "admin" or "user", including a missing session value, is sent to
            // login. The true argument ends the request, so no code below runs.
            Response.Redirect("Login.aspx", true);
        }
        else if (Session["login"].ToString() == "admin")
        {
            // Column 11 and the bulk-delete Button3 are admin-only. The same toggle is repeated in
            // every handler that rebinds the grid.
            GridView1.Columns[11].Visible = true;
            Button3.Visible = true;
        }
        else
        {
            GridView1.Columns[11].Visible = false;
            Button3.Visible = false;
        }

        dbip = System.Configuration.ConfigurationManager.AppSettings["dbIp"];

        //清除黑名单
        string blackip = System.Configuration.ConfigurationManager.AppSettings["blackIp"];
        // Runs on postbacks too, so blacklisted rows are gone before any query in the same request
        // reads the table.
        if (blackip != null && blackip != "")
        {
            string[] blacks = blackip.Split(',');
            string sqlwhere = "";
            int n = 0;
            foreach (string str in blacks)
            {
                if (sqlwhere == "")
                {
                    // Builds one placeholder per entry: for blackIp "a,b,c" the list becomes
                    // "@ip0,@ip1,@ip2".
                    sqlwhere = "@ip" + n;
                }
                else
                {
                    sqlwhere = sqlwhere + ",@ip" + n;
                }
                n++;
            }

            string q1 = "delete from t_order_del where userIp in ("+sqlwhere+")";
            SqlConnection scn1 = new SqlConnection("Data Source=" + dbip + ";Initial Catalog=dborder;User ID=sa;Password=YOUR_DB_PASSWORD;");
            if (scn1.State == ConnectionState.Closed)
            {
                scn1.Open();
            }
            SqlCommand scd1 = new SqlCommand(q1, scn1);
            for (int i = 0; i < blacks.Length; i++)
            {
                // The names use the same counter as the placeholder list, so @ipN pairs with
                // blacks[N].
                scd1.Parameters.AddWithValue("@ip" + i, blacks[i]);
            }
            scd1.ExecuteNonQuery();
            if (scn1.State == ConnectionState.Open)
            {
                scn1.Close();
                scn1.Dispose();
            }
        }

    }
    /// <summary>
    /// 执行查询语句，提取数据库中数据
    /// </summary>
    /// <param name="strSql"></param>
    private void ExecQuery(string strSql, params SqlParameter[] parameters)
    {
        // The session result is replaced before the fill, so paging and sorting see only this
        // query's rows.
        dset = new DataSet();

        SqlConnection scn = new SqlConnection("Data Source="+dbip+";Initial Catalog=dborder;User ID=sa;Password=YOUR_DB_PASSWORD;");
        SqlDataAdapter sdp = new SqlDataAdapter(strSql, scn);
        sdp.SelectCommand.Parameters.AddRange(parameters);
        // Fill opens the closed connection itself and closes it when done. The table name "orders"
        // is what the paging and sorting handlers look up.
        sdp.Fill(dset, "orders");
        scn.Close();
        DataView dv = dset.Tables["orders"].DefaultView;
        // Sorting the view puts rows newest first even when the SQL has no order by.
        dv.Sort = "orderTime desc";
        GridView1.DataSource = dv;

        if (Session["login"].ToString() == "admin")
        {
            GridView1.Columns[11].Visible = true;
            Button3.Visible = true;
        }
        else
        {
            GridView1.Columns[11].Visible = false;
            Button3.Visible = false;
        }

        dgCount = dv.Count;

        GridView1.DataBind();

    }
    
    private void ExecDelete(string serverIP, string strID)
    {
        string q1 = "delete from t_order_del where id=@id";
        // A row is deleted only when its server cell equals the configured dbIp. Appending ""
        // turns a missing setting (null) into "", so the comparison never sees null.
        if (serverIP == dbip + "")
        {
            SqlConnection scn1 = new SqlConnection("Data Source=" + dbip + ";Initial Catalog=dborder;User ID=sa;Password=YOUR_DB_PASSWORD;");
            if (scn1.State == ConnectionState.Closed)
            {
                scn1.Open();
            }
            SqlCommand scd1 = new SqlCommand(q1, scn1);
            scd1.Parameters.AddWithValue("@id", strID);
            scd1.ExecuteNonQuery();
            if (scn1.State == ConnectionState.Open)
            {
                scn1.Close();
                scn1.Dispose();
            }
        }
        else
        {
            // When the server does not match, nothing is deleted and the browser gets an alert
            // naming the server from the row.
            Response.Write("<script>alert('删除失败！服务器 " + serverIP + " 不存在！');</script>");
        }

    }
    #region
    protected void Button1_Click(object sender, EventArgs e)
    {
        // Used unchanged when no radio button is checked.
        string sql = "select * from t_order_del";

        if (RadioButton1.Checked == true)
        {
            // The date literal comes from DateTime.Now in the server's culture, and SQL Server
            // must parse that format. "Today" keeps rows after midnight at the start of the
            // current day.
            sql = "select * from t_order_del where orderTime>'" + DateTime.Now.ToShortDateString() + "' order by orderTime desc";
        }

        if (RadioButton2.Checked == true)
        {
            // Goes back three calendar days from today's date, so two days ago at 15:00 is kept.
            sql = "select * from t_order_del where orderTime>'" + DateTime.Now.AddDays(-3).ToShortDateString() + "' order by orderTime desc";
        }

        if (RadioButton3.Checked == true)
        {
            sql = "select * from t_order_del order by orderTime desc";
        }

        ExecQuery(sql);
        

    }
    #endregion
    protected void Button4_Click(object sender, EventArgs e)
    {
        // "where 1=1" lets every optional filter begin with " and", whether or not another filter
        // came before it.
        string sql = "select * from t_order_del where 1=1 ";
        List<SqlParameter> ps = new List<SqlParameter>();

        string userName = TextBox1.Text.Trim();
        string userPhone = TextBox2.Text.Trim();
        string userLocation = TextBox3.Text.Trim();
        string userIP = TextBox4.Text.Trim();

        // Quotes are removed even though the values are passed as parameters below.
        userName = userName.Replace("'", "");
        userPhone = userPhone.Replace("'", "");
        userLocation = userLocation.Replace("'", "");
        userIP = userIP.Replace("'", "");

        if (userName != "")
        {
            sql = sql + " and userName like @userName";
            // Wrapped for substring matching: "abc" becomes "%abc%".
            ps.Add(new SqlParameter("@userName", "%" + userName + "%"));
        }
        if (userPhone != "")
        {
            // One parameter serves both placeholders, so a single phone text matches either the
            // mobile or the landline column.
            sql = sql + " and (userMobile like @userPhone or userTel like @userPhone)";
            ps.Add(new SqlParameter("@userPhone", "%" + userPhone + "%"));
        }
        if (userLocation != "")
        {
            sql = sql + " and userAddress like @userLocation";
            ps.Add(new SqlParameter("@userLocation", "%" + userLocation + "%"));
        }
        if (userIP != "")
        {
            sql = sql + " and userIP like @userIP";
            ps.Add(new SqlParameter("@userIP", "%" + userIP + "%"));
        }

        // Only these branches add an order by. With no radio checked, the order comes from
        // ExecQuery's view sort.
        if (RadioButton1.Checked == true)
        {
            sql = sql + " and orderTime>'" + DateTime.Now.ToShortDateString() + "' order by orderTime desc";
        }

        if (RadioButton2.Checked == true)
        {
            sql = sql + " and orderTime>'" + DateTime.Now.AddDays(-3).ToShortDateString() + "' order by orderTime desc";
        }

        if (RadioButton3.Checked == true)
        {
            sql = sql + " order by orderTime desc";
        }

        ExecQuery(sql, ps.ToArray());

    }
    //实现分页功能
    protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // Rebinds from the session DataSet rather than querying again, so it keeps the last
        // search's rows and the view's current sort.
        GridView1.PageIndex = e.NewPageIndex;   //从后台得到的值并赋予当前页
        DataView dv = dset.Tables["orders"].DefaultView;
        GridView1.DataSource = dv;

        if (Session["login"].ToString() == "admin")
        {
            GridView1.Columns[11].Visible = true;
            Button3.Visible = true;
        }
        else
        {
            GridView1.Columns[11].Visible = false;
            Button3.Visible = false;
        }

        dgCount = dv.Count;

        GridView1.DataBind();
    }

    /// <summary>
    /// 设置gv排序(gv-->datagrid)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void GridView1_Sorting(object sender, GridViewSortEventArgs e)
    {
        DataView dv = dset.Tables["orders"].DefaultView;

        // The direction is stored in ViewState and flips on every click, shared by all columns.
        // The first click has no stored value, so the event's Ascending turns into DESC, the next
        // click gives ASC, and so on.
        if (ViewState["sortDirection"] != null)
        {
            e.SortDirection = (SortDirection)ViewState["sortDirection"];
        }

        if (e.SortDirection == SortDirection.Ascending)
        {
            e.SortDirection = SortDirection.Descending;
            ViewState["sortDirection"] = e.SortDirection;
            dv.Sort = e.SortExpression + " DESC";
        }
        else
        {
            e.SortDirection = SortDirection.Ascending;
            ViewState["sortDirection"] = e.SortDirection;
            dv.Sort = e.SortExpression + " ASC";
        }

        GridView1.DataSource = dv;

        if (Session["login"].ToString() == "admin")
        {
            GridView1.Columns[11].Visible = true;
            Button3.Visible = true;
        }
        else
        {
            GridView1.Columns[11].Visible = false;
            Button3.Visible = false;
        }

        dgCount = dv.Count;

        GridView1.DataBind();
    }

    //实现数据删除
    protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        //得到DataKey值
        string id = GridView1.DataKeys[e.RowIndex].Value.ToString();
        // Cell 10 holds the server name that ExecDelete compares with dbip; the row id comes from
        // DataKeys.
        string site = GridView1.Rows[e.RowIndex].Cells[10].Text;         //得到站点号
        ExecDelete(site, id); //执行SQL语句
        // The refresh re-runs only the time-range query, so text filters from Button4 are dropped
        // after a delete.
        Button1_Click(null,null);

    }
    protected void Button2_Click(object sender, EventArgs e)
    {
        // An empty string fails the Page_Load check just as a missing value does, so later
        // requests go to login.
        Session["login"] = "";
        Response.Redirect("Login.aspx", true);
    }
    protected void Button3_Click(object sender, EventArgs e)
    {
        foreach (GridViewRow gr in GridView1.Rows)
        {
            // Only rows on the current grid page are visited; the checkbox value carries the row
            // id.
            HtmlInputCheckBox b = (HtmlInputCheckBox)gr.Cells[12].FindControl("chkSelect");
            if (b.Checked)
            {
                string id = b.Value;
                string site = gr.Cells[10].Text;
                ExecDelete(site, id);
            }
        }
        Button1_Click(null, null);
    }
    protected void Button5_Click(object sender, EventArgs e)
    {
        Response.Redirect("ResetPassword.aspx");
    }
}
