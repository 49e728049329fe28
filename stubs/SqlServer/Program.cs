// Stand-in for SQL Server, which can't be had here: a small TDS listener on 127.0.0.1:1433 for the
// site's System.Data.SqlClient. It does no SQL work of its own: each statement goes on to the local
// PostgreSQL server through Npgsql, and what PostgreSQL answers goes back as TDS tokens.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

// Builds each reply whole in memory and sends it once the message is handled, so, unlike SQL
// Server, a failed statement sends none of the rows read before the error.
byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    NpgsqlConnection? pg = null;
    try
    {
        var stream = client.GetStream();
        while (true)
        {
            var (type, data) = ReadMessage(stream);
            var reply = new BinaryWriter(new MemoryStream());
            if (type == 0x12) reply.Write(new byte[] { 0x01, 0, 6, 0, 1, 0xFF, 0x02 }); // PRELOGIN: no encryption
            else if (type == 0x10) pg = Login(data, reply);
            else if (type == 0x06) Done(reply, 0x20, 0);
            else if (pg != null) Run(type == 0x03 ? Rpc(data, pg) : Batch(data, pg), reply);
            Send(stream, reply);
            if (type == 0x10 && pg == null) return;
        }
    }
    catch (IOException) { }
    finally
    {
        pg?.Dispose();
        client.Dispose();
    }
}

(byte, byte[]) ReadMessage(Stream stream)
{
    var body = new MemoryStream();
    var head = new byte[8];
    do
    {
        stream.ReadExactly(head);
        var part = new byte[(head[2] << 8 | head[3]) - 8];
        stream.ReadExactly(part);
        body.Write(part);
    } while ((head[1] & 0x01) == 0);
    return (head[0], body.ToArray());
}

void Send(Stream stream, BinaryWriter reply)
{
    var data = ((MemoryStream)reply.BaseStream).ToArray();
    // Replies always go out in 4096-byte packets, whatever packet size the client asked for at
    // login, unlike SQL Server, which uses the client's size.
    for (int at = 0; ; at += 4088)
    {
        int n = Math.Min(4088, data.Length - at);
        bool last = at + n == data.Length;
        stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
        stream.Write(data, at, n);
        if (last) return;
    }
}

NpgsqlConnection? Login(byte[] d, BinaryWriter w)
{
    string Field(int at, bool password = false)
    {
        var b = d.AsSpan(BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2).ToArray();
        if (password)
            for (int i = 0; i < b.Length; i++)
                b[i] = (byte)((b[i] ^ 0xA5) << 4 | (b[i] ^ 0xA5) >> 4);
        return Encoding.Unicode.GetString(b);
    }
    string user = Field(40);
    var pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
    {
        Host = "127.0.0.1", Username = user, Password = Field(44, true), Database = Field(68)
    }.ConnectionString);
    try
    {
        pg.Open();
    }
    catch (Exception)
    {
        pg.Dispose();
        Error(w, 18456, 14, $"Login failed for user '{user}'.");
        Done(w, 0x02, 0);
        return null;
    }
    w.Write(new byte[] { 0xE3, 8, 0, 7, 5 }); // ENVCHANGE: collation
    w.Write(collation);
    w.Write((byte)0);
    var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
    w.Write((byte)0xAD); // LOGINACK: TDS 7.4, program name, version 11.0
    w.Write((ushort)(10 + name.Length));
    w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
    w.Write(name);
    w.Write(new byte[] { 11, 0, 0, 0 });
    Done(w, 0, 0);
    return pg;
}

NpgsqlCommand Batch(byte[] d, NpgsqlConnection pg)
{
    int at = BitConverter.ToInt32(d, 0);
    return new NpgsqlCommand(Encoding.Unicode.GetString(d, at, d.Length - at), pg);
}

// sp_executesql: the statement, its declarations, then the named NVARCHAR parameters.
NpgsqlCommand Rpc(byte[] d, NpgsqlConnection pg)
{
    var cmd = new NpgsqlCommand { Connection = pg };
    // The procedure is never looked up: any RPC is read as sp_executesql, and its parameters go to
    // PostgreSQL untyped, whatever types the client declared.
    int at = BitConverter.ToInt32(d, 0) + 6;
    for (int i = 0; at < d.Length; i++)
    {
        string name = Encoding.Unicode.GetString(d, at + 1, d[at] * 2);
        at += 1 + d[at] * 2 + 1 + 1 + 2 + 5;
        int length = BitConverter.ToUInt16(d, at);
        string? value = length == 0xFFFF ? null : Encoding.Unicode.GetString(d, at + 2, length);
        at += 2 + (value == null ? 0 : length);
        if (i == 0) cmd.CommandText = value;
        else if (i > 1) cmd.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = (object?)value ?? DBNull.Value });
    }
    return cmd;
}

void Run(NpgsqlCommand cmd, BinaryWriter w)
{
    try
    {
        using var r = cmd.ExecuteReader();
        long? read = null;
        do
        {
            if (r.FieldCount == 0) continue;
            if (read != null) Done(w, 0x11, read.Value);
            var kinds = new int[r.FieldCount]; // INTN width, 1 for DATETIMN, 0 for NVARCHAR
            w.Write((byte)0x81);
            w.Write((ushort)r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                var t = r.GetFieldType(i);
                // Only integer and DateTime columns keep a type; every other column comes back as
                // NVARCHAR text, unlike SQL Server, which sends the column's own type.
                kinds[i] = t == typeof(int) || t == typeof(short) ? 4 : t == typeof(long) ? 8 : t == typeof(DateTime) ? 1 : 0;
                w.Write(0);
                w.Write((ushort)1);
                if (kinds[i] == 0)
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(collation);
                }
                else w.Write(new byte[] { (byte)(kinds[i] == 1 ? 0x6F : 0x26), (byte)(kinds[i] == 1 ? 8 : kinds[i]) });
                var name = Encoding.Unicode.GetBytes(r.GetName(i));
                w.Write((byte)(name.Length / 2));
                w.Write(name);
            }
            for (read = 0; r.Read(); read++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var v = r.GetValue(i);
                    if (v is DBNull)
                    {
                        if (kinds[i] == 0) w.Write((ushort)0xFFFF);
                        else w.Write((byte)0);
                    }
                    else if (kinds[i] == 0)
                    {
                        var b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)!);
                        w.Write((ushort)b.Length);
                        w.Write(b);
                    }
                    else if (kinds[i] == 1)
                    {
                        var since = (DateTime)v - new DateTime(1900, 1, 1);
                        w.Write((byte)8);
                        w.Write(since.Days);
                        w.Write((uint)(since.Ticks % TimeSpan.TicksPerDay * 300 / TimeSpan.TicksPerSecond));
                    }
                    else
                    {
                        w.Write((byte)kinds[i]);
                        if (kinds[i] == 4) w.Write(Convert.ToInt32(v));
                        else w.Write((long)v);
                    }
                }
            }
        } while (r.NextResult());
        Done(w, 0x10, read ?? r.RecordsAffected);
    }
    catch (NpgsqlException e)
    {
        w.BaseStream.SetLength(0);
        // Every PostgreSQL error gets number 50000 and severity 16, not SQL Server's own error
        // numbers.
        Error(w, 50000, 16, e.Message);
        Done(w, 0x02, 0);
    }
}

void Error(BinaryWriter w, int number, byte severity, string message)
{
    var m = Encoding.Unicode.GetBytes(message);
    w.Write((byte)0xAA);
    w.Write((ushort)(14 + m.Length));
    w.Write(number);
    w.Write((byte)1);
    w.Write(severity);
    w.Write((ushort)(m.Length / 2));
    w.Write(m);
    w.Write((ushort)0); // server and procedure names: empty
    w.Write(0);
}

void Done(BinaryWriter w, ushort status, long count)
{
    w.Write((byte)0xFD);
    w.Write(status);
    w.Write((ushort)0);
    w.Write(count);
}
