/*
 * Round-trips data through ZipMethods. Files on disk or byte arrays with entry names are
 * compressed, and the result is read back with Extract, which maps entry names to streams, or with
 * Decompress, which returns the first entry's bytes. Each test gets its own temp folder, created
 * in the constructor and deleted in Dispose. The error test covers bytes that are not a zip, an
 * archive with a corrupted entry header, a missing input file and content without a matching name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace IS.Platform.Smev.Common.Tests
{
    public class ZipMethodsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ZipMethodsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static string Text(MemoryStream stream)
        {
            // Entries come back as MemoryStreams; ToArray reads all bytes regardless of the stream
            // position.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        [Fact]
        public void Compress_FilesToPath_ExtractsFromStream()
        {
            var zipPath = Path.Combine(folder, "out.zip");
            ZipMethods.Compress(new List<string> { WriteFile("a.xml", "<a/>"), WriteFile("b.txt", "бэ") }, zipPath);

            using (var stream = File.OpenRead(zipPath))
            {
                // Entries are keyed by bare file name, not the temp path the files were written
                // from.
                var entries = ZipMethods.Extract(stream);
                Assert.Equal(2, entries.Count);
                Assert.Equal("<a/>", Text(entries["a.xml"]));
                Assert.Equal("бэ", Text(entries["b.txt"]));
            }
        }

        [Fact]
        public void Compress_StatementGoesFirst_ExtractsFromBytes()
        {
            // The third argument is a statement file path; the "dir\" prefix on the attachment
            // name is dropped from its entry name.
            var zip = ZipMethods.Compress(new List<byte[]> { Encoding.UTF8.GetBytes("file") }, new List<string> { @"dir\file.pdf" },
                WriteFile("statement.xml", "<statement/>"));

            var entries = ZipMethods.Extract(zip);
            // The statement entry comes first, ahead of the byte-array entries.
            Assert.Equal(new[] { "statement.xml", "file.pdf" }, entries.Keys);
            Assert.Equal("<statement/>", Text(entries["statement.xml"]));
        }

        [Fact]
        public void Compress_UnicodeNames_DecompressReturnsFirstEntry()
        {
            // Cyrillic entry names with the extra true flag must survive the round trip as
            // written.
            var zip = ZipMethods.Compress(new List<byte[]> { Encoding.UTF8.GetBytes("первый"), new byte[] { 1 } },
                new List<string> { "заявление.txt", "второй.bin" }, true);

            Assert.Contains("заявление.txt", ZipMethods.Extract(zip).Keys);
            // Decompress returns the bytes of the first entry only.
            Assert.Equal("первый", Encoding.UTF8.GetString(ZipMethods.Decompress(zip)));
        }

        [Fact]
        public void BrokenArchive_Errors()
        {
            var broken = Encoding.UTF8.GetBytes("not a zip archive");
            Assert.Equal("Ошибка при разархивации данных.", Assert.Throws<ApplicationException>(() => ZipMethods.Extract(broken)).Message);
            // Assert.Throws needs the exact type, so Decompress must throw a plain Exception,
            // unlike Extract's ApplicationException.
            Assert.Equal("Ошибка при разархивации данных в байты.", Assert.Throws<Exception>(() => ZipMethods.Decompress(broken)).Message);

            var damaged = ZipMethods.Compress(new List<byte[]> { Encoding.UTF8.GetBytes("содержимое записи архива") }, new List<string> { "a.txt" });
            damaged[14] ^= 0xFF; // CRC-32 в локальном заголовке первой записи
            Assert.Throws<ApplicationException>(() => ZipMethods.Extract(damaged));

            // A missing source file and a byte list longer than the name list both raise
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => ZipMethods.Compress(new List<string> { Path.Combine(folder, "missing.txt") }, Path.Combine(folder, "x.zip")));
            Assert.Throws<ApplicationException>(() => ZipMethods.Compress(new List<byte[]> { new byte[1] }, new List<string>()));
        }
    }
}
