/*
 * Packs files into zip archives and unpacks them with SharpZipLib, keeping all data in memory
 * except where a file path is given. Extract reads each entry of an archive into its own
 * MemoryStream, keyed by entry name. Decompress builds on Extract and returns only the first
 * entry's bytes. The Compress overloads write each input as one entry named by its bare file name,
 * copying through a fixed buffer, and either write the archive to a file or return its bytes. Each
 * public method wraps a failure in an exception with its own message.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IS.Platform.Smev.Common
{
    public static class ZipMethods
    {
        /// <summary>
        /// Метод распаковывает zip-архив.
        /// </summary>
        /// <param name="zipStream">Исходный архив.</param>      
        public static Dictionary<string, MemoryStream> Extract(Stream zipStream)
        {
            try
            {
                // ZipFile reads the archive's central directory from zipStream, so the stream must
                // be seekable; the byte-array overload supplies a MemoryStream, which is.
                var zf = new ZipFile(zipStream);
                // TestArchive answers false for a damaged archive, which is rejected before any
                // entry is read.
                if (!zf.TestArchive(true))
                    throw new ApplicationException("Архив повреждён.");

                // Keyed by entry name. Two entries with the same name make Add throw, which ends
                // the whole extraction with the wrapping error.
                var streams = new Dictionary<string, MemoryStream>();

                // Перебираем все файлы в архиве, читаем и сохраняем потоки       
                foreach (ZipEntry zipEntry in zf)
                {
                    var name = zipEntry.Name;
                    var buffer = new byte[4096];
                    // Each entry gets its own stream, which is left positioned at its end after
                    // copying; a reader must rewind it first, as Decompress does.
                    var ms = new MemoryStream();
                    // The stream is registered before copying so that a failed copy can remove its
                    // key again before the error is rethrown.
                    streams.Add(name, ms);
                    try
                    {
                        StreamUtils.Copy(zf.GetInputStream(zipEntry), ms, buffer);
                    }
                    catch
                    {
                        streams.Remove(name);
                        throw;
                    }
                }
                return streams;
            }
            catch (Exception ex)
            {
                // The thrown ApplicationException holds the cause, and no partly filled dictionary
                // is returned.
                throw new ApplicationException("Ошибка при разархивации данных.", ex);
            }
        }

        /// <summary>
        /// Метод распаковывает zip-архив.
        /// </summary>
        /// <param name="zip">Исходный архив.</param>      
        public static Dictionary<string, MemoryStream> Extract(byte[] zip)
        {
            // Only the archive stream is disposed here; the returned MemoryStreams are separate
            // objects and stay usable.
            using (var stream = new MemoryStream(zip))
            {
                return Extract(stream);
            }
        }

        /// <summary>
        /// Упаковывает файлы в zip архив по указанному пути.
        /// </summary>
        /// <param name="zipFileList">Полные пути к файлам для упаковки.</param>
        /// <param name="zipPath">Полный путь к создаваемому архиву.</param>
        public static void Compress(List<string> zipFileList, string zipPath)
        {
            try
            {
                // File.Create replaces any existing file at zipPath.
                using (var fileStream = File.Create(zipPath))
                {
                    using (var zipStream = new ZipOutputStream(fileStream))
                    {
                        byte[] content = new byte[4096];
                        foreach (var file in zipFileList)
                        {
                            Stream stream = File.OpenRead(file);
                            // Only the file name becomes the entry name, so the archive is flat
                            // and folder structure is lost.
                            var entry = new ZipEntry(Path.GetFileName(file));
                            entry.Size = stream.Length;

                            // PutNextEntry closes the previous entry before opening this one,
                            // which is why CloseEntry is called only once, after the loop.
                            zipStream.PutNextEntry(entry);

                            int count = stream.Read(content, 0, content.Length);

                            while (count > 0)
                            {
                                zipStream.Write(content, 0, count);
                                count = stream.Read(content, 0, content.Length);
                            }

                            stream.Close();
                        }
                        zipStream.CloseEntry();

                        // With IsStreamOwner set to true, Close also closes the underlying stream.
                        // The enclosing using blocks then dispose streams that are already closed,
                        // which is allowed.
                        zipStream.IsStreamOwner = true;
                        zipStream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при архивации данных.", ex);
            }
        }

        /// <summary>
        /// Метод архивации. Добавляются файлы и заявление.
        /// </summary>
        /// <param name="files">Файлы для архивации.</param>
        /// <param name="fileNames">Наименования файлов.</param>
        /// <param name="statementFileName">Заявление.</param>
        public static byte[] Compress(List<byte[]> files, List<string> fileNames, string statementFileName)
        {
            try
            {
                using (var zipStream = new MemoryStream())
                {
                    using (var compressOutputStream = new ZipOutputStream(zipStream))
                    {
                        // 0x80000 is a 524,288-byte (512 KiB) copy buffer, reused for every entry.
                        byte[] content = new byte[0x80000];

                        // i = -1. Сохранение данных первее в архив.
                        for (int i = -1; i < files.Count; i++)
                        {
                            Stream stream = null;
                            // At i = -1 the statement is read from disk by its path. From 0 on,
                            // entries come from files, so fileNames must hold at least files.Count
                            // names.
                            if (i == -1)
                            {
                                stream = File.OpenRead(statementFileName);
                            }
                            else
                            {
                                stream = new MemoryStream(files[i]);
                            }
                            var entry = new ZipEntry(Path.GetFileName(i == -1 ? statementFileName : fileNames[i]));
                            entry.Size = stream.Length;

                            compressOutputStream.PutNextEntry(entry);

                            int count = stream.Read(content, 0, content.Length);

                            while (count > 0)
                            {
                                compressOutputStream.Write(content, 0, count);
                                count = stream.Read(content, 0, content.Length);
                            }

                            stream.Close();
                        }
                        compressOutputStream.CloseEntry();

                        compressOutputStream.IsStreamOwner = true;
                        compressOutputStream.Close();
                    }
                    // ToArray still works on a MemoryStream after the Close above and returns the
                    // whole finished archive.
                    return zipStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при архивации файлов и заявления.", ex);
            }
        }

        /// <summary>
        /// Метод архивации. Добавляются файлы.
        /// </summary>
        /// <param name="files">Файлы для архивации.</param>
        /// <param name="fileNames">Наименования файлов.</param>
        public static byte[] Compress(List<byte[]> files, List<string> fileNames, bool isUnicodeText = false)
        {
            try
            {
                using (var zipStream = new MemoryStream())
                {
                    using (var compressOutputStream = new ZipOutputStream(zipStream))
                    {
                        byte[] content = new byte[0x80000];
                        // An empty files list gives an archive with no entries. fileNames is
                        // indexed together with files and must be at least as long.
                        for (int i = 0; i < files.Count; i++)
                        {
                            Stream stream = new MemoryStream(files[i]);
                            var entry = new ZipEntry(Path.GetFileName(fileNames[i]));
                            // IsUnicodeText marks the entry name as UTF-8 in the archive; when
                            // false, SharpZipLib writes the name in its default code page.
                            entry.IsUnicodeText = isUnicodeText;
                            entry.Size = stream.Length;

                            compressOutputStream.PutNextEntry(entry);

                            int count = stream.Read(content, 0, content.Length);

                            while (count > 0)
                            {
                                compressOutputStream.Write(content, 0, count);
                                count = stream.Read(content, 0, content.Length);
                            }

                            stream.Close();
                        }
                        compressOutputStream.CloseEntry();

                        compressOutputStream.IsStreamOwner = true;
                        compressOutputStream.Close();

                    }
                    return zipStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при архивации файлов.", ex);
            }
        }

        /// <summary>
        /// Метод разархивации.
        /// </summary>
        /// <param name="data">данные для разархивации.</param>
        public static byte[] Decompress(byte[] data)
        {
            try
            {
                using (var zipStream = new MemoryStream(data))
                {
                    var dic = Extract(zipStream);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        byte[] content = new byte[4096];
                        int count = 0;
                        // Only the first value, in the dictionary's enumeration order, is
                        // returned. An archive with no entries makes ElementAt throw, and the
                        // catch below wraps that error.
                        var stream = dic.Values.ElementAt(0);
                        // Rewinds because Extract leaves each stream at its end after copying.
                        stream.Position = 0;
                        while ((count = stream.Read(content, 0, content.Length)) > 0)
                        {
                            ms.Write(content, 0, count);
                        }
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // This method wraps failures in a plain Exception rather than
                // ApplicationException, so handlers that catch only ApplicationException miss it.
                // An error from Extract arrives nested two levels deep.
                throw new Exception("Ошибка при разархивации данных в байты.", ex);
            }
        }
    }
}
