namespace IS.Platform.Smev.Common
{
    /// <summary>
    /// Метод REST запроса.
    /// </summary>
    public enum WebRequestMethodEnum
    {
        /// <summary>
        /// GET запрос.
        /// </summary>
        GET = 0,

        /// <summary>
        /// POST запрос.
        /// </summary>
        POST,

        /// <summary>
        /// PUT запрос.
        /// </summary>
        PUT,

        /// <summary>
        /// DELETE запрос.
        /// </summary>
        DELETE
    }
}
