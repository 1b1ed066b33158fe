// SQL Server stand-in: reads the parameters of an RPC request and turns each value into a PostgreSQL literal.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public class TdsReader
    {
        private readonly byte[] _data;

        public TdsReader(byte[] data, int position)
        {
            _data = data;
            Position = position;
        }

        public int Position { get; private set; }

        public class ParameterValue
        {
            public string Text { get; set; }
            public string Literal { get; set; }
        }

        public byte Byte()
        {
            return _data[Position++];
        }

        public ushort UInt16()
        {
            var value = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(Position));
            Position += 2;
            return value;
        }

        public string BVarChar()
        {
            var length = Byte();
            var value = Encoding.Unicode.GetString(_data, Position, length * 2);
            Position += length * 2;
            return value;
        }

        private byte[] Bytes(int count)
        {
            var value = _data.AsSpan(Position, count).ToArray();
            Position += count;
            return value;
        }

        public ParameterValue Value()
        {
            var type = Byte();
            switch (type)
            {
                case 0x30: return Integer(Bytes(1));
                case 0x32: return Bit(Bytes(1));
                case 0x34: return Integer(Bytes(2));
                case 0x38: return Integer(Bytes(4));
                case 0x7F: return Integer(Bytes(8));
                case 0x3E: return Float(Bytes(8));
                case 0x3D: return DateTimeValue(Bytes(8));
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                case 0x24:
                    {
                        Byte();
                        var value = Bytes(Byte());
                        if (value.Length == 0)
                            return Null();
                        return type == 0x26 ? Integer(value) : type == 0x68 ? Bit(value) : type == 0x6D ? Float(value) : type == 0x6F ? DateTimeValue(value) : Quoted(new Guid(value).ToString());
                    }
                case 0x6A:
                case 0x6C:
                    {
                        Byte();
                        Byte();
                        var scale = Byte();
                        var value = Bytes(Byte());
                        if (value.Length == 0)
                            return Null();
                        var magnitude = new BigInteger(value.AsSpan(1), true, false);
                        var number = decimal.Parse(magnitude.ToString(), CultureInfo.InvariantCulture) / (decimal)Math.Pow(10, scale);
                        return new ParameterValue { Literal = (value[0] == 0 ? -number : number).ToString(CultureInfo.InvariantCulture) };
                    }
                case 0x28:
                    {
                        var value = Bytes(Byte());
                        return value.Length == 0 ? Null() : Timestamp(Date(value, 0));
                    }
                case 0x2A:
                    {
                        var scale = Byte();
                        var value = Bytes(Byte());
                        if (value.Length == 0)
                            return Null();
                        var timeLength = value.Length - 3;
                        var units = new byte[8];
                        Array.Copy(value, units, timeLength);
                        var ticks = BitConverter.ToInt64(units) * (long)Math.Pow(10, 7 - scale);
                        return Timestamp(Date(value, timeLength).AddTicks(ticks));
                    }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    {
                        var maxLength = UInt16();
                        // The five collation bytes of character types are skipped and never used:
                        // non-Unicode text is decoded as Latin-1 below, where SQL Server decodes
                        // it with the code page of the sent collation.
                        if (type != 0xA5 && type != 0xAD)
                            Bytes(5);
                        byte[] value;
                        if (maxLength == 0xFFFF)
                        {
                            var total = BinaryPrimitives.ReadUInt64LittleEndian(_data.AsSpan(Position));
                            Position += 8;
                            if (total == ulong.MaxValue)
                                return Null();
                            var chunks = new MemoryStream();
                            int chunk;
                            while ((chunk = BinaryPrimitives.ReadInt32LittleEndian(_data.AsSpan(Position))) != 0)
                            {
                                Position += 4;
                                chunks.Write(Bytes(chunk));
                            }
                            Position += 4;
                            value = chunks.ToArray();
                        }
                        else
                        {
                            var length = UInt16();
                            if (length == 0xFFFF)
                                return Null();
                            value = Bytes(length);
                        }
                        if (type == 0xA5 || type == 0xAD)
                            return new ParameterValue { Literal = "'\\x" + Convert.ToHexString(value) + "'::bytea" };
                        return Quoted(type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(value) : Encoding.Latin1.GetString(value));
                    }
                case 0x63:
                case 0x23:
                case 0x22:
                    {
                        Bytes(type == 0x22 ? 4 : 9);
                        var length = BinaryPrimitives.ReadInt32LittleEndian(_data.AsSpan(Position));
                        Position += 4;
                        if (length < 0)
                            return Null();
                        var value = Bytes(length);
                        if (type == 0x22)
                            return new ParameterValue { Literal = "'\\x" + Convert.ToHexString(value) + "'::bytea" };
                        return Quoted(type == 0x63 ? Encoding.Unicode.GetString(value) : Encoding.Latin1.GetString(value));
                    }
                default:
                    // Types with no case here end the connection, since TdsSession closes it on
                    // InvalidDataException; these include fixed-length real, money and
                    // smalldatetime, moneyn, time and datetimeoffset, all of which SQL Server
                    // accepts as parameters.
                    throw new InvalidDataException("Unsupported parameter type 0x" + type.ToString("X2"));
            }
        }

        private static ParameterValue Null()
        {
            return new ParameterValue { Literal = "NULL" };
        }

        private static ParameterValue Integer(byte[] value)
        {
            long number = value.Length == 1 ? value[0] : value.Length == 2 ? BitConverter.ToInt16(value) : value.Length == 4 ? BitConverter.ToInt32(value) : BitConverter.ToInt64(value);
            return new ParameterValue { Literal = number.ToString(CultureInfo.InvariantCulture) };
        }

        private static ParameterValue Bit(byte[] value)
        {
            return new ParameterValue { Literal = value[0] != 0 ? "true" : "false" };
        }

        private static ParameterValue Float(byte[] value)
        {
            var number = value.Length == 4 ? BitConverter.ToSingle(value) : BitConverter.ToDouble(value);
            return new ParameterValue { Literal = number.ToString("R", CultureInfo.InvariantCulture) };
        }

        private static ParameterValue DateTimeValue(byte[] value)
        {
            var date = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(value));
            var time = value.Length == 8 ? BitConverter.ToUInt32(value, 4) * TimeSpan.TicksPerSecond / 300 : 0;
            return Timestamp(date.AddTicks(time));
        }

        private static DateTime Date(byte[] value, int at)
        {
            return new DateTime(1, 1, 1).AddDays(value[at] | (value[at + 1] << 8) | (value[at + 2] << 16));
        }

        private static ParameterValue Timestamp(DateTime value)
        {
            return new ParameterValue { Literal = "'" + value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "'::timestamp" };
        }

        private static ParameterValue Quoted(string value)
        {
            // NUL characters are stripped, since PostgreSQL text cannot hold them, so a string
            // containing one is stored shorter than SQL Server would store it.
            return new ParameterValue { Text = value, Literal = "'" + value.Replace("\0", "").Replace("'", "''") + "'" };
        }
    }
}
