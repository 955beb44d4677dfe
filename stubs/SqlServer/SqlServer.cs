// Stand-in for SQL Server, which can't run here: a small TDS server on 127.0.0.1 that Mono's own
// System.Data.SqlClient talks to. It runs the statements that MWSqlDB sends on SQLite
// (Mono.Data.Sqlite), rewriting only what SQLite lacks, and answers a failing statement with an
// ERROR token. Usage: mono SqlServer.exe PORT DATABASE-FILE SCHEMA-FILE; the schema (T-SQL)
// makes the database when its file doesn't exist yet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

static class SqlServer
{
    static string Database;

    // T-SQL that SQLite lacks, and its SQLite form.
    static readonly string[,] Rewrites =
    {
        { @"scope_identity\(\)", "last_insert_rowid()" },
        { @"^\s*delete\s+(?!from\b)", "delete from " },
        { @"convert\s*\(\s*decimal\s*\(\s*\d+\s*,\s*(\d+)\s*\)\s*,([^()]*)\)", "round($2,$1)" },
        { @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", "integer" },
        { @"\bN'", "'" },
    };

    static readonly byte[] Collation = { 9, 4, 0xD0, 0, 0x34 };

    static void Main(string[] args)
    {
        Database = "Data Source=" + args[1];
        if (!File.Exists(args[1]))
        {
            using (SqliteConnection db = Open())
            {
                Execute(db, new BinaryWriter(new MemoryStream()), File.ReadAllText(args[2]), new Dictionary<string, object>());
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static SqliteConnection Open()
    {
        var db = new SqliteConnection(Database);
        db.Open();
        return db;
    }

    // One SQLite connection a client connection, so that last_insert_rowid() is the client's own.
    static void Serve(TcpClient client)
    {
        using (client)
        using (SqliteConnection db = Open())
        {
            Stream stream = client.GetStream();
            var input = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    int type;
                    byte[] message = Receive(input, out type);
                    var output = new MemoryStream();
                    var w = new BinaryWriter(output);
                    if (type == 0x12)
                    {
                        // PRELOGIN: VERSION, and ENCRYPTION not supported.
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 14, 0, 0, 0, 0, 0, 2 });
                    }
                    else if (type == 0x10)
                    {
                        // LOGIN7: any login is taken.
                        EnvChange(w, 1, "MW_Household");
                        Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
                        Token(w, 0xAD, t =>
                        {
                            t.Write((byte)1);
                            t.Write(new byte[] { 0x74, 0, 0, 4 });
                            BVarchar(t, "SqlServer stand-in");
                            t.Write(new byte[] { 14, 0, 0, 0 });
                        });
                        EnvChange(w, 4, "4096");
                        Done(w, 0, 0);
                    }
                    else if (type == 0x01)
                    {
                        // SQL batch: ALL_HEADERS, then the text.
                        int skip = BitConverter.ToInt32(message, 0);
                        Execute(db, w, Encoding.Unicode.GetString(message, skip, message.Length - skip), new Dictionary<string, object>());
                    }
                    else if (type == 0x03)
                    {
                        Rpc(db, w, message);
                    }
                    else if (type == 0x06)
                    {
                        Done(w, 0x20, 0);
                    }
                    Send(stream, output.ToArray());
                }
            }
            catch (IOException)
            {
            }
        }
    }

    // sp_executesql: ALL_HEADERS, proc id, flags, then @stmt, @params and the values, all NVARCHAR.
    static void Rpc(SqliteConnection db, BinaryWriter w, byte[] message)
    {
        int at = BitConverter.ToInt32(message, 0) + 6;
        var values = new List<KeyValuePair<string, object>>();
        while (at < message.Length)
        {
            string name = Encoding.Unicode.GetString(message, at + 1, message[at] * 2);
            at += 1 + message[at] * 2 + 1 + 1 + 2 + Collation.Length;
            int length = BitConverter.ToUInt16(message, at);
            at += 2;
            values.Add(new KeyValuePair<string, object>(name, length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(message, at, length)));
            at += length == 0xFFFF ? 0 : length;
        }
        // The types declared in @params are skipped: each value is bound to SQLite as the text
        // that arrived, or null, where SQL Server converts each value to its declared type.
        Execute(db, w, (string)values[0].Value, values.Skip(2).ToDictionary(v => v.Key, v => v.Value));
    }

    static void Execute(SqliteConnection db, BinaryWriter w, string sql, Dictionary<string, object> parameters)
    {
        string[] statements = Regex.Split(sql, ";(?=(?:[^']*'[^']*')*[^']*$)").Where(s => s.Trim() != "").ToArray();
        for (int i = 0; i < statements.Length; i++)
        {
            int more = i < statements.Length - 1 ? 1 : 0;
            try
            {
                using (var command = new SqliteCommand(Rewrite(db, statements[i]), db))
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            Done(w, 0x10 | more, Rows(reader, w));
                        }
                        else if (Regex.IsMatch(statements[i], @"^\s*(insert|update|delete)\b", RegexOptions.IgnoreCase))
                        {
                            // SQLite's count after DDL repeats the last DML count, so only these count.
                            Done(w, 0x10 | more, reader.RecordsAffected);
                        }
                        else
                        {
                            Done(w, more, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failing statement is answered with error number 50000, state 1 and severity
                // 16, whatever its cause, where SQL Server reports the error's own number, and the
                // statements after it in the batch are not run.
                Token(w, 0xAA, t =>
                {
                    t.Write(50000);
                    t.Write((byte)1);
                    t.Write((byte)16);
                    t.Write((ushort)e.Message.Length);
                    t.Write(Encoding.Unicode.GetBytes(e.Message));
                    BVarchar(t, "SqlServer stand-in");
                    BVarchar(t, "");
                    t.Write(1);
                });
                Done(w, 2, 0);
                return;
            }
        }
        if (statements.Length == 0)
        {
            Done(w, 0, 0);
        }
    }

    static string Rewrite(SqliteConnection db, string sql)
    {
        for (int i = 0; i < Rewrites.GetLength(0); i++)
        {
            sql = Regex.Replace(sql, Rewrites[i, 0], Rewrites[i, 1], RegexOptions.IgnoreCase);
        }
        // An insert without a column list leaves out the identity column, as SQL Server does.
        Match insert = Regex.Match(sql, @"^\s*insert\s+into\s+(\w+)\s+values", RegexOptions.IgnoreCase);
        if (insert.Success)
        {
            var columns = new List<string>();
            var command = new SqliteCommand("select name from pragma_table_info(@table) where not (pk = 1 and type like 'integer')", db);
            command.Parameters.AddWithValue("@table", insert.Groups[1].Value);
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader.GetString(0));
                }
            }
            sql = insert.Result("insert into $1 (" + string.Join(",", columns) + ") values") + sql.Substring(insert.Length);
        }
        return sql;
    }

    // COLMETADATA and ROW tokens; the types follow the declared ones, an expression of strings is
    // NVARCHAR and any other expression DECIMAL, as SQL Server gives numeric for sum() and
    // scope_identity().
    static long Rows(SqliteDataReader reader, BinaryWriter w)
    {
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        int count = reader.FieldCount;
        var types = new byte[count];
        var sizes = new byte[count];
        w.Write((byte)0x81);
        w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            string declared = reader.GetDataTypeName(i).ToLowerInvariant();
            types[i] = declared.Contains("int") ? (byte)0x26
                : declared.Contains("char") || declared.Contains("text") || declared == "" && rows.Any(r => r[i] is string) ? (byte)0xE7 : (byte)0x6A;
            w.Write(0);
            w.Write((ushort)1);
            w.Write(types[i]);
            if (types[i] == 0x26)
            {
                sizes[i] = (byte)(declared.Contains("bigint") ? 8 : 4);
                w.Write(sizes[i]);
            }
            else if (types[i] == 0xE7)
            {
                w.Write((ushort)8000);
                w.Write(Collation);
            }
            else
            {
                // The decimal scale is the largest scale among the returned values, not one taken
                // from the type: values 1200 and 250000.5 give scale 1, so 1200 goes out as 12000
                // with scale 1, while SQL Server's scale comes from the expression's type whatever
                // the values.
                sizes[i] = (byte)rows.Where(r => !(r[i] is DBNull)).Select(r => (decimal.GetBits(Convert.ToDecimal(r[i]))[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
                w.Write(new byte[] { 17, 38, sizes[i] });
            }
            // A column without a declared type, an aliased expression included, goes out with an
            // empty name, where SQL Server sends the alias.
            BVarchar(w, declared == "" ? "" : reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++)
            {
                if (row[i] is DBNull)
                {
                    w.Write(types[i] == 0xE7 ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                }
                else if (types[i] == 0x26)
                {
                    w.Write(sizes[i]);
                    w.Write(sizes[i] == 8 ? BitConverter.GetBytes(Convert.ToInt64(row[i])) : BitConverter.GetBytes(Convert.ToInt32(row[i])));
                }
                else if (types[i] == 0xE7)
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i]));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
                else
                {
                    decimal value = Convert.ToDecimal(row[i]);
                    int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(value) * (decimal)Math.Pow(10, sizes[i])));
                    w.Write((byte)17);
                    w.Write((byte)(value < 0 ? 0 : 1));
                    w.Write(bits[0]);
                    w.Write(bits[1]);
                    w.Write(bits[2]);
                    w.Write(0);
                }
            }
        }
        return rows.Count;
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> write)
    {
        var body = new MemoryStream();
        write(new BinaryWriter(body));
        w.Write(token);
        w.Write((ushort)body.Length);
        w.Write(body.ToArray());
    }

    static void EnvChange(BinaryWriter w, byte type, string value)
    {
        Token(w, 0xE3, t => { t.Write(type); BVarchar(t, value); BVarchar(t, ""); });
    }

    static void Done(BinaryWriter w, int status, long count)
    {
        w.Write((byte)0xFD);
        w.Write((ushort)status);
        w.Write((ushort)0);
        w.Write(count);
    }

    static void BVarchar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    // A message: the payloads of its packets up to the one marked last.
    static byte[] Receive(BinaryReader input, out int type)
    {
        var message = new MemoryStream();
        byte[] header;
        do
        {
            header = Read(input, 8);
            byte[] body = Read(input, (header[2] << 8 | header[3]) - 8);
            message.Write(body, 0, body.Length);
        }
        while ((header[1] & 1) == 0);
        type = header[0];
        return message.ToArray();
    }

    static byte[] Read(BinaryReader input, int count)
    {
        byte[] bytes = input.ReadBytes(count);
        if (bytes.Length < count)
        {
            throw new IOException("closed");
        }
        return bytes;
    }

    static void Send(Stream stream, byte[] message)
    {
        int offset = 0;
        do
        {
            int size = Math.Min(4088, message.Length - offset);
            bool last = offset + size == message.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(message, offset, size);
            offset += size;
        }
        while (offset < message.Length);
    }
}
