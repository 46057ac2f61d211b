namespace IS.DaldeNia.Platform.BLL.Common
{
    /// <summary>
    /// Результат проверки.
    /// </summary>
    public class ValidateResult
    {
        /// <summary>
        /// Проверка пройдена.
        /// </summary>
        public bool IsValidate { get; set; }

        /// <summary>
        /// Сообщение об ошибке проверки.
        /// </summary>
        public string Message { get; set; }
    }
}
