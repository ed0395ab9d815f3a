/*
  STAND-IN FOR SQL SERVER (the control panel databases), which can't be had on these machines.

  It speaks as much TDS as System.Data.SqlClient needs for the control panel jobs: PRELOGIN (no TLS),
  LOGIN7 and sp_executesql RPC calls. The database named in the login is the SQLite file of that name
  in the folder it is given; each query goes to it with only the T-SQL forms these jobs use rewritten:
  SELECT TOP n, select items written Alias = expr, and string +. Rows go back as NVARCHAR columns.

  Usage: SqlServer <database folder> [port, default 1433]
*/
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace quasazo.Stubs.SqlServer
{
  class Program
  {
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static string folder;

    static void Main(string[] args)
    {
      folder = args[0];
      TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
      listener.Start();
      Console.WriteLine($"Listening on {listener.LocalEndpoint}, databases in {Path.GetFullPath(folder)}");

      while (true)
      {
        TcpClient client = listener.AcceptTcpClient();
        new Thread(() =>
        {
          try
          {
            Serve(client);
          }
          catch (IOException)
          {
            // the client went away
          }
        }).Start();
      }
    }

    private static void Serve(TcpClient client)
    {
      using (client)
      {
        Stream stream = client.GetStream();
        string database = null;
        byte type;
        byte[] payload;

        while ((payload = ReadMessage(stream, out type)) != null)
        {
          if (type == 0x12)
          {
            // PRELOGIN: only the ENCRYPTION option, 0x02 (not supported), so no TLS
            Send(stream, new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
          }
          else if (type == 0x10)
          {
            // LOGIN7: the database name's offset and length in characters at bytes 68-71
            database = Encoding.Unicode.GetString(payload, BitConverter.ToUInt16(payload, 68), BitConverter.ToUInt16(payload, 70) * 2);
            MemoryStream reply = new MemoryStream();
            // ENVCHANGE: collation
            reply.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
            reply.Write(Collation);
            reply.WriteByte(0x00);
            // LOGINACK: interface, TDS version 7.4 (big-endian here), program name and version
            string program = "SqlServer stand-in";
            reply.WriteByte(0xAD);
            reply.Write(BitConverter.GetBytes((ushort)(10 + program.Length * 2)));
            reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            WriteString(reply, program, 1);
            reply.Write(new byte[] { 0x01, 0x00, 0x00, 0x00 });
            WriteDone(reply, 0x0000, 0x0000, 0);
            Send(stream, reply.ToArray());
          }
          else if (type == 0x03)
          {
            Send(stream, Execute(database, payload));
          }
          else
          {
            // SQL Server also takes SQL batch (0x01) and attention (0x06) packets; this stub
            // closes the connection on those and on any other type.
            Console.WriteLine($"TDS packet type 0x{type:X2} not supported, connection closed");
            return;
          }
        }
      }
    }

    private static byte[] Execute(string database, byte[] payload)
    {
      MemoryStream reply = new MemoryStream();
      try
      {
        // Skip ALL_HEADERS, then sp_executesql (FF FF 0A 00) and its 2 option bytes
        int at = BitConverter.ToInt32(payload, 0) + 6;
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        while (at < payload.Length)
        {
          string name = Encoding.Unicode.GetString(payload, at + 1, payload[at] * 2);
          at += 1 + payload[at] * 2 + 1;
          byte dataType = payload[at];
          object value;

          if (dataType == 0xE7)
          {
            // NVARCHAR: maxlen (2), collation (5), byte length (2, FFFF for NULL), UTF-16LE
            int length = BitConverter.ToUInt16(payload, at + 8);
            value = length == 0xFFFF ? null : Encoding.Unicode.GetString(payload, at + 10, length);
            at += 10 + (length == 0xFFFF ? 0 : length);
          }
          else if (dataType == 0x26)
          {
            // INTN: maxlen (1), length (1, 0 for NULL), little-endian integer
            int length = payload[at + 2];
            value = length == 0 ? null : (length == 8 ? BitConverter.ToInt64(payload, at + 3) : BitConverter.ToInt32(payload, at + 3));
            at += 3 + length;
          }
          else
          {
            // Only NVARCHAR and INTN parameters are read here, so a client sending any other type
            // gets an error that SQL Server would not raise.
            throw new NotSupportedException($"TDS data type 0x{dataType:X2}");
          }

          parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        using (SqliteConnection cn = new SqliteConnection($"Data Source={Path.Combine(folder, database)};Mode=ReadWrite;Pooling=False"))
        {
          cn.Open();
          SqliteCommand cmd = cn.CreateCommand();
          cmd.CommandText = ToSqlite((string)parameters[0].Value);

          // parameters[1] holds the @params declaration; the values follow it
          for (int i = 2; i < parameters.Count; i++)
          {
            cmd.Parameters.AddWithValue(parameters[i].Key, parameters[i].Value ?? DBNull.Value);
          }

          using (SqliteDataReader reader = cmd.ExecuteReader())
          {
            reply.WriteByte(0x81);
            reply.Write(BitConverter.GetBytes((ushort)reader.FieldCount));
            for (int i = 0; i < reader.FieldCount; i++)
            {
              // COLMETADATA per column: UserType 0, flags 0x0001 (nullable), NVARCHAR(4000), collation, name
              reply.Write(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0xE7, 0x40, 0x1F });
              reply.Write(Collation);
              WriteString(reply, reader.GetName(i), 1);
            }

            long rows = 0;
            while (reader.Read())
            {
              reply.WriteByte(0xD1);
              for (int i = 0; i < reader.FieldCount; i++)
              {
                if (reader.IsDBNull(i))
                {
                  reply.Write(new byte[] { 0xFF, 0xFF });
                }
                else
                {
                  WriteString(reply, Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture), 2, true);
                }
              }
              rows++;
            }

            WriteDone(reply, 0x0010, 0x00C1, rows);
          }
        }
      }
      catch (Exception ex) when (ex is SqliteException || ex is NotSupportedException)
      {
        // ERROR token (number 50000, state 1, class 16), then DONE with its error bit
        reply = new MemoryStream();
        MemoryStream error = new MemoryStream();
        // Every failure goes back as error 50000 with state 1 and class 16, whereas SQL Server
        // gives each error its own number and class.
        error.Write(new byte[] { 0x50, 0xC3, 0x00, 0x00, 0x01, 0x10 });
        WriteString(error, ex.Message, 2);
        WriteString(error, "SqlServer stand-in", 1);
        WriteString(error, "", 1);
        error.Write(BitConverter.GetBytes(1));
        reply.WriteByte(0xAA);
        reply.Write(BitConverter.GetBytes((ushort)error.Length));
        reply.Write(error.ToArray());
        WriteDone(reply, 0x0002, 0x00C1, 0);
      }

      return reply.ToArray();
    }

    // Rewrites the T-SQL forms that the control panel queries use into SQLite's
    private static string ToSqlite(string sql)
    {
      sql = Regex.Replace(sql, @"'[^']*'|\+", m => m.Value == "+" ? "||" : m.Value);

      Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)", RegexOptions.IgnoreCase);
      if (top.Success)
      {
        sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
      }

      Match select = Regex.Match(sql, @"^(\s*SELECT\s)(.*?)(\sFROM\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
      if (!select.Success)
      {
        return sql;
      }

      string list = select.Groups[2].Value;
      List<string> items = new List<string>();
      int depth = 0, start = 0;
      bool quoted = false;

      for (int i = 0; i < list.Length; i++)
      {
        if (list[i] == '\'') quoted = !quoted;
        else if (!quoted && list[i] == '(') depth++;
        else if (!quoted && list[i] == ')') depth--;
        else if (!quoted && depth == 0 && list[i] == ',')
        {
          items.Add(list.Substring(start, i - start));
          start = i + 1;
        }
      }
      items.Add(list.Substring(start));

      for (int i = 0; i < items.Count; i++)
      {
        items[i] = Regex.Replace(items[i], @"^(\s*)(\w+)\s*=\s*(.*?)(\s*)$", "$1$3 AS $2$4", RegexOptions.Singleline);
      }

      return select.Groups[1].Value + string.Join(",", items) + select.Groups[3].Value;
    }

    // Length in lengthBytes bytes, counting characters or, for a ROW's NVARCHAR, bytes; then UTF-16LE
    private static void WriteString(MemoryStream ms, string value, int lengthBytes, bool countBytes = false)
    {
      byte[] bytes = Encoding.Unicode.GetBytes(value);
      ms.Write(BitConverter.GetBytes(countBytes ? bytes.Length : value.Length), 0, lengthBytes);
      ms.Write(bytes);
    }

    private static void WriteDone(MemoryStream ms, ushort status, ushort command, long rows)
    {
      ms.WriteByte(0xFD);
      ms.Write(BitConverter.GetBytes(status));
      ms.Write(BitConverter.GetBytes(command));
      ms.Write(BitConverter.GetBytes(rows));
    }

    // A request: packets (8-byte big-endian header) up to the one whose status has bit 0x01
    private static byte[] ReadMessage(Stream stream, out byte type)
    {
      MemoryStream message = new MemoryStream();
      byte[] header = new byte[8];
      type = 0;

      do
      {
        if (stream.ReadAtLeast(header, 8, false) < 8)
        {
          return null;
        }
        type = header[0];
        byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(body);
        message.Write(body);
      }
      while ((header[1] & 0x01) == 0);

      return message.ToArray();
    }

    private static void Send(Stream stream, byte[] payload)
    {
      const int size = 4096 - 8;
      int at = 0;
      do
      {
        int length = Math.Min(size, payload.Length - at);
        bool last = at + length == payload.Length;
        stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0x00, 0x00, 0x01, 0x00 });
        stream.Write(payload, at, length);
        at += length;
      }
      while (at < payload.Length);
    }
  }
}
