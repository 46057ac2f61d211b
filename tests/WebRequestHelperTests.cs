/*
 * Runs WebRequestHelper's SOAP, MTOM and JSON senders against local TestServer instances. The
 * logging SendRequest variants also write request and response files under a temp log folder. For
 * those, the tests read the files back, take the id from the file name and query a PostgreSQL
 * smev_log row by that id. Connection settings come from environment variables, so the logging
 * tests need a reachable database. The tests also check parameter validation, the error texts for
 * a SOAP fault, for a timeout and for a refused connection, and the exact bytes of an MTOM
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Npgsql;
using Xunit;

namespace IS.Platform.Smev.Common.Tests
{
    public class WebRequestHelperTests : IDisposable
    {
        // Сервер, база, логин и пароль лога СМЭВ задаёт .ci/run.
        private static readonly string server = Environment.GetEnvironmentVariable("SMEV_DB_SERVER");
        private static readonly string database = Environment.GetEnvironmentVariable("SMEV_DB_NAME");
        private static readonly string login = Environment.GetEnvironmentVariable("SMEV_DB_LOGIN");
        private static readonly string password = Environment.GetEnvironmentVariable("SMEV_DB_PASSWORD");

        private const string Fault = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault>" +
            "<faultcode>s:Client</faultcode><faultstring>Неверный запрос</faultstring></s:Fault></s:Body></s:Envelope>";

        /// <summary>
        /// A random folder per test instance, so parallel tests never share log files; Dispose
        /// deletes it.
        /// </summary>
        private readonly string logPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(logPath))
                Directory.Delete(logPath, true);
        }

        private string[] DatedLogFiles()
        {
            // Log files land under year/month/day folders for the current date; sorting on the
            // .in.xml suffix puts request (.out) files before response (.in) files.
            var folder = Path.Combine(logPath, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"));
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n.EndsWith(".in.xml")).ToArray();
        }

        private static object[] LogRow(string id)
        {
            using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
                { Host = server, Database = database, Username = login, Password = password }.ConnectionString))
            using (var command = new NpgsqlCommand("SELECT type, url FROM smev_log WHERE id = @id", connection))
            {
                connection.Open();
                // The id comes from a file name as text, so it is parsed to an int; the row must
                // exist, or Assert fails before reading type and url.
                command.Parameters.AddWithValue("id", int.Parse(id));
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    return new object[] { reader.GetString(0), reader.GetString(1) };
                }
            }
        }

        [Fact]
        public void SendRequest_SendsSoapLogsRowAndFiles()
        {
            using (var service = new TestServer(TestServer.Reply("<response>ok</response>")))
            {
                var response = WebRequestHelper.SendRequest(server, database, login, password, service.Url,
                    "urn:GetDebt", "<request/>", "GetDebt", logPath);

                Assert.Equal("<response>ok</response>", response);
                var received = service.Single();
                Assert.Equal("urn:GetDebt", received.Headers["SOAPAction"]);
                Assert.Equal("<request/>", received.Text.TrimEnd());

                var files = DatedLogFiles();
                Assert.Equal(2, files.Length);
                // The id is the third '_'-separated part of the name, e.g. parts A, B, 17,
                // GetDebt, urnGetDebt.out.xml give 17; the colon in the SOAP action is dropped in
                // file names.
                var id = files[0].Split('_')[2];
                Assert.EndsWith("_" + id + "_GetDebt_urnGetDebt.out.xml", files[0]);
                Assert.EndsWith("_" + id + "_GetDebt_urnGetDebt.in.xml", files[1]);
                Assert.Equal(new object[] { "GetDebt", service.Url }, LogRow(id));
            }
        }

        [Fact]
        public void SendRequest_ParsesMtomResponseAndLogsPlaceholderType()
        {
            // A one-part multipart/related body with CRLF line endings, whose root part holds
            // Cyrillic text to check UTF-8 decoding.
            const string mtom = "--b1\r\nContent-ID: <root>\r\nContent-Type: application/xop+xml; charset=utf-8; type=\"text/xml\"\r\n" +
                "Content-Transfer-Encoding: binary\r\n\r\n<Data xmlns=\"urn:test\">да</Data>\r\n--b1--\r\n";
            using (var service = new TestServer(TestServer.Reply(mtom,
                "multipart/related; type=\"application/xop+xml\"; start=\"<root>\"; boundary=\"b1\"; start-info=\"text/xml\"")))
            {
                // A blank type value is passed to see how it is logged.
                var response = WebRequestHelper.SendRequest(server, database, login, password, service.Url,
                    "urn:Get", "<request/>", " ", logPath);

                // Only the XML of the root part is returned, with the MIME headers and boundaries
                // stripped.
                Assert.Equal("<Data xmlns=\"urn:test\">да</Data>", response);
                var id = DatedLogFiles()[0].Split('_')[2];
                Assert.Contains(DatedLogFiles(), f => f.EndsWith("_" + id + "_ MTOM_urnGet.in.xml"));
                // With a blank type the response file name carries " MTOM" where the type goes,
                // and the database row stores "Отсутствует" as the type.
                Assert.Equal("Отсутствует", LogRow(id)[0]);
            }
        }

        [Fact]
        public void SendMTOMRequest_SendsRequestAttachmentAndClosingBoundary()
        {
            // The caller supplies the multipart text up to the attachment's part headers; the
            // helper is expected to append the raw bytes and the closing boundary.
            const string request = "--b1\r\nContent-Type: application/xop+xml\r\n\r\n<request/>\r\n--b1\r\nContent-ID: <file>\r\n\r\n";
            using (var service = new TestServer(TestServer.Reply("<response/>")))
            {
                var response = WebRequestHelper.SendMTOMRequest(server, database, login, password, service.Url,
                    "urn:Send", request, "Send", "b1", "<root>", new byte[] { 0, 1, 2, 255 }, logPath);

                Assert.Equal("<response/>", response);
                var received = service.Single();
                Assert.StartsWith("Multipart/Related; boundary = b1;", received.ContentType);
                Assert.Equal("urn:Send", received.Headers["SOAPAction"]);
                // Expected body: request text, then the attachment bytes unchanged (including 0
                // and 255), then Environment.NewLine and "--b1--", so the line ending follows the
                // platform the test runs on.
                var expected = Encoding.UTF8.GetBytes(request).Concat(new byte[] { 0, 1, 2, 255 })
                    .Concat(Encoding.UTF8.GetBytes(Environment.NewLine + "--b1--"));
                Assert.Equal(expected, received.Body);
                Assert.Contains(DatedLogFiles(), f => f.EndsWith("_Send_urnSend_MTOM.out.xml"));
            }
        }

        [Fact]
        public void SendRequestOldAndSendPostRequest_SendHeaders()
        {
            using (var service = new TestServer(TestServer.Reply("{\"ok\":true}", "application/json")))
            {
                Assert.Equal("{\"ok\":true}", WebRequestHelper.SendRequestOld(service.Url, "urn:Old", "<old/>"));
                Assert.Equal("{\"ok\":true}", WebRequestHelper.SendPostRequest(service.Url, "{}", "application/json", "Post",
                    headers: new Dictionary<string, string> { { "X-Region", "27" } }));

                Assert.Equal("urn:Old", service.Requests[0].Headers["SOAPAction"]);
                // SendPostRequest appends the UTF-8 charset to the given content type and sends
                // the extra headers as given.
                Assert.Equal("application/json;charset=utf-8", service.Requests[1].ContentType);
                Assert.Equal("27", service.Requests[1].Headers["X-Region"]);
                Assert.Equal("{}", service.Requests[1].Text.TrimEnd());
            }
        }

        [Fact]
        public void SendPostRequest_ChecksParametersBeforeSending()
        {
            // Each call leaves exactly one parameter blank, empty or null; port 1 is never
            // contacted because validation throws first.
            Assert.Equal("Не указан contentType!", Assert.Throws<ApplicationException>(() =>
                WebRequestHelper.SendPostRequest("http://127.0.0.1:1/", "{}", " ", "Post")).Message);
            Assert.Equal("Не указан uri!", Assert.Throws<ApplicationException>(() =>
                WebRequestHelper.SendPostRequest("", "{}", "application/json", "Post")).Message);
            Assert.Equal("Не указан typeQuery!", Assert.Throws<ApplicationException>(() =>
                WebRequestHelper.SendPostRequest("http://127.0.0.1:1/", "{}", "application/json", null)).Message);
        }

        [Fact]
        public void Senders_ReportFaultTimeoutAndRefusedConnection()
        {
            // A 500 reply with a SOAP Fault is turned into an ApplicationException naming the HTTP
            // status and ending with the fault string.
            using (var service = new TestServer(TestServer.Reply(Fault, status: 500)))
            {
                var ex = Assert.Throws<ApplicationException>(() => WebRequestHelper.SendRequest(server, database, login, password,
                    service.Url, "urn:Get", "<request/>", "Get", logPath));
                Assert.EndsWith("Неверный запрос", ex.Message);
                Assert.Contains("Status Code : InternalServerError", ex.Message);
            }

            // The handler sleeps ten times longer than the 300 ms timeout; TestServer closes the
            // response afterwards.
            using (var service = new TestServer(response => Thread.Sleep(3000)))
            {
                var ex = Assert.Throws<ApplicationException>(() => WebRequestHelper.SendPostRequest(service.Url, "{}",
                    "application/json", "Post", timeout: 300));
                Assert.Contains("Истек тайм-аут отправки запроса", ex.Message);
            }

            // A port just released by FreePort with nothing listening, so every sender gets a
            // refused connection.
            var refused = "http://127.0.0.1:" + TestServer.FreePort() + "/";
            // Every sender, including SendRequest and SendMTOMRequest without a log path, must
            // wrap the refusal in the same network-error prefix.
            foreach (var send in new Func<string>[]
            {
                () => WebRequestHelper.SendRequest(server, database, login, password, refused, "urn:Get", "<request/>", "Get"),
                () => WebRequestHelper.SendMTOMRequest(server, database, login, password, refused, "urn:Get", "<request/>", "Get", "b1", "<root>", new byte[1]),
                () => WebRequestHelper.SendRequestOld(refused, "urn:Get", "<request/>"),
                () => WebRequestHelper.SendPostRequest(refused, "{}", "application/json", "Post"),
                () => WebRequestHelper.SendWebRequest(refused, "{}", "Post", 5000, WebRequestContentType.Json, WebRequestMethodEnum.POST, null)
            })
                Assert.StartsWith("Произошла сетевая ошибка при отправке сообщения", Assert.Throws<ApplicationException>(send).Message);
        }
    }
}
