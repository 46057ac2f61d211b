using System;
using System.Text;

namespace IS.DaldeNia.Platform.Common
{
    /// <summary>
    /// Вспомогательные методы для исключений.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Возвращает сообщение исключения и всех вложенных исключений, по одному на строку.
        /// </summary>
        /// <param name="ex">Исключение</param>
        public static string GetFullMessage(Exception ex)
        {
            var message = new StringBuilder();
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (message.Length > 0)
                    message.Append(Environment.NewLine);
                message.Append(current.Message);
            }
            return message.ToString();
        }
    }
}
