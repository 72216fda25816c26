// Stand-in for SQL Server (not to be had on these machines): reading and writing the TDS data
// that the stand-in exchanges - typed RPC parameter values in, result sets out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class TdsReader
    {
        internal static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        private readonly byte[] data;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public int Position { get; set; }

        public byte Byte()
        {
            return data[Position++];
        }

        public byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public int UInt16()
        {
            int value = BitConverter.ToUInt16(data, Position);
            Position += 2;
            return value;
        }

        public int Int32()
        {
            int value = BitConverter.ToInt32(data, Position);
            Position += 4;
            return value;
        }

        public string Unicode(int characters)
        {
            return Encoding.Unicode.GetString(Bytes(characters * 2));
        }

        /// <summary>Reads a TYPE_INFO and the value after it; null for a NULL value.</summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0)
                            return null;
                        byte[] v = Bytes(length);
                        if (type == 0x68)
                            return v[0] != 0;
                        if (type == 0x6D)
                            return length == 4 ? (double)BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                        if (type == 0x6F)
                            return length == 4
                                ? SqlEpoch.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                : SqlEpoch.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
                        switch (length)
                        {
                            case 1: return v[0];
                            case 2: return BitConverter.ToInt16(v, 0);
                            case 4: return BitConverter.ToInt32(v, 0);
                            default: return BitConverter.ToInt64(v, 0);
                        }
                    }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        Byte();
                        Byte(); // precision
                        byte scale = Byte();
                        int length = Byte();
                        if (length == 0)
                            return null;
                        bool positive = Byte() == 1;
                        byte[] magnitude = Bytes(length - 1);
                        Array.Resize(ref magnitude, 16);
                        return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                    }
                case 0x2A: // DATETIME2N
                    {
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0)
                            return null;
                        byte[] v = Bytes(length);
                        byte[] time = new byte[8];
                        Buffer.BlockCopy(v, 0, time, 0, length - 3);
                        long ticks = BitConverter.ToInt64(time, 0) * (long)Math.Pow(10, 7 - scale);
                        int days = v[length - 3] | (v[length - 2] << 8) | (v[length - 1] << 16);
                        return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                    }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                    {
                        int maxLength = UInt16();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text)
                            Bytes(5); // collation
                        byte[] v = maxLength == 0xFFFF ? PartiallyLengthPrefixed() : ShortLengthPrefixed();
                        if (v == null || !text)
                            return v;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Encoding.GetEncoding(1252).GetString(v);
                    }
                // Any other parameter type, such as MONEY or UNIQUEIDENTIFIER, throws
                // NotSupportedException here, and Session.Run then ends the session; SQL Server
                // accepts those types.
                default:
                    throw new NotSupportedException(String.Format("parameter type 0x{0:X2}", type));
            }
        }

        private byte[] ShortLengthPrefixed()
        {
            int length = UInt16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] PartiallyLengthPrefixed()
        {
            long total = BitConverter.ToInt64(Bytes(8), 0);
            if (total == -1)
                return null;
            var value = new MemoryStream();
            int chunk;
            while ((chunk = Int32()) != 0)
                value.Write(Bytes(chunk), 0, chunk);
            return value.ToArray();
        }
    }

    internal class TdsWriter
    {
        private readonly MemoryStream data = new MemoryStream();

        public int Length { get { return (int)data.Length; } }

        public byte[] ToArray()
        {
            return data.ToArray();
        }

        public void Byte(byte value)
        {
            data.WriteByte(value);
        }

        public void Bytes(byte[] value)
        {
            data.Write(value, 0, value.Length);
        }

        public void UInt16(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void UInt16BigEndian(int value)
        {
            Byte((byte)(value >> 8));
            Byte((byte)value);
        }

        public void Int32(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void Int64(long value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>A B_VARCHAR: its length in characters in one byte, then UCS-2.</summary>
        public byte[] BVarChar(string value)
        {
            byte[] text = Encoding.Unicode.GetBytes(value);
            var bytes = new byte[text.Length + 1];
            bytes[0] = (byte)value.Length;
            Buffer.BlockCopy(text, 0, bytes, 1, text.Length);
            return bytes;
        }
    }

    /// <summary>
    /// Writes a SQLite result as COLMETADATA and ROW tokens. A column's SQL Server type comes from
    /// its declared type, else from its values; whole numbers that fit are int, as COUNT(*) is.
    /// </summary>
    internal static class ResultSet
    {
        private enum ColumnType { Int, BigInt, SmallInt, TinyInt, Bit, Float, Decimal, DateTime, NVarChar, VarBinary }

        public static long Write(TdsWriter w, SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }

            var types = new ColumnType[reader.FieldCount];
            var scales = new byte[reader.FieldCount];
            w.Byte(0x81);
            w.UInt16(reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Column types come from SQLite's declared type or from the values, not from a
                // real schema, so they can differ from what SQL Server reports; for example, a
                // column with no declared type whose values are all NULL goes out as NVARCHAR.
                types[i] = TypeOf(reader.GetDataTypeName(i), rows, i);
                foreach (object[] row in rows)
                {
                    if (types[i] == ColumnType.Decimal && !(row[i] is DBNull))
                        scales[i] = Math.Max(scales[i], (byte)((Decimal.GetBits(Convert.ToDecimal(row[i], CultureInfo.InvariantCulture))[3] >> 16) & 0xFF));
                }
                // Every column is sent as nullable with user type 0, where SQL Server sends each
                // column's own nullability and flags.
                w.Int32(0);    // user type
                w.UInt16(1);   // flags: nullable
                WriteTypeInfo(w, types[i], scales[i]);
                w.Bytes(w.BVarChar(reader.GetName(i)));
            }
            foreach (object[] row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                    WriteValue(w, types[i], scales[i], row[i]);
            }
            return rows.Count;
        }

        private static ColumnType TypeOf(string declared, List<object[]> rows, int column)
        {
            string d = (declared ?? "").ToUpperInvariant();
            if (d.Contains("BIGINT")) return ColumnType.BigInt;
            if (d.Contains("TINYINT")) return ColumnType.TinyInt;
            if (d.Contains("SMALLINT")) return ColumnType.SmallInt;
            if (d.Contains("INT")) return ColumnType.Int;
            if (d == "BIT") return ColumnType.Bit;
            if (d.Contains("DECIMAL") || d.Contains("NUMERIC") || d.Contains("MONEY")) return ColumnType.Decimal;
            if (d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUBLE")) return ColumnType.Float;
            if (d.Contains("DATE") || d.Contains("TIME")) return ColumnType.DateTime;
            if (d.Contains("BINARY") || d.Contains("BLOB") || d.Contains("IMAGE")) return ColumnType.VarBinary;
            if (d.Length > 0) return ColumnType.NVarChar;

            ColumnType type = ColumnType.NVarChar;
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value is long || value is int)
                {
                    long n = Convert.ToInt64(value);
                    if (n < int.MinValue || n > int.MaxValue) return ColumnType.BigInt;
                    type = ColumnType.Int;
                }
                else if (value is double) return ColumnType.Float;
                else if (value is decimal) return ColumnType.Decimal;
                else if (value is byte[]) return ColumnType.VarBinary;
                else if (value is string) return ColumnType.NVarChar;
            }
            return type;
        }

        private static void WriteTypeInfo(TdsWriter w, ColumnType type, byte scale)
        {
            switch (type)
            {
                case ColumnType.Int: w.Byte(0x26); w.Byte(4); break;
                case ColumnType.BigInt: w.Byte(0x26); w.Byte(8); break;
                case ColumnType.SmallInt: w.Byte(0x26); w.Byte(2); break;
                case ColumnType.TinyInt: w.Byte(0x26); w.Byte(1); break;
                case ColumnType.Bit: w.Byte(0x68); w.Byte(1); break;
                case ColumnType.Float: w.Byte(0x6D); w.Byte(8); break;
                // Decimal columns are always declared with precision 38 and the largest scale
                // found among the column's values, where SQL Server sends the column's declared
                // precision and scale.
                case ColumnType.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte(scale); break;
                // Every date or time column goes out as an 8-byte DATETIME, in 1/300-second steps,
                // where SQL Server sends DATE, TIME or DATETIME2 columns in their own types and
                // precision.
                case ColumnType.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case ColumnType.VarBinary: w.Byte(0xA5); w.UInt16(8000); break;
                // Every other column, VARCHAR included, goes out as NVARCHAR with a maximum of
                // 8000 bytes and one fixed collation, where SQL Server sends each column's own
                // type, length and collation.
                default: w.Byte(0xE7); w.UInt16(8000); w.Bytes(Session.Collation); break;
            }
        }

        private static void WriteValue(TdsWriter w, ColumnType type, byte scale, object value)
        {
            bool isNull = value == null || value is DBNull;
            IFormatProvider invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case ColumnType.NVarChar:
                case ColumnType.VarBinary:
                    if (isNull)
                    {
                        w.UInt16(0xFFFF);
                        return;
                    }
                    byte[] bytes = type == ColumnType.VarBinary ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
                    w.UInt16(bytes.Length);
                    w.Bytes(bytes);
                    return;
            }
            if (isNull)
            {
                w.Byte(0);
                return;
            }
            switch (type)
            {
                case ColumnType.Int: w.Byte(4); w.Int32(Convert.ToInt32(value, invariant)); break;
                case ColumnType.BigInt: w.Byte(8); w.Int64(Convert.ToInt64(value, invariant)); break;
                case ColumnType.SmallInt: w.Byte(2); w.UInt16(Convert.ToInt16(value, invariant)); break;
                case ColumnType.TinyInt: w.Byte(1); w.Byte(Convert.ToByte(value, invariant)); break;
                case ColumnType.Bit: w.Byte(1); w.Byte((byte)(Convert.ToBoolean(value, invariant) ? 1 : 0)); break;
                case ColumnType.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, invariant))); break;
                case ColumnType.Decimal:
                    {
                        decimal d = Convert.ToDecimal(value, invariant);
                        decimal scaled = Decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, scale));
                        int[] bits = Decimal.GetBits(scaled);
                        w.Byte(17);
                        w.Byte((byte)(d < 0 ? 0 : 1));
                        w.Int32(bits[0]);
                        w.Int32(bits[1]);
                        w.Int32(bits[2]);
                        w.Int32(0);
                        break;
                    }
                case ColumnType.DateTime:
                    {
                        DateTime t = value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value, invariant), invariant);
                        w.Byte(8);
                        w.Int32((t.Date - TdsReader.SqlEpoch).Days);
                        w.Int32((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    }
            }
        }
    }
}
