/*
 * Sends JSON requests over HTTP to a configured base address and adds an Authorization header
 * chosen by the configured authentication type. RestClientConfiguration carries the address,
 * credentials, timeout and log folder. RestClient checks it once at construction, then routes Post
 * and Get through sendRequest, which builds the full URL and headers and hands the call to
 * WebRequestHelper.SendWebRequest. For the password grant, sendRequest gets a RestToken through
 * getToken, which keeps the last token on the instance and calls requestToken only when no token
 * is held or the held one has expired. Failures surface as an ApplicationException with the
 * original error nested inside.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace IS.Platform.Smev.Common.Rest
{
    public class RestClientConfiguration
    {
        /// <summary>
        /// Таймаут запроса в миллисекундах.
        /// </summary>
        public int Timeout { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string BearerToken { get; set; }

        public string AuthenticationMethod { get; set; }

        public string Uri { get; set; }

        public RestAuthenticationTypeEnum AuthenticationType { get; set; }

        public string LogPath { get; set; }

        /// <summary>
        /// Stores the values as given, without checks. Null or blank fields are rejected later,
        /// either by the RestClient constructor or when a request is made. Here timeout comes
        /// before logPath in the parameter list.
        /// </summary>
        public RestClientConfiguration(string uri, string userName, string password, string bearerToken, string authenticationMethod, RestAuthenticationTypeEnum authenticationType, int timeout
            , string logPath)
        {
            Uri = uri;
            UserName = userName;
            Password = password;
            BearerToken = bearerToken;
            AuthenticationMethod = authenticationMethod;
            AuthenticationType = authenticationType;
            LogPath = logPath;
            Timeout = timeout;
        }
    }

    /// <summary>
    /// Тип авторизации REST запроса.
    /// </summary>
    public enum RestAuthenticationTypeEnum
    {
        /// <summary>
        /// По логину и паролю.
        /// </summary>
        GrantTypePassword = 0,
        /// <summary>
        /// Предоставленный токен.
        /// </summary>
        TokenProvided = 1,
        /// <summary>
        /// Без авторизации.
        /// </summary>
        NoAuth = 2
    }

    /// <summary>
    /// Результат запроса на получение токена.
    /// </summary>
    public class RestToken
    {
        public RestToken()
        {
            // Issued starts at construction time. Deserialization replaces it only when the
            // response carries ".issued"; otherwise the lifetime is counted from the moment the
            // token was parsed.
            Issued = DateTime.Now;
        }

        /// <summary>
        /// Получает или задает Access Token.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Получает или задает тип токена.
        /// </summary>   
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Получает или задает время валидности токена.
        /// </summary> 
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Получает или задает Refresh Token.
        /// </summary>    
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Получает или задает Id пользователя.
        /// </summary>
        [JsonProperty("as:client_id")]
        public string ClientId { get; set; }

        /// <summary>
        /// Получает или задает наименование пользователя.
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Получает или задает регион.
        /// </summary>
        [JsonProperty("as:region")]
        public string Region { get; set; }

        /// <summary>
        /// Получает или задает время создания токена.
        /// От этого времени отсчитывается ExpiresIn.
        /// </summary> 
        [JsonProperty(".issued")]
        public DateTime Issued { get; set; }
        /// <summary>
        /// Время истечения токена.
        /// </summary>
        [JsonProperty(".expires")]
        public DateTime Expires
        {
            get
            {
                // ExpiresIn is added as seconds; e.g. expires_in 3600 gives an expiry an hour
                // after Issued.
                return Issued.AddSeconds(ExpiresIn);
            }
        }

        /// <summary>
        /// Получает или задает токен.
        /// </summary>
        [JsonProperty("bearer")]
        public string Bearer { get; set; }

        /// <summary>
        /// Returns Expires as a nullable value. Expires has no setter, so a ".expires" field in a
        /// response does not change it, and each read recomputes it from Issued and ExpiresIn.
        /// </summary>
        public DateTime? GetExpireDate()
        {
            DateTime? result = null;
            if (Expires != null)
            {
                result = Expires;
            }
            return result;
        }

        /// <summary>
        /// A token counts as expired at its exact expiry instant too, because the comparison is
        /// &lt;=. When expires_in is missing, ExpiresIn stays 0, Expires equals Issued, and
        /// IsExpired already returns true.
        /// </summary>
        public bool IsExpired()
        {
            DateTime? expireDate = GetExpireDate();
            if (expireDate != null)
            {
                return expireDate <= DateTime.Now;
            }
            return false;
        }
    }

    /// <summary>
    /// Класс реализации REST-запросов.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Токен этого клиента: у каждого экземпляра свои адрес и пользователь.
        /// </summary>
        RestToken token { get; set; }

        /// <summary>
        /// Held for the life of the instance; each request reads its Uri, Timeout and credentials
        /// from here.
        /// </summary>
        private RestClientConfiguration configuration { get; set; }

        private string logPath { get; set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RestClient"/>.
        /// </summary>
        /// <param name="configuration">Конфигурация запроса.</param>
        public RestClient(RestClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ApplicationException("Передана пустая конфигурация REST.");
            }
            this.configuration = configuration;
            // Request logs go to a "Rest" subfolder of LogPath, e.g. LogPath "logs" gives
            // "logs\Rest". Path.Combine throws on a null LogPath, so a log folder is required.
            logPath = System.IO.Path.Combine(configuration.LogPath, "Rest");
            // A missing bearer token for TokenProvided is rejected here, before any request is
            // made, rather than on first use.
            if (configuration.AuthenticationType == RestAuthenticationTypeEnum.TokenProvided)
            {
                if (String.IsNullOrWhiteSpace(configuration.BearerToken))
                {
                    throw new ApplicationException("При варианте авторизации TokenProvided не предоставлен BearerToken.");
                }
            }
        }

        #region private region

        /// <summary>
        /// Only GrantTypePassword maps to the form value "password"; any other type throws
        /// NotSupportedException. requestToken is reached only from the GrantTypePassword branch of
        /// sendRequest.
        /// </summary>
        private static string getGrantTypeName(RestAuthenticationTypeEnum grantType)
        {
            switch (grantType)
            {
                case RestAuthenticationTypeEnum.GrantTypePassword:
                    {
                        return "password";
                    }
                default:
                    {
                        throw new NotSupportedException(String.Concat("Неподдерживаемый тип grantType: ", Enum.GetName(typeof(RestAuthenticationTypeEnum), grantType), "."));
                    }
            }
        }
        /// <summary>
        /// Получает токен для авторизации.
        /// </summary>
        private RestToken requestToken()
        {
            try
            {
                // Values are percent-escaped so that characters such as & or = in a password
                // cannot split the form body; e.g. the password a&b is sent as a%26b. A null
                // UserName or Password makes Uri.EscapeDataString throw, and the catch below wraps
                // that error.
                var userInfo = String.Format("username={0}&password={1}&grant_type={2}",
                    Uri.EscapeDataString(configuration.UserName),
                    Uri.EscapeDataString(configuration.Password),
                    getGrantTypeName(configuration.AuthenticationType));

                // The token URL is Uri and AuthenticationMethod joined with no separator, so one
                // of them has to supply the slash between them.
                var responce = WebRequestHelper.SendWebRequest(configuration.Uri + configuration.AuthenticationMethod, userInfo, "GetToken", configuration.Timeout
                    , WebRequestContentType.UrlEncoded, WebRequestMethodEnum.POST, configuration.LogPath);

                // The header value comes from the "bearer" field, not from "access_token". A
                // response that lacks "bearer" fails the check below even when access_token is
                // filled.
                var token = JsonConvert.DeserializeObject<RestToken>(responce);
                if (String.IsNullOrWhiteSpace(token.Bearer))
                {
                    throw new ApplicationException("Получен пустой  Bearer.");
                }
                if (token.IsExpired())
                {
                    throw new ApplicationException(String.Format("Получен просроченный токен: {0:dd.MM.yyyy}", token.GetExpireDate()));
                }
                return token;
            }
            catch (Exception ex)
            {
                // Every failure above, including the two checks, is rethrown with this message and
                // its cause as InnerException, so the specific reason is one level down.
                throw new ApplicationException("Ошибка при запросе токена.", ex);
            }
        }

        /// <summary>
        /// Получает ранее запрошенный токен.
        /// Если нет валидного токена, то запрашивает.
        /// </summary>
        private RestToken getToken()
        {
            // A new token is fetched only when none is cached or the cached one has reached its
            // expiry; otherwise the same token is reused for each request on this instance.
            if (token == null || token.IsExpired())
            {
                token = requestToken();
            }
            return token;
        }

        private string sendRequest(string method, WebRequestMethodEnum methodType, string request, string typeQuery)
        {
            try
            {
                // Built by plain concatenation, like the token URL; e.g. Uri "api/" and method
                // "items" give "api/items".
                var url = configuration.Uri + method;
                Dictionary<HttpRequestHeader, string> headers = null;
                switch (configuration.AuthenticationType)
                {
                    case RestAuthenticationTypeEnum.TokenProvided:
                        {
                            // Repeats the constructor check because the configuration is held by
                            // reference and its BearerToken has a public setter, so it can be
                            // cleared after construction.
                            if (String.IsNullOrWhiteSpace(configuration.BearerToken))
                            {
                                throw new ApplicationException("При варианте авторизации TokenProvided не предоставлен BearerToken.");
                            }
                            headers = new Dictionary<HttpRequestHeader, string>
                        {
                            {HttpRequestHeader.Authorization, "Bearer "+ configuration.BearerToken }
                        };
                            break;
                        }

                    case RestAuthenticationTypeEnum.GrantTypePassword:
                        {
                            // This call may request a new token. A token failure then arrives
                            // nested twice: inside this method's ApplicationException, and inside
                            // it the one from requestToken.
                            var token = getToken();
                            headers = new Dictionary<HttpRequestHeader, string>
                        {
                            {HttpRequestHeader.Authorization,"Bearer "+  token.Bearer }
                        };
                            break;
                        }
                    case RestAuthenticationTypeEnum.NoAuth:
                        {
                            // No header dictionary is built, so headers stays null and the request
                            // is sent without Authorization.
                            break;
                        }
                    default:
                        {
                            throw new NotSupportedException(String.Concat("Неподдерживаемый тип authenticationType: ", Enum.GetName(typeof(RestAuthenticationTypeEnum), configuration.AuthenticationType), "."));
                        }
                }
                // Requests go out as JSON with the configured Timeout and are logged under the
                // Rest subfolder.
                return WebRequestHelper.SendWebRequest(url, request, typeQuery, configuration.Timeout, WebRequestContentType.Json, methodType, logPath, true, headers);

            }
            catch (Exception ex)
            {
                // Any failure, for either HTTP method, is rethrown under this one message with the
                // original error as InnerException.
                throw new ApplicationException("Ошибка при выполнении POST.", ex);
            }
        }
        #endregion


        /// <summary>
        /// Выполняет POST-запрос.
        /// </summary>
        /// <param name="method">Метод.</param>
        /// <param name="request">Тело запроса.</param>
        /// <param name="typeQuery">Наименование типа запроса.</param>
        /// <returns>Результат запроса.</returns>
        public string Post(string method, string request, string typeQuery)
        {
            // Post and Get differ only in the method value passed to sendRequest; both pass
            // request on as the body.
            return sendRequest(method, WebRequestMethodEnum.POST, request, typeQuery);
        }

        /// <summary>
        /// Выполняет GET-запрос.
        /// </summary>
        /// <param name="method">Метод.</param>
        /// <param name="request">Тело запроса.</param>
        /// <param name="typeQuery">Наименование типа запроса.</param>
        /// <returns>Результат запроса.</returns>
        public string Get(string method, string request, string typeQuery)
        {
            return sendRequest(method, WebRequestMethodEnum.GET, request, typeQuery);
        }

    }

}
