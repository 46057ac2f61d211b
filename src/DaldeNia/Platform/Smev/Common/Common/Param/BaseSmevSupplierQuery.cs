namespace IS.DaldeNia.Platform.Smev.Common.Common.Param
{
    /// <summary>
    /// A plain carrier for an incoming message: the raw XML plus the routing and logging details
    /// that travel with it. No property is validated here.
    /// </summary>
    public class BaseSmevSupplierQuery
    {
        /// <summary>
        /// XML, выполняющая отправку ответа на бин.
        /// </summary>
        public string XmlQuery { get; set; }

        /// <summary>
        /// Информация из тэга СМЭВа где указан, кому сервер должен ответить.
        /// </summary>
        public string ReplyTo { get; set; }
         
        /// <summary>
        /// Информация о ID сообщения.
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// Информация о мнемонике входящего сообщения.
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// Информация о наименовании входящего сообщения.
        /// </summary>
        public string MnemonicName { get; set; }


        /// <summary>
        /// Информация об ошибках.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Получаем информацию о пути для записи исходно-исходящих xml.
        /// </summary>
        public string PathQueryLog { get; set; }
    }
}
