/*
 * Writes a dBase III table: a 32-byte header, one 32-byte descriptor per field, a 0x0D terminator,
 * then fixed-width records each led by a space for "not deleted", and a closing 0x1A. Code page
 * 852 needs the code-pages provider, which StagingContext's constructor registers.
 */
using System.Globalization;
using System.Text;

namespace SyvaNix.Tests.Support;

/// <summary>
/// Writes small dBase III files for the DBF import tests: C fields in code page 852, N fields
/// right-aligned.
/// </summary>
internal static class DbfFile
{
    public record Field(string Name, char Type, byte Length, byte Decimals = 0);

    public static void Write(string path, Field[] fields, params object?[][] rows)
    {
        var encoding = Encoding.GetEncoding(852);
        using var writer = new BinaryWriter(File.Create(path));
        // One flag byte plus each field's width, so fields of 10 and 5 give 16; the header length
        // written below is then 32 + 64 + 1 = 97.
        var recordLength = (ushort)(1 + fields.Sum(f => f.Length));
        writer.Write((byte)0x03);
        writer.Write(new byte[] { 124, 1, 1 });
        writer.Write(rows.Length);
        writer.Write((ushort)(32 + 32 * fields.Length + 1));
        writer.Write(recordLength);
        writer.Write(new byte[20]);
        foreach (var field in fields)
        {
            var name = new byte[11];
            // A name longer than 11 bytes makes CopyTo throw.
            Encoding.ASCII.GetBytes(field.Name).CopyTo(name, 0);
            writer.Write(name);
            writer.Write((byte)field.Type);
            writer.Write(new byte[4]);
            writer.Write(field.Length);
            writer.Write(field.Decimals);
            writer.Write(new byte[14]);
        }
        writer.Write((byte)0x0D);
        foreach (var row in rows)
        {
            writer.Write((byte)' ');
            for (int i = 0; i < fields.Length; i++)
            {
                var text = Convert.ToString(row[i], CultureInfo.InvariantCulture) ?? string.Empty;
                // Null becomes spaces, and a wider value is cut to Length characters, which stays
                // byte-exact because 852 is single-byte.
                text = fields[i].Type == 'C' ? text.PadRight(fields[i].Length) : text.PadLeft(fields[i].Length);
                writer.Write(encoding.GetBytes(text[..fields[i].Length]));
            }
        }
        writer.Write((byte)0x1A);
    }
}
