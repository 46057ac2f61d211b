/*
 * Exercises RestClient against a local TestServer whose token endpoint hands out a chosen bearer
 * value and whose other paths echo the request path as JSON. Each test builds the client through
 * one helper, calls Post or Get, and then inspects the requests the server recorded in arrival
 * order. The checks cover the form-encoded password grant and the Authorization header on later
 * calls. They also cover how many token requests are made, and what the provided-token and no-auth
 * modes send.
 */
using System;
using System.Linq;
using IS.Platform.Smev.Common.Rest;
using Xunit;

namespace IS.Platform.Smev.Common.Tests
{
    public class RestClientTests
    {
        private static readonly string logPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rest-tests");

        /// <summary>
        /// Fixed login, password and a 5000 timeout; the "token" argument matches the /token path
        /// the test server treats as the token endpoint, and only the authentication type and
        /// optional bearer vary per call.
        /// </summary>
        private static RestClient Client(TestServer service, RestAuthenticationTypeEnum type, string bearerToken = null)
        {
            return new RestClient(new RestClientConfiguration(service.Url, "user@mail.ru", "p&ss", bearerToken, "token", type, 5000, logPath));
        }

        private static TestServer Service(string bearer)
        {
            // The token is issued five seconds ago with a 600-second lifetime, so it is still
            // within its lifetime while a test runs; the bearer field is spliced in unescaped, so
            // callers pass plain values.
            string token = "{\"access_token\":\"a1\",\"bearer\":\"" + bearer + "\",\"expires_in\":600,\".issued\":\"" +
                DateTime.Now.AddSeconds(-5).ToString("s") + "\"}";
            return new TestServer((request, response) =>
                TestServer.Reply(request.Path == "/token" ? token : "{\"path\":\"" + request.Path + "\"}", "application/json")(response));
        }

        [Fact]
        public void GrantTypePassword_RequestsTokenOnceAndSendsBearer()
        {
            using (var service = Service(""))
            {
                // An empty bearer in the token reply surfaces as an ApplicationException two
                // levels above the message, which the assertion reads through InnerException
                // twice.
                var ex = Assert.Throws<ApplicationException>(() => Client(service, RestAuthenticationTypeEnum.GrantTypePassword).Post("charges", "{}", "Charges"));
                Assert.Equal("Получен пустой  Bearer.", ex.InnerException.InnerException.Message);
            }

            using (var service = Service("b-42"))
            {
                var client = Client(service, RestAuthenticationTypeEnum.GrantTypePassword);
                Assert.Equal("{\"path\":\"/charges\"}", client.Post("charges", "{\"a\":1}", "Charges"));
                Assert.Equal("{\"path\":\"/charges/1\"}", client.Get("charges/1", null, "Charge"));

                var token = service.Requests[0];
                Assert.Equal("/token", token.Path);
                Assert.Equal("application/x-www-form-urlencoded", token.ContentType);
                // Form encoding turns '@' into %40 and '&' into %26, so the password's '&' cannot
                // split the form fields.
                Assert.Equal("username=user%40mail.ru&password=p%26ss&grant_type=password", token.Text);
                Assert.Equal(new[] { "POST", "GET" }, service.Requests.Skip(1).Select(r => r.Method));
                Assert.All(service.Requests.Skip(1), r => Assert.Equal("Bearer b-42", r.Headers["Authorization"]));
                Assert.Equal("{\"a\":1}", service.Requests[1].Text);
                // Three requests for two calls means the token was fetched once and reused by the
                // same client for both Post and Get.
                Assert.Equal(3, service.Requests.Count);
            }

            using (var other = Service("b-7"))
            {
                // A fresh client against a different server starts with a /token request there and
                // sends b-7, so the earlier b-42 bearer is not carried over.
                Client(other, RestAuthenticationTypeEnum.GrantTypePassword).Post("charges", "{}", "Charges");
                Assert.Equal("/token", other.Requests[0].Path);
                Assert.Equal("Bearer b-7", other.Requests[1].Headers["Authorization"]);
            }
        }

        [Fact]
        public void TokenProvidedAndNoAuth_SendTheirHeaders()
        {
            using (var service = Service("unused"))
            {
                Client(service, RestAuthenticationTypeEnum.TokenProvided, "given").Post("a", "{}", "A");
                Client(service, RestAuthenticationTypeEnum.NoAuth).Get("b", null, "B");

                Assert.Equal("Bearer given", service.Requests[0].Headers["Authorization"]);
                // With NoAuth the header is absent, and the count of two shows that neither mode
                // requested a token.
                Assert.Null(service.Requests[1].Headers["Authorization"]);
                Assert.Equal(2, service.Requests.Count);
                // Building the client with a whitespace-only provided token throws before any
                // request is made.
                Assert.Throws<ApplicationException>(() => Client(service, RestAuthenticationTypeEnum.TokenProvided, " "));
            }
        }
    }
}
