using System;

namespace IS.DaldeNia.Platform.DAL.SMEV
{
    /// <summary>
    /// Строка лога запросов СМЭВ.
    /// </summary>
    public class SMEVLog
    {
        /// <summary>
        /// Идентификатор, присваивается базой данных при сохранении.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Дата запроса.
        /// </summary>
        public DateTime DateQuery { get; set; }

        /// <summary>
        /// Тип запроса.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Адрес сервиса.
        /// </summary>
        public string Url { get; set; }
    }
}
