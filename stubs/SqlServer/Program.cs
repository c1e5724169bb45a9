// Stand-in for the ERP's SQL Server: a small TDS 7.4 server on loopback that logs each client in
// on the MariaDB of stubs/start.sh and runs its queries there, translated into MariaDB's dialect.
// It speaks just enough of the protocol for the batch job's System.Data.SqlClient.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace SqlServerStandIn
{
    /// <summary>
    /// Each accepted client gets its own task, whose only state is the MariaDB connection that a
    /// successful login opens and that is disposed when the client leaves. Batches are run only
    /// after that login. Every reply is built as a token stream by the helpers below and then split
    /// into packets by Send.
    /// </summary>
    class Program
    {
        const int MaxPacket = 4096;
        const string MariaDb = "server=localhost; port=3306";
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            MySqlConnection con = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        // Anything other than a pre-login, a login, or a batch after a successful
                        // login ends the connection here, whereas SQL Server also takes RPC
                        // requests, attention signals and other message types.
                        if (type == 0x12)
                            Send(stream, PreLoginAnswer());
                        else if (type == 0x10)
                            Send(stream, Login(message, ref con));
                        else if (type == 0x01 && con != null)
                            Send(stream, Batch(message, con));
                        else
                            return;
                    }
                }
            }
            catch (IOException) { }
            finally
            {
                con?.Dispose();
            }
        }

        // A message is the payload of packets up to the one whose status has the end-of-message bit.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFull(stream, header)) return null;
                type = header[0];
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(stream, payload)) return null;
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        static bool ReadFull(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        // Answers as a tabular result (type 0x04) in packets of at most MaxPacket bytes.
        static void Send(Stream stream, byte[] message)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(MaxPacket - 8, message.Length - offset);
                bool last = offset + size == message.Length;
                int length = size + 8;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)(length >> 8), (byte)length, 0, 0, id++, 0 }, 0, 8);
                stream.Write(message, offset, size);
                offset += size;
            } while (offset < message.Length);
            stream.Flush();
        }

        // VERSION 16.0 and ENCRYPTION not supported, so the client never starts TLS.
        static byte[] PreLoginAnswer()
        {
            return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0x07, 0xD0, 0, 0, 0x02 };
        }

        static byte[] Login(byte[] login, ref MySqlConnection con)
        {
            string user = LoginString(login, 40, false);
            string database = LoginString(login, 68, false);
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            try
            {
                con = new MySqlConnection(new MySqlConnectionStringBuilder(MariaDb) { UserID = user, Password = LoginString(login, 44, true), Database = database }.ConnectionString);
                con.Open();
            }
            catch (MySqlException e)
            {
                con = null;
                Error(w, 18456, 14, "Login failed for user '" + user + "'. Reason: " + e.Message);
                Done(w, 0x0002, 0, 0);
                return answer.ToArray();
            }
            EnvChange(w, 1, BVarChar(database), BVarChar("master"));
            EnvChange(w, 7, Prefixed(Collation), new byte[] { 0 });
            byte[] name = BVarChar("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
            Done(w, 0, 0, 0);
            return answer.ToArray();
        }

        // LOGIN7 keeps each string as an offset and a length in characters at a fixed place; the
        // password's bytes have their nibbles swapped and are XORed with 0xA5.
        static string LoginString(byte[] login, int at, bool password)
        {
            int offset = BitConverter.ToUInt16(login, at), length = BitConverter.ToUInt16(login, at + 2) * 2;
            byte[] text = new byte[length];
            Array.Copy(login, offset, text, 0, length);
            if (password)
                for (int i = 0; i < length; i++)
                {
                    int b = text[i] ^ 0xA5;
                    text[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(text);
        }

        static byte[] Batch(byte[] batch, MySqlConnection con)
        {
            int headers = BitConverter.ToInt32(batch, 0);
            string query = Translate(Encoding.Unicode.GetString(batch, headers, batch.Length - headers));
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            try
            {
                using (MySqlCommand command = new MySqlCommand(query, con))
                using (MySqlDataReader dr = command.ExecuteReader())
                {
                    long rows = 0;
                    // Only the first result set is read, and one DONE token closes the whole
                    // reply, whereas SQL Server sends every result set of a batch, each with its
                    // own DONE.
                    if (dr.FieldCount > 0)
                    {
                        int[] kinds = ColumnMetadata(w, dr);
                        while (dr.Read())
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < kinds.Length; i++)
                                WriteValue(w, kinds[i], dr.IsDBNull(i) ? null : dr.GetValue(i));
                            rows++;
                        }
                    }
                    else
                        rows = dr.RecordsAffected;
                    Done(w, 0x0010, 0xC1, rows);
                }
            }
            catch (MySqlException e)
            {
                answer.SetLength(0);
                // The error number is MariaDB's and the severity is always 16, unlike SQL Server,
                // whose errors carry its own numbers and varying severities.
                Error(w, e.Number, 16, e.Message);
                Done(w, 0x0002, 0xC1, 0);
            }
            return answer.ToArray();
        }

        // Only what the batch job's queries need: T-SQL's names, brackets and functions as MariaDB's.
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\[(\w+)\]", "`$1`");
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\blen\s*\(", "char_length(", RegexOptions.IgnoreCase);
            sql = Function(sql, "dateadd", a => "(" + a[2] + " + interval " + a[1] + " " + a[0] + ")");
            return Function(sql, "convert", a => "date_format(" + a[1] + ", '%Y-%m-%d %H:%i:%s')");
        }

        // Rewrites each call of the function from its arguments, split at the commas of its own level.
        static string Function(string sql, string name, Func<string[], string> rewrite)
        {
            Match m;
            while ((m = Regex.Match(sql, @"\b" + name + @"\s*\(", RegexOptions.IgnoreCase)).Success)
            {
                List<string> args = new List<string>();
                int depth = 0, start = m.Index + m.Length, i = start;
                bool quoted = false;
                for (; depth >= 0; i++)
                {
                    char ch = sql[i];
                    if (ch == '\'') quoted = !quoted;
                    else if (quoted) continue;
                    else if (ch == '(') depth++;
                    else if (ch == ')') depth--;
                    if ((ch == ',' && depth == 0) || depth < 0)
                    {
                        args.Add(sql.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
                sql = sql.Substring(0, m.Index) + rewrite(args.ToArray()) + sql.Substring(i);
            }
            return sql;
        }

        // Each column's type follows what MariaDB returns: integers as INTN, decimals as DECIMALN
        // with the column's scale, anything else as NVARCHAR text. Each column's kind comes back:
        // Integer, Text, or else the decimal's scale.
        const int Integer = -1, Text = -2;

        static int[] ColumnMetadata(BinaryWriter w, MySqlDataReader dr)
        {
            DataTable schema = dr.GetSchemaTable();
            int[] kinds = new int[dr.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                TypeCode code = Type.GetTypeCode(dr.GetFieldType(i));
                // Dates, floating-point numbers and every other column that is neither integer nor
                // decimal go out as NVARCHAR text, where SQL Server would send datetime, float and
                // the like as those types.
                kinds[i] = code == TypeCode.Decimal ? Convert.ToInt32(schema.Rows[i]["NumericScale"]) : code >= TypeCode.SByte && code <= TypeCode.UInt64 ? Integer : Text;
                w.Write(0);
                w.Write((ushort)0x0001);
                if (kinds[i] == Integer)
                    w.Write(new byte[] { 0x26, 8 });
                else if (kinds[i] != Text)
                    w.Write(new byte[] { 0x6A, 17, 38, (byte)kinds[i] });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                w.Write(BVarChar(dr.GetName(i)));
            }
            return kinds;
        }

        static void WriteValue(BinaryWriter w, int kind, object value)
        {
            if (kind == Integer)
            {
                w.Write((byte)(value == null ? 0 : 8));
                if (value != null) w.Write(Convert.ToInt64(value));
            }
            else if (kind != Text)
            {
                w.Write((byte)(value == null ? 0 : 17));
                if (value == null) return;
                decimal d = (decimal)value;
                int[] bits = decimal.GetBits(decimal.Round(Math.Abs(d) * Pow10(kind)));
                w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
            }
            else if (value == null)
                w.Write((ushort)0xFFFF);
            else
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
            }
        }

        static decimal Pow10(int scale)
        {
            decimal p = 1;
            while (scale-- > 0) p *= 10;
            return p;
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        static void Error(BinaryWriter w, int number, byte severity, string message)
        {
            byte[] server = BVarChar("localhost");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
        }

        static void Done(BinaryWriter w, ushort status, ushort command, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        static byte[] BVarChar(string text)
        {
            return Prefixed(Encoding.Unicode.GetBytes(text), text.Length);
        }

        static byte[] Prefixed(byte[] bytes, int length = -1)
        {
            byte[] result = new byte[bytes.Length + 1];
            result[0] = (byte)(length < 0 ? bytes.Length : length);
            bytes.CopyTo(result, 1);
            return result;
        }
    }
}
