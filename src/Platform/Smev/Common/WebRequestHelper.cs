using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.DAL.SMEV;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace IS.Platform.Smev.Common
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// Таймут по умолчанию = 3 минуты
        /// </summary>
        private const int defaultTimeout = 3 * 60000;

        /// <summary>
        /// Shared flag for the spin waits in SendMTOMRequest and SendRequest: 1 while one of them
        /// is running, 0 otherwise. Only Interlocked.Exchange writes to it.
        /// </summary>
        private static int usingResource = 0;

        /// <summary>
        /// Метод для отправки запроса к серверу, для методов с вложениями.
        /// </summary>
        /// <param name="uri">Адрес сервиса</param>
        /// <param name="soapAction">SOAPAction запроса</param>
        /// <param name="request">Сообщение запроса</param>
        /// <param name="typeQuery">Название запроса</param>
        /// <param name="boundaryMarker">boundaryMarker</param>
        /// <param name="startLabel">startLabel</param>
        /// <param name="attachment">Массив байт вложения, которое будет приаттачено к запросу</param>
        /// <param name="logPath">Путь к каталогу, в который будет писать запросы и ответы</param>
        /// <param name="isSaveLog">Писать лог или нет</param>
        /// <param name="isNotPathDefault">
        /// false - в конце сами добавляется директробия формата - dd\mm\yyyy, если  
        /// true - запись в logPath
        /// </param>
        /// <returns>Ответ сервера</returns>
        public static string SendMTOMRequest(string serverName, string databaseName,
            string dbAdminLogin, string dbAdminPassword, string uri,
            string soapAction, string request, string typeQuery, string boundaryMarker,
            string startLabel, byte[] attachment, string logPath = null, bool isSaveLog = true,
            int timeout = defaultTimeout, bool isNotPathDefault = false)
        {
            // инициализируем объекты обмена
            WebRequest myReq = null;
            WebResponse wResp = null;
            try
            {
                // Spin until this thread swaps usingResource from 0 to 1, so only one
                // SendMTOMRequest or SendRequest call runs at a time. The wait is a busy loop with
                // no sleep, and the flag is reset to 0 in the finally block.
                do { } while (Interlocked.Exchange(ref usingResource, 1) == 1);
                // создаем новый запрос используя uri сервиса
                myReq = WebRequest.Create(uri);
                // задаем таймут запроса
                myReq.Timeout = timeout;
                myReq.Method = "POST";
                // The boundary and start label go into the header exactly as the caller passes
                // them. The request text has to be already framed as a multipart body with the
                // same boundary and start label, because only the closing boundary is written
                // here.
                myReq.ContentType = "Multipart/Related; boundary = " + boundaryMarker +
                                    "; type = \"application/xop+xml\"; start = \"" + startLabel + "\"; start-info = \"text/xml\"";

                //формирование заголовка SOAPAction
                myReq.Headers.Add("SOAPAction", soapAction);

                //запись данных запроса
                // перевод строки UTF-8 в массив байт
                byte[] byteData = Encoding.UTF8.GetBytes(request);
                // запись массива байт в стрим запроса
                myReq.GetRequestStream().Write(byteData, 0, byteData.Length);

                // запись массива байт в стрим запроса
                myReq.GetRequestStream().Write(attachment, 0, attachment.Length); // запись запроса

                // Closing boundary after the attachment bytes. With boundaryMarker "b1" this
                // writes a newline followed by "--b1--".
                byte[] ending = Encoding.UTF8.GetBytes(Environment.NewLine + "--" + boundaryMarker + "--");
                myReq.GetRequestStream().Write(ending, 0, ending.Length);

                // запись содержимого стрима в запрос
                myReq.GetRequestStream().Flush();
                // завершение записи
                myReq.GetRequestStream().Close();
                // The file log gets the attachment as Base64 text instead of raw bytes, so the
                // saved request can be read as text. The bytes already sent are not affected.
                request += Convert.ToBase64String(attachment);
                request += Environment.NewLine + "--" + boundaryMarker + "--";

                // Stays empty if the database insert fails, and the log file name then starts with
                // "_".
                string id = string.Empty;

                #region запись лога исходящего

                // Failures of the database log are swallowed so that logging cannot stop the
                // request from being sent.
                try
                {
                    using (var unitOfWork = new UnitOfWorkPlatform(serverName, databaseName, dbAdminLogin, dbAdminPassword))
                    {
                        var smevLog = new SMEVLogDAO(unitOfWork).Create();
                        smevLog.DateQuery = DateTime.Now;
                        // Type and Url get the placeholder "Отсутствует" when the value is null or
                        // whitespace.
                        smevLog.Type = !string.IsNullOrWhiteSpace(typeQuery) ? typeQuery : "Отсутствует";
                        smevLog.Url = !string.IsNullOrWhiteSpace(uri) ? uri : "Отсутствует";

                        unitOfWork.SaveChangesWithoutCheck();
                        id = smevLog.Id.ToString();
                    }
                }
                catch { }

                // The database log Id is put in front of the file name so the saved files can be
                // matched to the log row. Example: Id 42 and typeQuery "GetData" give
                // "42_GetData".
                typeQuery = id + "_" + typeQuery;

                #endregion

                // сохранить запрос слоя интеграции в лог
                SaveMessage(false, request, typeQuery + "_" + soapAction + "_MTOM", logPath, isSaveLog, isNotPathDefault);

                // Посылка сообщения и получение ответа от сервера
                if (myReq != null) wResp = myReq.GetResponse(); // получение ответного сообщения

                // разбор ответа
                try
                {
                    string respStr = null;
                    // проверка типа ответного сообщения
                    if (wResp.ContentType.Contains("multipart/related;"))
                    {
                        // инициализация ридера мтом
                        using (XmlDictionaryReader mtomReader = XmlDictionaryReader.CreateMtomReader(wResp.GetResponseStream(), new Encoding[] { Encoding.UTF8 }, wResp.ContentType, XmlDictionaryReaderQuotas.Max))
                        {
                            // загрузка xml из стрима
                            var doc = new XmlDocument { PreserveWhitespace = true };
                            // PreserveWhitespace is set so the loaded XML keeps the server's
                            // formatting in the returned string.
                            doc.Load(mtomReader);
                            // получение строки ответа
                            respStr = doc.OuterXml;
                            mtomReader.Close();
                        };

                        // The suffix is added only for MTOM responses, so the response file name
                        // tells which parser handled it.
                        typeQuery += "MTOM";
                    }
                    else
                    {
                        // получение строки ответа из стрима
                        using (Stream dataStream = wResp.GetResponseStream())
                            using (StreamReader reader = new StreamReader(dataStream))
                                respStr = reader.ReadToEnd();
                    }

                    // сохранение ответа в лог
                    SaveMessage(true, respStr, typeQuery + "_" + soapAction, logPath, isSaveLog , isNotPathDefault);

                    // присвоение результата
                    return respStr;
                }
                catch (Exception ex)
                {
                    // сообщение об ошибке с разбором сообщения
                    throw new ApplicationException("Ошибка при разборе ответного сообщения." + Environment.NewLine + ExceptionHelper.GetFullMessage(ex));
                }
            }
            catch (WebException e)
            {
                string message = string.Empty;
                message += "Произошла сетевая ошибка при отправке сообщения: " + e.Message + Environment.NewLine;

                // For a timeout, the fixed message replaces the text built above, and the original
                // e.Message is dropped.
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    message = "Произошла сетевая ошибка при отправке сообщения. Истек тайм-аут отправки запроса. Возможно, сервис сейчас недоступен";
                    // Timeout and protocol-error logs pass false for isNotPathDefault, so they
                    // always go to the dated folder, even when the request went straight into
                    // logPath.
                    SaveMessage(true, message, typeQuery + "_" + soapAction, logPath, isSaveLog, false);
                    throw new ApplicationException(message);
                }

                // Only a ProtocolError comes with an HTTP response to read. Any other WebException
                // status is reported with the message built above.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpWebResponse = (HttpWebResponse) e.Response;
                    message += string.Format("Status Code : {0}" + Environment.NewLine, httpWebResponse.StatusCode);
                    message += string.Format("Status Description : {0}" + Environment.NewLine,
                        httpWebResponse.StatusDescription);
                    try
                    {
                        using (var stream = httpWebResponse.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            var errorFromResponse = reader.ReadToEnd();
                            // сохранить ответ в лог
                            SaveMessage(true, errorFromResponse, typeQuery + "_" + soapAction, logPath, isSaveLog, false);

                            string faultString = null;
                            try
                            {
                                var doc = new XmlDocument();
                                doc.LoadXml(errorFromResponse);
                                // The fault text is found by local tag name in any namespace, and
                                // the first match wins. If the body is not XML or has no
                                // faultstring, the raw body is appended instead.
                                XmlNodeList nodes = doc.GetElementsByTagName("faultstring");
                                if (nodes.Count > 0)
                                    faultString = nodes[0].InnerText;
                            }
                            catch
                            {
                            }

                            if (faultString != null)
                                message += faultString;
                            else
                                message += errorFromResponse;
                        }
                    }
                    catch (WebException)
                    {
                        SaveMessage(true, message, typeQuery + "_" + soapAction, logPath, isSaveLog, false);
                    }
                }

                throw new ApplicationException(message);
            }
            catch (Exception ne)
            {
                throw new ApplicationException("Произошла несетевая ошибка при отправке сообщения." +
                    Environment.NewLine + ExceptionHelper.GetFullMessage(ne));
            }
            finally
            {
                // The flag is set back to 0 before the response stream is closed. If the close
                // below throws, the next caller still gets in.
                Interlocked.Exchange(ref usingResource, 0);
                if (wResp != null) wResp.GetResponseStream().Close(); // закрытие стрима
            }
        }

        /// <summary>
        /// Возвращает да или нет нужно ли использовать SSL протокол
        /// </summary>
        /// <param name="uri">Ссылка для запроса</param>
        public static bool UseSslPolicy(string uri)
        {
            // True only when the uri starts with "https:", in any letter case. Throws if uri is
            // null.
            return uri.IndexOf("https:", StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Метод для отправки запроса к серверу, без вложений вложений.
        /// </summary>
        /// <param name="uri">Адрес сервиса</param>
        /// <param name="soapAction">SOAPAction запроса</param>
        /// <param name="request">Сообщение запроса</param>
        /// <param name="logPath">Путь к каталогу, в который будет писать запросы и ответы</param>
        /// <param name="isSaveLog">Писать лог или нет</param>
        /// <param name="isNotPathDefault">
        /// false - в конце сами добавляется директробия формата - dd\mm\yyyy, если  
        /// true - запись в logPath
        /// </param>
        /// <param name="isProtocolTLS12">флаг использования протокола TLS v.1.2</param>
        /// <returns>Ответ сервера</returns>
        public static string SendRequest(string serverName, string databaseName,
            string dbAdminLogin, string dbAdminPassword, string uri,
            string soapAction, string request, string typeQuery, string logPath = null , bool isSaveLog = true,
            int timeout = defaultTimeout, bool isNotPathDefault = false, bool isProtocolTLS12 = false)
        {
            // инициализируем объекты обмена
            WebRequest myReq = null;
            WebResponse wResp = null;
            try
            {
                // Same spin on usingResource as in SendMTOMRequest. Both methods share the flag,
                // so a call to either one waits while the other is in progress.
                do { } while (Interlocked.Exchange(ref usingResource, 1) == 1);

                // по умолчанию доступны TLS (1.0), SSL3(прервано в декабре 2015), отсутствует ли поддержка TLS1.2
                // https://docs.microsoft.com/ru-ru/dotnet/framework/network-programming/tls
                if (isProtocolTLS12)
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // создаем новый запрос используя uri сервиса
                myReq = WebRequest.Create(uri);

                // задаем таймут запроса
                myReq.Timeout = timeout;
                myReq.Method = "POST";
                myReq.ContentType = "text/xml;charset=utf-8";

                //формирование заголовка SOAPAction
                myReq.Headers.Add("SOAPAction", soapAction);

                //запись данных запроса
                // запись в поток запроса переданного сообщения
                var writer = new StreamWriter(myReq.GetRequestStream());
                // WriteLine adds a trailing newline after the request body.
                writer.WriteLine(request);
                writer.Close();

                #region запись лога исходящего

                string id = string.Empty;

                try
                {
                    using (var unitOfWork = new UnitOfWorkPlatform(serverName, databaseName, dbAdminLogin, dbAdminPassword))
                    {
                        var smevLog = new SMEVLogDAO(unitOfWork).Create();
                        smevLog.DateQuery = DateTime.Now;
                        smevLog.Type = !string.IsNullOrWhiteSpace(typeQuery) ? typeQuery : "Отсутствует";
                        smevLog.Url = !string.IsNullOrWhiteSpace(uri) ? uri : "Отсутствует";

                        unitOfWork.SaveChangesWithoutCheck();
                        id = smevLog.Id.ToString();
                    }
                }
                catch { }

                // The database log Id is put in front of the file name, as in SendMTOMRequest.
                // Example: Id 42 and typeQuery "GetData" give "42_GetData".
                typeQuery = id + "_" + typeQuery;

                #endregion

                // сохранить запрос слоя интеграции в лог
                SaveMessage(false, request, typeQuery + "_" + soapAction, logPath, isSaveLog, isNotPathDefault);

                // Посылка сообщения и получение ответа от сервера
                if (myReq != null) wResp = myReq.GetResponse(); // получение ответного сообщения

                // разбор ответа
                try
                {
                    string respStr = null;
                    // проверка типа ответного сообщения
                    if ((wResp.ContentType != null) && wResp.ContentType.Contains("multipart/related;"))
                    {
                        try
                        {
                            // инициализация ридера мтом
                            using (var mtomReader = XmlDictionaryReader.CreateMtomReader(wResp.GetResponseStream(),
                                new[] { Encoding.UTF8 }, wResp.ContentType, XmlDictionaryReaderQuotas.Max))
                            {
                                // загрузка xml из стрима
                                var doc = new XmlDocument { PreserveWhitespace = true };
                                doc.Load(mtomReader);
                                // получение строки ответа
                                respStr = doc.OuterXml;
                                mtomReader.Close();
                            }

                            // The suffix is added only after MTOM parsing succeeds, so a file
                            // ending in MTOM always holds a parsed response.
                            typeQuery += "MTOM";
                        }
                        catch (Exception e)
                        {
                            // This exception is caught by the handler below and wrapped a second
                            // time, as an error in parsing the response.
                            throw new ApplicationException("Ошибка при разборе МТОМ.", e);
                        }
                    }
                    else
                    {
                        // получение строки ответа из стрима
                        using (Stream dataStream = wResp.GetResponseStream())
                        using (StreamReader reader = new StreamReader(dataStream))
                            respStr = reader.ReadToEnd();
                    }

                    // сохранение ответа в лог
                    SaveMessage(true, respStr, typeQuery + "_" + soapAction, logPath, isSaveLog , isNotPathDefault);

                    // присвоение результата
                    return respStr;
                }
                catch (Exception ex)
                {
                    // сообщение об ошибке с разбором сообщения
                    throw new ApplicationException("Ошибка при разборе ответного сообщения." + Environment.NewLine + ExceptionHelper.GetFullMessage(ex));
                }
            }
            catch (WebException e)
            {
                string message = string.Empty;
                message += "Произошла сетевая ошибка при отправке сообщения: " + e.Message + Environment.NewLine;

                if (e.Status == WebExceptionStatus.Timeout)
                {
                    message = "Произошла сетевая ошибка при отправке сообщения. Истек тайм-аут отправки запроса. Возможно, сервис сейчас недоступен";
                    SaveMessage(true, message, typeQuery + "_" + soapAction, logPath, isSaveLog, false);
                    throw new ApplicationException(message);
                }

                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpWebResponse = (HttpWebResponse) e.Response;
                    message += string.Format("Status Code : {0}" + Environment.NewLine, httpWebResponse.StatusCode);
                    message += string.Format("Status Description : {0}" + Environment.NewLine,
                        httpWebResponse.StatusDescription);
                    try
                    {
                        using (var stream = httpWebResponse.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            var errorFromResponse = reader.ReadToEnd();
                            // сохранить ответ в лог
                            SaveMessage(true, errorFromResponse, typeQuery + "_" + soapAction, logPath, isSaveLog, false);

                            string faultString = null;
                            try
                            {
                                var doc = new XmlDocument();
                                doc.LoadXml(errorFromResponse);
                                XmlNodeList nodes = doc.GetElementsByTagName("faultstring");
                                if (nodes.Count > 0)
                                    faultString = nodes[0].InnerText;
                            }
                            catch
                            {
                            }

                            if (faultString != null)
                                message += faultString;
                            else
                                message += errorFromResponse;
                        }
                    }
                    catch (WebException)
                    {
                        SaveMessage(true, message, typeQuery + "_" + soapAction, logPath, isSaveLog, false);
                    }
                }

                throw new ApplicationException(message);
            }
            catch (Exception ne)
            {
                throw new ApplicationException("Произошла несетевая ошибка при отправке сообщения." +
                    Environment.NewLine + ExceptionHelper.GetFullMessage(ne));
            }
            finally
            {
                // The flag is set back to 0 before the response stream is closed, for the same
                // reason as in SendMTOMRequest.
                Interlocked.Exchange(ref usingResource, 0);
                if (wResp != null) wResp.GetResponseStream().Close(); // закрытие стрима
            }
        }

        /// <summary>
        /// Метод для отправки запроса к серверу, без вложений вложений.
        /// </summary>
        /// <param name="uri">Адрес сервиса</param>
        /// <param name="soapAction">SOAPAction запроса</param>
        /// <param name="request">Сообщение запроса</param>
        /// <param name="logPath">Путь к каталогу, в который будет писать запросы и ответы</param>
        /// <param name="isSaveLog">Писать лог или нет</param>
        /// <returns>Ответ сервера</returns>
        public static string SendRequestOld(string uri, string soapAction, string request, string logPath = null, bool isSaveLog = true)
        {
            // инициализируем объекты обмена
            WebRequest myReq = null;
            WebResponse wResp = null;
            try
            {
                // создаем новый запрос используя uri сервиса
                myReq = WebRequest.Create(uri);
                // No timeout is set here, so the WebRequest default applies. There is no database
                // log and no lock.
                myReq.Method = "POST";
                myReq.ContentType = "text/xml;charset=utf-8";

                //формирование заголовка SOAPAction
                myReq.Headers.Add("SOAPAction", soapAction);

                //запись данных запроса
                // запись в поток запроса переданного сообщения
                var writer = new StreamWriter(myReq.GetRequestStream());
                writer.WriteLine(request);
                writer.Close();

                // сохранить запрос слоя интеграции в лог
                SaveMessage(false, request, soapAction, logPath, isSaveLog, false);

                // Посылка сообщения и получение ответа от сервера
                wResp = myReq.GetResponse(); // получение ответного сообщения

                // разбор ответа
                try
                {
                    string respStr;
                    // получение строки ответа из стрима
                    using (Stream dataStream = wResp.GetResponseStream())
                    using (StreamReader reader = new StreamReader(dataStream))
                        respStr = reader.ReadToEnd();

                    // сохранение ответа в лог
                    SaveMessage(true, respStr, soapAction, logPath, isSaveLog, false);

                    // присвоение результата
                    return respStr;
                }
                catch (Exception ex)
                {
                    // сообщение об ошибке с разбором сообщения
                    throw new ApplicationException("Ошибка при разборе ответного сообщения." + Environment.NewLine + ExceptionHelper.GetFullMessage(ex));
                }
            }
            catch (WebException e)
            {
                string message = string.Empty;
                message += "Произошла сетевая ошибка при отправке сообщения: " + e.Message + Environment.NewLine;

                // No timeout branch here. A timeout or any other non-protocol error is reported
                // with the message built above.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpWebResponse = (HttpWebResponse)e.Response;
                    message += string.Format("Status Code : {0}" + Environment.NewLine, httpWebResponse.StatusCode);
                    message += string.Format("Status Description : {0}" + Environment.NewLine, httpWebResponse.StatusDescription);
                    try
                    {
                        using (var stream = httpWebResponse.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            string errorFromResponse = reader.ReadToEnd();
                            // сохранить ответ в лог
                            SaveMessage(true, errorFromResponse, soapAction, logPath, isSaveLog, false);

                            string faultString = null;
                            try
                            {
                                var doc = new XmlDocument();
                                doc.LoadXml(errorFromResponse);
                                XmlNodeList nodes = doc.GetElementsByTagName("faultstring");
                                if (nodes.Count > 0)
                                    faultString = nodes[0].InnerText;
                            }
                            catch
                            {
                            }

                            if (faultString != null)
                                message += faultString;
                            else
                                message += errorFromResponse;
                        }
                    }
                    catch (WebException)
                    {
                        SaveMessage(true, message, soapAction, logPath, isSaveLog, false);
                    }
                }

                throw new ApplicationException(message);
            }
            catch (Exception ne)
            {
                throw new ApplicationException("Произошла несетевая ошибка при отправке сообщения." +
                    Environment.NewLine + ExceptionHelper.GetFullMessage(ne));
            }
            finally
            {
                if (wResp != null) wResp.GetResponseStream().Close(); // закрытие стрима
            }
        }

        /// <summary>
        /// Метод для отправки запроса к серверу, без вложений вложений.
        /// </summary>
        /// <param name="uri">Адрес REST сервиса</param>
        /// <param name="request">JOSN запрос</param>
        /// <param name="contentType">тип контента в запро</param>
        /// <param name="typeQuery">тип запроса</param>
        /// <param name="logPath">Путь к каталогу, в который будет писать запросы и ответы</param>
        /// <param name="headers">колекция заголовок для запроса</param>
        /// <param name="isSaveLog">Писать лог или нет</param>
        /// <returns>JSON ответ сервера REST</returns>
        public static string SendPostRequest(string uri, string request, string contentType, string typeQuery,
            string logPath = null, Dictionary<string, string> headers = null, bool isSaveLog = true, int timeout = defaultTimeout)
        {
            // инициализируем объекты обмена
            WebRequest myReq = null;
            WebResponse wResp = null;

            #region Проверка параметров

            // Checks run before the try, so these exceptions reach the caller unwrapped.
            if (string.IsNullOrWhiteSpace(contentType))
                throw new ApplicationException("Не указан contentType!");

            if (string.IsNullOrWhiteSpace(uri))
                throw new ApplicationException("Не указан uri!");

            if (string.IsNullOrWhiteSpace(typeQuery))
                throw new ApplicationException("Не указан typeQuery!");

            #endregion
            
            try
            {
                // создаем новый запрос используя uri сервиса
                myReq = WebRequest.Create(uri);

                // задаем таймут запроса
                myReq.Timeout = timeout;

                myReq.Method = "POST";
                // The charset is added to whatever content type is passed. For "application/json"
                // the header is "application/json;charset=utf-8".
                myReq.ContentType = contentType + ";charset=utf-8";

                // если есть заголовки, то добавить их
                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        myReq.Headers.Add(item.Key, item.Value);
                    }
                }

                // сохранить запрос слоя интеграции в лог
                SaveMessage(false, request, typeQuery, logPath, isSaveLog , false);

                //запись данных запроса
                // запись в поток запроса переданного сообщения
                var writer = new StreamWriter(myReq.GetRequestStream());
                writer.WriteLine(request);
                writer.Close();

                // Посылка сообщения и получение ответа от сервера
                if (myReq != null)
                    wResp = myReq.GetResponse(); // получение ответного сообщения

                // разбор ответа
                try
                {
                    string respStr = null;

                    // получение строки ответа из стрима
                    using (var dataStream = wResp.GetResponseStream())
                    using (var reader = new StreamReader(dataStream))
                        respStr = reader.ReadToEnd();

                    // сохранение ответа в лог
                    SaveMessage(true, respStr, typeQuery, logPath, isSaveLog , false);

                    return respStr;
                }
                catch (Exception ex)
                {
                    // сообщение об ошибке с разбором сообщения
                    throw new ApplicationException("Ошибка при разборе ответного сообщения." + Environment.NewLine + ExceptionHelper.GetFullMessage(ex));
                }
            }
            catch (WebException e)
            {
                string message = string.Empty;
                message += "Произошла сетевая ошибка при отправке сообщения: " + e.Message + Environment.NewLine;

                if (e.Status == WebExceptionStatus.Timeout)
                {
                    message = "Произошла сетевая ошибка при отправке сообщения. Истек тайм-аут отправки запроса. Возможно, сервис сейчас недоступен";
                    SaveMessage(true, message, typeQuery, logPath, isSaveLog, false);
                    throw new ApplicationException(message);
                }

                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpWebResponse = (HttpWebResponse)e.Response;
                    message += string.Format("Status Code : {0}" + Environment.NewLine, httpWebResponse.StatusCode);
                    message += string.Format("Status Description : {0}" + Environment.NewLine, httpWebResponse.StatusDescription);
                    try
                    {
                        using (var stream = httpWebResponse.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            var errorFromResponse = reader.ReadToEnd();
                            // сохранить ответ в лог
                            SaveMessage(true, errorFromResponse, typeQuery, logPath, isSaveLog, false);

                            string faultString = null;
                            try
                            {
                                var doc = new XmlDocument();
                                doc.LoadXml(errorFromResponse);
                                // A faultstring is looked for even in REST error bodies. Non-XML
                                // bodies fail to parse and are appended as raw text.
                                XmlNodeList nodes = doc.GetElementsByTagName("faultstring");
                                if (nodes.Count > 0)
                                    faultString = nodes[0].InnerText;
                            }
                            catch
                            {
                            }

                            if (faultString != null)
                                message += faultString;
                            else
                                message += errorFromResponse;
                        }
                    }
                    catch (WebException)
                    {
                        SaveMessage(true, message, typeQuery, logPath, isSaveLog, false);
                    }
                }

                throw new ApplicationException(message);
            }
            catch (Exception ne)
            {
                throw new ApplicationException("Произошла несетевая ошибка при отправке сообщения." +
                    Environment.NewLine + ExceptionHelper.GetFullMessage(ne));
            }
            finally
            {
                if (wResp != null) wResp.GetResponseStream().Close(); // закрытие стрима
            }
        }

        /// <summary>
        /// Обработка ошибок WebException
        /// </summary>
        private static void processWebException(WebException e, string typeQuery, string logPath, bool isSaveLog)
        {
            string message = string.Empty;
            message += "Произошла сетевая ошибка при отправке сообщения: " + e.Message + Environment.NewLine;

            if (e.Status == WebExceptionStatus.Timeout)
            {
                message = "Произошла сетевая ошибка при отправке сообщения. Истек тайм-аут отправки запроса. Возможно, сервис сейчас недоступен";
                throw new ApplicationException(message);
            }

            if (e.Status == WebExceptionStatus.ProtocolError)
            {
                var httpWebResponse = (HttpWebResponse)e.Response;
                message += string.Format("Status Code : {0}" + Environment.NewLine, httpWebResponse.StatusCode);
                message += string.Format("Status Description : {0}" + Environment.NewLine, httpWebResponse.StatusDescription);
                try
                {
                    using (var stream = httpWebResponse.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        var errorFromResponse = reader.ReadToEnd();
                        // сохранить ответ в лог
                        SaveMessage(true, errorFromResponse, typeQuery, logPath, isSaveLog, false);
                        // This ApplicationException is not a WebException, so the catch below does
                        // not stop it. The caller gets the header part together with the response
                        // body.
                        throw new ApplicationException(message + errorFromResponse);
                    }
                }
                catch (WebException)
                {
                    SaveMessage(true, message, typeQuery, logPath, isSaveLog, false);
                }
            }

            // Reached when reading the error body threw a WebException, or for any other status.
            throw new ApplicationException(message);
        }

        /// <summary>
        /// Метод для отправки запроса к REST сервису.
        /// </summary>
        /// <param name="uri">Адрес сервиса</param>
        /// <param name="request">Сообщение запроса</param>
        /// <param name="typeQuery">Название запроса</param>
        /// <param name="timeout">Таймаут запроса в мс</param>
        /// <param name="contentType">ContentType запроса</param>
        /// <param name="method">метод обращения к сервису</param>
        /// <param name="logPath">Путь к каталогу, в который будет писать запросы и ответы</param>
        /// <param name="isSaveLog">Писать лог или нет</param>
        /// <param name="headers">Колекция заголовков запросов</param>
        /// <returns>Ответ сервера</returns>
        public static string SendWebRequest(string uri, string request, string typeQuery,
            int timeout, string contentType, WebRequestMethodEnum method, string logPath, bool isSaveLog = true, Dictionary<HttpRequestHeader, string> headers = null)
        {
            // инициализируем объекты обмена
            WebRequest myReq = null;
            WebResponse wResp = null;
            try
            {
                // создаем новый запрос используя uri сервиса
                myReq = WebRequest.Create(uri);

                // задаем таймут запроса
                myReq.Timeout = timeout;

                // The HTTP verb is the enum member's name, so member names must match the HTTP
                // method spelling exactly.
                myReq.Method = Enum.GetName(typeof(WebRequestMethodEnum), method);

                myReq.ContentType = contentType;

                // Добовление заголовов в запрос
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        myReq.Headers.Add(header.Key, header.Value);
                    }
                }

                //запись данных запроса (у GET тела нет)
                if (method != WebRequestMethodEnum.GET)
                {
                    // запись в поток запроса переданного сообщения
                    var writer = new StreamWriter(myReq.GetRequestStream());
                    writer.Write(request);
                    writer.Close();
                }

                // The method name goes in front of the log name. Example: POST and "Order" give
                // "POST_Order".
                typeQuery = myReq.Method + "_" + typeQuery;

                // сохранить запрос слоя интеграции в лог
                SaveMessage(false, request, typeQuery, logPath, isSaveLog, false);

                // Посылка сообщения и получение ответа от сервера
                if (myReq != null)
                    wResp = myReq.GetResponse(); // получение ответного сообщения

                // разбор ответа
                string responceStr = null;

                // получение строки ответа из стрима
                using (var dataStream = wResp.GetResponseStream())
                using (var reader = new StreamReader(dataStream))
                    responceStr = reader.ReadToEnd();

                // сохранение ответа в лог
                SaveMessage(true, responceStr, typeQuery, logPath, isSaveLog, false);

                return responceStr;
            }
            catch (WebException e)
            {
                // processWebException always throws.
                processWebException(e, typeQuery, logPath, isSaveLog);
            }
            catch (Exception ne)
            {
                throw new ApplicationException("Произошла несетевая ошибка при отправке сообщения." +
                    Environment.NewLine + ExceptionHelper.GetFullMessage(ne));
            }
            finally
            {
                if (wResp != null) wResp.GetResponseStream().Close(); // закрытие стрима
            }

            // Not reached: processWebException always throws.
            return null;
        }

        /// <summary>
        /// Сохранить сообщение запроса входящего
        /// </summary>
        /// <param name="name">Имя файла</param>
        /// <param name="message">Текст сообщения</param>
        /// <param name="logPath">Путь к каталогу, в который необходимо записать сообщение</param>
        /// <param name="isSaveLog">Писать лог или нет</param>
        /// <param name="isNotPathDefault">
        /// false - в конце сами добавляется директробия формата - dd\mm\yyyy, если  
        /// true - запись в logPath
        /// </param>
        /// <param name="input">Входящее или нет</param>
        public static string SaveMessage(bool input, string message, string name, string logPath, bool isSaveLog = true , bool isNotPathDefault = false)
        {
            // Non-short-circuit &, so both operands are evaluated. Nothing is written unless
            // logPath is set and isSaveLog is true.
            if (logPath != null & isSaveLog)
            {
                // "/" and ":" are stripped because they cannot appear in Windows file names. Other
                // invalid characters fall through to the fallback name below.
                name = name.Replace("/", string.Empty);
                name = name.Replace(":", string.Empty);

                string path = string.Empty;
                var date = DateTime.Now;

                // Example: logPath "C:\Logs" on 5 March 2024 gives "C:\Logs\2024\03\05".
                if (!isNotPathDefault)
                    path = string.Format(@"{0}\{1:yyyy}\{1:MM}\{1:dd}", logPath, DateTime.Now);
                else
                    path = logPath;

                // создать каталог для записи файла, если она ещё не создана
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path += "\\";
                // Timestamp prefix down to a ten-thousandth of a second, for example
                // "24.03.05_14.30.15.1234_". The same timestamp and name in that tick overwrite
                // each other.
                string realname = DateTime.Now.ToString("yy.MM.dd_HH.mm.ss.ffff_" );
                // The extension is always .xml, even for JSON or plain-text error bodies.
                string ext = input ? ".in.xml" : ".out.xml";

                try
                {
                    string _name = realname + name + ext;
                    File.WriteAllText(path + _name, message);
                    return path + _name;
                }
                catch
                {
                    // если ошибки, то записать с простым именем
                    try
                    {
                        // Fallback name with no caller-supplied part, for when the full name
                        // fails, for example because it is too long or has bad characters.
                        name = input ? "Request_" : "Responce_";
                        File.WriteAllText(path + realname + name + ".xml", message);
                        return path + realname + name + ".xml";
                    }
                    catch (Exception e)
                    {
                        // The last fallback saves the exception text instead of the message. If
                        // this write also fails, the exception reaches the caller.
                        File.WriteAllText(path + realname + "_error.txt", e.Message);
                        return path + realname + "_error.txt";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Saves message straight into logPath, without date folders, as a timestamped text file.
        /// Returns the path written, or null if logPath is null.
        /// </summary>
        public static string SaveError(string message, string logPath)
        {
            if (logPath != null)
            {
                string path = logPath;

                // создать каталог для записи файла, если она ещё не создана
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path += "\\";
                string realname = DateTime.Now.ToString("yy.MM.dd_HH.mm.ss.ffff_");

                try
                {
                    // Each fallback writes the same text under a different name. The last one
                    // saves only the exception text.
                    File.WriteAllText(path + realname + "_ServiceError.txt", message);
                    return path + realname + "_ServiceError.txt";
                }
                catch
                {
                    // если ошибки, то попробовать записать в другой файл
                    try
                    {
                        File.WriteAllText(path + realname + "_ServiceErrorError.txt", message);
                        return path + realname + "_ServiceErrorError.txt";
                    }
                    catch (Exception e)
                    {
                        File.WriteAllText(path + realname + "_ServiceErrorErrorError.txt", e.Message);
                        return path + realname + "_ServiceErrorErrorError.txt";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Saves XML straight into logPath, without date folders. Nothing is returned, and if the
        /// last fallback write fails the exception is thrown.
        /// </summary>
        public static void SaveXml(string name, string message, string logPath)
        {
            if (logPath != null)
            {
                string path = logPath;

                // создать каталог для записи файла, если она ещё не создана
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path += "\\";
                string realname = DateTime.Now.ToString("yy.MM.dd_HH.mm.ss.ffff_");

                try
                {
                    File.WriteAllText(path + realname + "_" + name + ".xml", message);
                }
                catch
                {
                    // если ошибки, то попробовать записать в другой файл
                    try
                    {
                        File.WriteAllText(path + realname + "_" + name + "Error.txt", message);
                    }
                    catch (Exception e)
                    {
                        File.WriteAllText(path + realname + "_" + name + "ErrorError.txt", e.Message);
                    }
                }
            }
        }
    }
}
