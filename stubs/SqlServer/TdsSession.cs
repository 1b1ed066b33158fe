// SQL Server stand-in: one TDS connection, answered from its own PostgreSQL connection.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    public class TdsSession
    {
        private static readonly byte[] _collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _postgresHost;
        private NpgsqlConnection _postgres;
        private int _packetSize = 4096;
        private long _transactionId;

        public TdsSession(TcpClient client, string postgresHost)
        {
            _client = client;
            _stream = client.GetStream();
            _postgresHost = postgresHost;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var message = ReadMessage(out var type, out var status);
                    if (message == null)
                        break;
                    // On a reset-connection request only an open transaction is rolled back, with
                    // no reply of its own; SQL Server's reset also clears session state such as
                    // temporary tables and SET options.
                    if ((status & 0x08) != 0 && _postgres != null && _transactionId != 0)
                        EndTransaction(10, "ROLLBACK");
                    switch (type)
                    {
                        // The client's PRELOGIN options are never read, so every client gets the
                        // same answer, with encryption not supported and MARS off.
                        case 0x12: Prelogin(); break;
                        case 0x10: Login(message); break;
                        case 0x01: Execute(Encoding.Unicode.GetString(message, SkipHeaders(message), message.Length - SkipHeaders(message)), null, false); break;
                        case 0x03: Rpc(message); break;
                        case 0x0E: TransactionRequest(message); break;
                        // An attention is acknowledged with a DONE carrying the attention flag but
                        // cancels nothing, as each request is answered in full before the next
                        // message is read.
                        case 0x06: Send(Done(0xFD, 0x20, 0, 0)); break;
                        default: throw new InvalidDataException("Unsupported TDS message type " + type);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is SocketException)
            {
                Console.WriteLine("Connection closed: {0}", ex.Message);
            }
            finally
            {
                _postgres?.Dispose();
                _client.Dispose();
            }
        }

        #region Messages

        private byte[] ReadMessage(out byte type, out byte status)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            status = 0;
            byte first = 0;
            do
            {
                if (!ReadExactly(header))
                    return null;
                type = header[0];
                status = header[1];
                if (message.Length == 0)
                    first = status;
                var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!ReadExactly(body))
                    return null;
                message.Write(body);
            }
            while ((status & 0x01) == 0);
            status = first;
            return message.ToArray();
        }

        private bool ReadExactly(byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = _stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            var max = _packetSize - 8;
            var offset = 0;
            byte packetId = 1;
            do
            {
                var size = Math.Min(max, payload.Length - offset);
                var packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size >= payload.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, size);
                _stream.Write(packet);
                offset += size;
            }
            while (offset < payload.Length);
        }

        private static int SkipHeaders(byte[] message)
        {
            return BinaryPrimitives.ReadInt32LittleEndian(message);
        }

        #endregion

        #region Login

        private void Prelogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            var data = new byte[] { 0x0B, 0x00, 0x0C, 0x38, 0x00, 0x00, 0x02, 0x00, 0x00 };
            var lengths = new[] { 6, 1, 1, 0, 1 };
            var w = new MemoryStream();
            var offset = lengths.Length * 5 + 1;
            for (var i = 0; i < lengths.Length; i++)
            {
                w.WriteByte((byte)i);
                w.WriteByte((byte)(offset >> 8));
                w.WriteByte((byte)offset);
                w.WriteByte(0);
                w.WriteByte((byte)lengths[i]);
                offset += lengths[i];
            }
            w.WriteByte(0xFF);
            w.Write(data);
            Send(w.ToArray());
        }

        private void Login(byte[] message)
        {
            string Field(int at)
            {
                var offset = BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(at));
                var length = BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(at + 2));
                return Encoding.Unicode.GetString(message, offset, length * 2);
            }

            _packetSize = Math.Max(512, BinaryPrimitives.ReadInt32LittleEndian(message.AsSpan(8)));
            var user = Field(40);
            var passwordBytes = Encoding.Unicode.GetBytes(Field(44));
            for (var i = 0; i < passwordBytes.Length; i++)
            {
                var b = passwordBytes[i] ^ 0xA5;
                passwordBytes[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            var database = Field(68);
            var w = new TokenWriter();
            try
            {
                _postgres = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
                {
                    Host = _postgresHost,
                    Username = user,
                    Password = Encoding.Unicode.GetString(passwordBytes),
                    Database = database,
                    Timezone = TimeZoneInfo.Local.Id,
                    Pooling = false
                }.ConnectionString);
                _postgres.Open();
            }
            catch (Exception ex)
            {
                // Login failure is sent as error 18456 through TokenWriter.Error, which always
                // uses class 16 and state 1, where SQL Server uses class 14; the text also carries
                // the PostgreSQL reason.
                w.Error(18456, "Login failed for user '" + user + "': " + ex.Message);
                w.Write(Done(0xFD, 0x02, 0, 0));
                Send(w.ToArray());
                return;
            }

            w.EnvChange(1, BVarChar(database), BVarChar("master"));
            w.EnvChange(7, BVarByte(_collation), BVarByte(Array.Empty<byte>()));
            w.EnvChange(4, BVarChar(_packetSize.ToString()), BVarChar("4096"));
            var ack = new MemoryStream();
            ack.WriteByte(0x01);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Write(BVarChar("Microsoft SQL Server"));
            ack.Write(new byte[] { 0x0B, 0x00, 0x0C, 0x38 });
            w.Token(0xAD, ack.ToArray());
            w.Write(Done(0xFD, 0, 0, 0));
            Send(w.ToArray());
        }

        #endregion

        #region Requests

        private void TransactionRequest(byte[] message)
        {
            var at = SkipHeaders(message);
            var request = BinaryPrimitives.ReadUInt16LittleEndian(message.AsSpan(at));
            var w = new TokenWriter();
            if (request == 5)
            {
                new NpgsqlCommand("BEGIN", _postgres).ExecuteNonQuery();
                _transactionId = DateTime.UtcNow.Ticks;
                w.EnvChange(8, BVarByte(BitConverter.GetBytes(_transactionId)), BVarByte(Array.Empty<byte>()));
                w.Write(Done(0xFD, 0, 0, 0));
                Send(w.ToArray());
            }
            else
            {
                // Every request other than begin (5) and commit (7) runs ROLLBACK, including
                // save-point and DTC requests, which SQL Server handles on their own; a rollback
                // to a named save point here undoes the whole transaction.
                EndTransaction(request == 7 ? (byte)9 : (byte)10, request == 7 ? "COMMIT" : "ROLLBACK", true);
            }
        }

        private void EndTransaction(byte envChange, string statement, bool answer = false)
        {
            var w = new TokenWriter();
            try
            {
                new NpgsqlCommand(statement, _postgres).ExecuteNonQuery();
                w.EnvChange(envChange, BVarByte(Array.Empty<byte>()), BVarByte(BitConverter.GetBytes(_transactionId)));
                w.Write(Done(0xFD, 0, 0, 0));
            }
            catch (PostgresException ex)
            {
                w.Error(50000, ex.MessageText);
                w.Write(Done(0xFD, 0x02, 0, 0));
            }
            _transactionId = 0;
            if (answer)
                Send(w.ToArray());
        }

        private void Rpc(byte[] message)
        {
            var r = new TdsReader(message, SkipHeaders(message));
            var nameLength = r.UInt16();
            // Only the sp_executesql procedure id is accepted; calls by procedure name or with
            // other ids, such as sp_prepexec, end the connection.
            if (nameLength != 0xFFFF || r.UInt16() != 10)
                throw new InvalidDataException("Only sp_executesql is supported");
            r.UInt16();
            string sql = null;
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var index = 0;
            while (r.Position < message.Length)
            {
                var name = r.BVarChar();
                // The parameter status byte is ignored, so output parameters never get a value
                // back as SQL Server would return one.
                r.Byte();
                var value = r.Value();
                if (index == 0)
                    sql = value.Text;
                else if (index > 1)
                    parameters[name.TrimStart('@')] = value.Literal;
                index++;
            }
            Execute(sql, parameters, true);
        }

        private void Execute(string sql, Dictionary<string, string> parameters, bool rpc)
        {
            var w = new TokenWriter();
            var statements = TSql.Rewrite(sql, parameters ?? new Dictionary<string, string>(), out var names);
            var failed = false;
            foreach (var statement in statements)
            {
                Console.WriteLine("SQL: {0}", statement);
                try
                {
                    using (var command = new NpgsqlCommand(statement, _postgres))
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            var columns = ResultColumns(reader, names);
                            w.ColumnMetadata(columns);
                            long rows = 0;
                            while (reader.Read())
                            {
                                w.Row(columns, reader);
                                rows++;
                            }
                            w.Write(Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, rows));
                        }
                        else
                        {
                            reader.Close();
                            var count = reader.RecordsAffected;
                            w.Write(Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(count >= 0 ? 0x11 : 0x01), 0xC3, Math.Max(count, 0)));
                        }
                    }
                }
                catch (PostgresException ex)
                {
                    Console.WriteLine("Error: {0}", ex.Message);
                    // Every PostgreSQL error is reported as number 50000, so clients that test SQL
                    // Server numbers, such as 2627 for a duplicate key, never match them.
                    w.Error(50000, ex.MessageText);
                    failed = true;
                    break;
                }
            }
            if (rpc)
            {
                w.Token(0x79, BitConverter.GetBytes(failed ? 1 : 0), false);
                w.Write(Done(0xFE, (ushort)(failed ? 0x02 : 0), 0xE0, 0));
            }
            else
            {
                w.Write(Done(0xFD, (ushort)(failed ? 0x02 : 0), 0xC1, 0));
            }
            Send(w.ToArray());
        }

        private static List<ResultColumn> ResultColumns(NpgsqlDataReader reader, Dictionary<string, string> names)
        {
            var schema = reader.GetColumnSchema();
            var columns = new List<ResultColumn>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                columns.Add(new ResultColumn
                {
                    Name = names.TryGetValue(name, out var original) ? original : name,
                    Type = reader.GetFieldType(i),
                    Scale = schema[i].NumericScale ?? 6
                });
            }
            return columns;
        }

        #endregion

        #region Tokens

        private static byte[] Done(byte token, ushort status, ushort command, long rows)
        {
            var done = new byte[13];
            done[0] = token;
            BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(1), status);
            BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(3), command);
            BinaryPrimitives.WriteInt64LittleEndian(done.AsSpan(5), rows);
            return done;
        }

        private static byte[] BVarChar(string value)
        {
            var bytes = Encoding.Unicode.GetBytes(value);
            return new[] { (byte)value.Length }.Concat(bytes).ToArray();
        }

        private static byte[] BVarByte(byte[] value)
        {
            return new[] { (byte)value.Length }.Concat(value).ToArray();
        }

        public class ResultColumn
        {
            public string Name { get; set; }
            public Type Type { get; set; }
            public int Scale { get; set; }
        }

        private class TokenWriter
        {
            private readonly MemoryStream _buffer = new MemoryStream();

            public void Write(byte[] bytes)
            {
                _buffer.Write(bytes);
            }

            public void Token(byte token, byte[] data, bool withLength = true)
            {
                _buffer.WriteByte(token);
                if (withLength)
                    Write(BitConverter.GetBytes((ushort)data.Length));
                Write(data);
            }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());
            }

            public void Error(int number, string text)
            {
                var data = new MemoryStream();
                data.Write(BitConverter.GetBytes(number));
                data.WriteByte(1);
                data.WriteByte(16);
                data.Write(BitConverter.GetBytes((ushort)text.Length));
                data.Write(Encoding.Unicode.GetBytes(text));
                data.Write(BVarChar("SqlServerStandIn"));
                data.WriteByte(0);
                data.Write(BitConverter.GetBytes(1));
                Token(0xAA, data.ToArray());
            }

            public void ColumnMetadata(List<ResultColumn> columns)
            {
                _buffer.WriteByte(0x81);
                Write(BitConverter.GetBytes((ushort)columns.Count));
                foreach (var column in columns)
                {
                    // Every column is described with user type 0 and only the nullable flag set,
                    // so identity and computed flags are never sent.
                    Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
                    var t = column.Type;
                    if (t == typeof(long) || t == typeof(int) || t == typeof(short))
                        Write(new byte[] { 0x26, (byte)(t == typeof(long) ? 8 : t == typeof(int) ? 4 : 2) });
                    else if (t == typeof(bool))
                        Write(new byte[] { 0x68, 1 });
                    else if (t == typeof(decimal))
                        Write(new byte[] { 0x6A, 17, 38, (byte)column.Scale });
                    else if (t == typeof(double) || t == typeof(float))
                        Write(new byte[] { 0x6D, (byte)(t == typeof(double) ? 8 : 4) });
                    else if (t == typeof(DateTime))
                        Write(new byte[] { 0x6F, 8 });
                    else
                    {
                        // Any other type, including binary and uniqueidentifier columns, is sent
                        // as nvarchar(max) text rather than as its SQL Server type.
                        Write(new byte[] { 0xE7, 0xFF, 0xFF });
                        Write(_collation);
                    }
                    Write(BVarChar(column.Name));
                }
            }

            public void Row(List<ResultColumn> columns, NpgsqlDataReader reader)
            {
                _buffer.WriteByte(0xD1);
                for (var i = 0; i < columns.Count; i++)
                {
                    var t = columns[i].Type;
                    var isNull = reader.IsDBNull(i);
                    if (t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(bool) || t == typeof(double) || t == typeof(float) || t == typeof(decimal) || t == typeof(DateTime))
                    {
                        if (isNull)
                        {
                            _buffer.WriteByte(0);
                            continue;
                        }
                    }
                    if (t == typeof(long))
                        WithLength(BitConverter.GetBytes(reader.GetInt64(i)));
                    else if (t == typeof(int))
                        WithLength(BitConverter.GetBytes(reader.GetInt32(i)));
                    else if (t == typeof(short))
                        WithLength(BitConverter.GetBytes(reader.GetInt16(i)));
                    else if (t == typeof(bool))
                        WithLength(new[] { (byte)(reader.GetBoolean(i) ? 1 : 0) });
                    else if (t == typeof(double))
                        WithLength(BitConverter.GetBytes(reader.GetDouble(i)));
                    else if (t == typeof(float))
                        WithLength(BitConverter.GetBytes(reader.GetFloat(i)));
                    else if (t == typeof(decimal))
                        WithLength(DecimalValue(reader.GetDecimal(i), columns[i].Scale));
                    else if (t == typeof(DateTime))
                        WithLength(DateTimeValue(reader.GetDateTime(i)));
                    else if (isNull)
                        Write(BitConverter.GetBytes(ulong.MaxValue));
                    else
                    {
                        var value = reader.GetValue(i);
                        var text = value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                        var bytes = Encoding.Unicode.GetBytes(text);
                        Write(BitConverter.GetBytes((ulong)bytes.Length));
                        if (bytes.Length > 0)
                        {
                            Write(BitConverter.GetBytes(bytes.Length));
                            Write(bytes);
                        }
                        Write(BitConverter.GetBytes(0));
                    }
                }
            }

            private void WithLength(byte[] value)
            {
                _buffer.WriteByte((byte)value.Length);
                Write(value);
            }

            private static byte[] DecimalValue(decimal value, int scale)
            {
                var scaled = new BigInteger(Math.Round(Math.Abs(value) * (decimal)Math.Pow(10, scale)));
                var bytes = new byte[17];
                bytes[0] = (byte)(value < 0 ? 0 : 1);
                scaled.ToByteArray(true, false).CopyTo(bytes, 1);
                return bytes;
            }

            private static byte[] DateTimeValue(DateTime value)
            {
                if (value.Kind == DateTimeKind.Utc)
                    value = value.ToLocalTime();
                var days = (int)(value.Date - new DateTime(1900, 1, 1)).TotalDays;
                var ticks = (uint)Math.Min(Math.Round(value.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond), 300.0 * 86400 - 1);
                return BitConverter.GetBytes(days).Concat(BitConverter.GetBytes(ticks)).ToArray();
            }

            public byte[] ToArray()
            {
                return _buffer.ToArray();
            }
        }

        #endregion
    }
}
