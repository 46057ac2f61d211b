/*
 * For a GetDebtRequest query, DebtAdapter checks that the request file carries an Inn and prints
 * it. The same XML is then signed and the signed document is printed. If the check fails, the run
 * stops with exit code 1 before any signing. Otherwise the GOST algorithms are registered and a
 * certificate is loaded from a PFX file beside the executable. The signature goes into the
 * document's first CallerInformationSystemSignature element.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using CryptoPro.Sharpei;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.Smev.Common.Common;
using IS.DaldeNia.Platform.Smev.Common.Common.Param;
using IS.Platform.Smev.Common;

namespace Example
{
    /// <summary>
    /// Адаптер запроса задолженности.
    /// </summary>
    public class DebtAdapter : BaseSmevSupplierAdapter
    {
        public DebtAdapter() : base(null, 27) { }

        protected override string NameMainTagQuery() { return "GetDebtRequest"; }

        protected override bool AllowUseAdapter { get { return true; } }

        public override ValidateResult CheckQuery(BaseSmevSupplierQuery query)
        {
            bool hasInn = LoadXMLFromQuery(query.XmlQuery, "Inn").Count > 0;
            // Message is filled in even when the check passes; it only matters when no Inn element
            // is found and IsValidate is false.
            return new ValidateResult { IsValidate = hasInn, Message = "Не указан ИНН плательщика (Inn)." };
        }

        protected override void Execute(BaseSmevSupplierQuery query)
        {
            // Indexing [0] relies on CheckQuery having rejected queries without an Inn before
            // Execute runs.
            Console.WriteLine("Запрос задолженности, ИНН: " + LoadXMLFromQuery(query.XmlQuery, "Inn")[0].InnerText);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Разбирает входящий запрос СМЭВ из файла и подписывает его данные.
        /// </summary>
        public static int Main(string[] args)
        {
            // The first argument must be the path of the request file; it is read outside the try,
            // so only a failed check gives exit code 1.
            string xml = File.ReadAllText(args[0]);
            try
            {
                new DebtAdapter().ParseQuery(new BaseSmevSupplierQuery { XmlQuery = xml });
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }

            CryptoProRegistration.Register();
            var certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stand-in.pfx"), "stand-in");
            // Whitespace is kept so that the printed document is the one the signature was
            // computed over.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var signature = SmevXmlSigner.ComputeSmev3Signature(doc, certificate, true, "SIGNED_BY_CONSUMER");
            // The document must contain a CallerInformationSystemSignature element; the first one
            // in any namespace receives the signature.
            doc.GetElementsByTagName("CallerInformationSystemSignature", "*")[0].AppendChild(signature);
            Console.WriteLine(doc.OuterXml);
            return 0;
        }
    }
}
