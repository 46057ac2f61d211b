/*
 * Exercises WebRequestHelper's file logging and the ToWcfDate extension against a random folder
 * under the temp path. The tests fix the file layout: the first argument picks the suffix, true
 * giving .in.xml and false .out.xml. The action name is kept with its colon and slash dropped, so
 * "urn:Get/Data" becomes "_urnGetData". A null log path or a false fifth argument writes nothing.
 */
using System;
using System.IO;
using Xunit;

namespace IS.Platform.Smev.Common.Tests
{
    public class FileLogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose removes it afterwards.
        /// </summary>
        private readonly string logPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(logPath))
                Directory.Delete(logPath, true);
        }

        [Fact]
        public void SaveMessage_WritesIntoDatedFolder()
        {
            // SaveMessage returns the path of the file it wrote, which must hold the same text.
            var path = WebRequestHelper.SaveMessage(true, "<response/>", "urn:Get/Data", logPath);

            // The expected folder is today's local date as yyyy, MM and dd nested under the log
            // path.
            var folder = Path.Combine(logPath, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"));
            var file = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith("_urnGetData.in.xml", file);
            Assert.Equal("<response/>", File.ReadAllText(file));
            Assert.Equal("<response/>", File.ReadAllText(path));
        }

        [Fact]
        public void SaveMessage_WritesStraightIntoLogPath()
        {
            // With the two trailing flags set to true, the file lands directly in the log path
            // with no dated subfolders.
            WebRequestHelper.SaveMessage(false, "<request/>", "Send", logPath, true, true);

            var file = Assert.Single(Directory.GetFiles(logPath));
            Assert.EndsWith("_Send.out.xml", file);
        }

        [Fact]
        public void SaveErrorAndSaveXml_WriteIntoLogPath()
        {
            WebRequestHelper.SaveError("ошибка", logPath);
            WebRequestHelper.SaveXml("Query", "<q/>", logPath);

            Assert.Equal("ошибка", File.ReadAllText(Assert.Single(Directory.GetFiles(logPath, "*_ServiceError.txt"))));
            // The patterns fix the name endings: "_ServiceError.txt" for errors and a double
            // underscore before the name for SaveXml.
            Assert.Equal("<q/>", File.ReadAllText(Assert.Single(Directory.GetFiles(logPath, "*__Query.xml"))));
        }

        [Fact]
        public void NothingWrittenWithoutLogPathOrWhenSwitchedOff()
        {
            Assert.Null(WebRequestHelper.SaveMessage(true, "x", "name", null));
            Assert.Null(WebRequestHelper.SaveError("x", null));
            WebRequestHelper.SaveXml("name", "x", null);
            Assert.Null(WebRequestHelper.SaveMessage(true, "x", "name", logPath, false));
            // None of these calls may even create the log folder.
            Assert.False(Directory.Exists(logPath));
        }

        [Fact]
        public void ToWcfDate_GivesWcfJsonDate()
        {
            var date = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc);
            // The date is given in UTC, so 12:00 on 5 March 2024 is always 1709640000000 ms. The
            // offset part depends on the machine's local zone, hence any sign and four digits.
            Assert.Matches(@"^/Date\(1709640000000[+-]\d{4}\)/$", date.ToWcfDate().ToString());
            Assert.Matches(@"^/Date\(1709640000000[+-]\d{4}\)/$", ((DateTime?)date).ToWcfDate().ToString());
            // A null nullable date gives null rather than a WcfDate.
            Assert.Null(((DateTime?)null).ToWcfDate());
        }
    }
}
