/*
 * Each call opens its own connection to PostgreSQL, runs one statement through ExecuteScalar and
 * closes it again; Clear empties the table the site lists.
 */
using Npgsql;

// The orders that a test puts into t_order_del, straight through PostgreSQL, the stand-in's store.
static class Orders
{
    const string Connection = "Host=127.0.0.1;Username=sa;Password=YOUR_DB_PASSWORD;Database=dborder";

    public static void Clear() => Run("delete from t_order_del");

    public static int Add(string name, int daysAgo = 0, string mobile = "", string tel = "", string address = "",
        string ip = "10.0.0.1", string server = "127.0.0.1")
    {
        // orderTime is set whole days before the moment of insert, so daysAgo 2 is exactly 48
        // hours back; returning id hands the new row's id to ExecuteScalar.
        return (int)Run("insert into t_order_del (userName, userMobile, userTel, userAddress, userIp, orderTime, serverIp) " +
            "values (@name, @mobile, @tel, @address, @ip, now() - make_interval(days => @days), @server) returning id",
            ("name", name), ("mobile", mobile), ("tel", tel), ("address", address), ("ip", ip), ("days", daysAgo), ("server", server))!;
    }

    /// <summary>
    /// count(*) comes back as a long, so only a count of exactly 1 gives true.
    /// </summary>
    public static bool Exists(int id) => Run("select count(*) from t_order_del where id = @id", ("id", id)) is 1L;

    static object? Run(string sql, params (string, object)[] values)
    {
        using var connection = new NpgsqlConnection(Connection);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }
}
