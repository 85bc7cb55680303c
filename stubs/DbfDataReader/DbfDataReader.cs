// Stand-in for the DbfDataReader NuGet package (not served on this machine): a small dBase III
// reader with only the members Shared's DbfConnectionService calls. Own code, written from its callers.
using System.Globalization;
using System.Text;

namespace DbfDataReader
{
    public class DbfDataReaderOptions
    {
        public Encoding Encoding { get; set; } = Encoding.ASCII;
    }

    /// <summary>
    /// The package's DbfDataReader is an ADO.NET DbDataReader; this one implements only IDisposable
    /// and the members shown, and it reads no memo file, so a memo field gives back the trimmed
    /// text stored in the record itself.
    /// </summary>
    public class DbfDataReader : IDisposable
    {
        private readonly record struct Field(string Name, char Type, int Length, int Decimals);

        private readonly FileStream _stream;
        private readonly Encoding _encoding;
        private readonly List<Field> _fields = new();
        private readonly int _recordCount;
        private readonly int _recordLength;
        private int _recordIndex;
        private object?[] _values = [];

        public DbfDataReader(string path, DbfDataReaderOptions options)
        {
            _encoding = options.Encoding;
            _stream = File.OpenRead(path);
            var header = ReadBytes(32);
            _recordCount = BitConverter.ToInt32(header, 4);
            int headerLength = BitConverter.ToUInt16(header, 8);
            _recordLength = BitConverter.ToUInt16(header, 10);
            // Field descriptors follow the header, 32 bytes each, up to the 0x0D terminator.
            while (_stream.Position + 32 <= headerLength)
            {
                var descriptor = ReadBytes(32);
                if (descriptor[0] == 0x0D) break;
                var name = Encoding.ASCII.GetString(descriptor, 0, 11).TrimEnd('\0', ' ');
                _fields.Add(new Field(name, (char)descriptor[11], descriptor[16], descriptor[17]));
            }
            _stream.Position = headerLength;
        }

        public int FieldCount => _fields.Count;

        public string GetName(int ordinal) => _fields[ordinal].Name;

        public bool Read()
        {
            while (_recordIndex < _recordCount)
            {
                _recordIndex++;
                var record = ReadBytes(_recordLength);
                if (record.Length < _recordLength || record[0] == 0x1A) return false;
                // '*' marks a deleted record.
                if (record[0] == (byte)'*') continue;
                _values = new object?[_fields.Count];
                var offset = 1;
                for (int i = 0; i < _fields.Count; i++)
                {
                    _values[i] = Parse(_fields[i], record, offset);
                    offset += _fields[i].Length;
                }
                return true;
            }
            return false;
        }

        public bool IsDBNull(int ordinal) => _values[ordinal] == null;

        public object GetValue(int ordinal) => _values[ordinal] ?? DBNull.Value;

        public void Dispose() => _stream.Dispose();

        private object? Parse(Field field, byte[] record, int offset)
        {
            var raw = _encoding.GetString(record, offset, field.Length).Trim();
            switch (field.Type)
            {
                case 'C':
                    return raw;
                case 'N':
                case 'F':
                    if (raw.Length == 0) return null;
                    if (field.Decimals == 0 && field.Type == 'N') return int.Parse(raw, CultureInfo.InvariantCulture);
                    return decimal.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
                case 'D':
                    return raw.Length == 0 ? null : DateTime.ParseExact(raw, "yyyyMMdd", CultureInfo.InvariantCulture);
                case 'L':
                    return raw.Length == 0 || raw == "?" ? null : "TtYy".Contains(raw[0]);
                default:
                    return raw;
            }
        }

        private byte[] ReadBytes(int count)
        {
            var buffer = new byte[count];
            var read = _stream.ReadAtLeast(buffer, count, throwOnEndOfStream: false);
            return read == count ? buffer : buffer[..read];
        }
    }
}
