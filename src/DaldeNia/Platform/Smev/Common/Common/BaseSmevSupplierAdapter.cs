/*
 * Base for adapters that take an incoming SMEV supplier query as XML text, recognise it by one
 * main tag, optionally validate it and then process it. A subclass supplies the tag through
 * NameMainTagQuery, the on/off switch through AllowUseAdapter, the processing in Execute and, if
 * it needs one, a validation in CheckQuery. ParseQuery is the public entry point. A query that the
 * adapter does not claim is skipped silently, while a claimed query that fails CheckQuery throws.
 * The constructor loads the region's SMEV configuration before any subclass constructor body runs.
 */
using System;
using System.Xml;
using IS.DaldeNia.Platform.Core.Configuration.SMEVService;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Smev.Common.Common.Interface;
using IS.DaldeNia.Platform.Smev.Common.Common.Param;
using IS.DaldeNia.Platform.BLL.Common;

namespace IS.DaldeNia.Platform.Smev.Common.Common
{
    /// <summary>
    /// Базовый класс для адаптеров запросов
    /// </summary>
    public abstract class BaseSmevSupplierAdapter : IBaseSmevSupplierAdapter
    {
        protected UnitOfWorkBase UnitOfWork;
        protected readonly byte RegionCode;
        /// <summary>
        /// Основной тэг запроса
        /// </summary>
        /// <returns></returns>
        protected abstract string NameMainTagQuery();
        protected abstract bool AllowUseAdapter { get; }
        protected BaseSMEVServiceConfiguration baseSMEVServiceConfiguration;

        /// <summary>
        /// Парсит запрос
        /// </summary>
        /// <param name="query"></param>
        protected abstract void Execute(BaseSmevSupplierQuery query);

        /// <summary>
        /// Private, so every subclass must chain to the public constructor that stores the unit of
        /// work and loads the configuration.
        /// </summary>
        private BaseSmevSupplierAdapter() { }

        public BaseSmevSupplierAdapter(UnitOfWorkBase unitOfWork, byte regionCode)
        {
            RegionCode = regionCode;
            UnitOfWork = unitOfWork;
            SMEVServiceConfigurationFactory factory = new SMEVServiceConfigurationFactory(RegionCode);
            baseSMEVServiceConfiguration = factory.GetDisplayFormSettings();
        }

        /// <summary>
        /// Проверка  принадлежности входящего запроса текущему адаптеру.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected bool CheckTypeQuery(string query)
        {
            // A disabled adapter returns false before LoadXml runs, so its query text is never
            // parsed.
            if (AllowUseAdapter)
            {
                var elements = LoadXMLFromQuery(query,NameMainTagQuery());
                if (elements.Count > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Загружает все элементы с указанным тегом.
        /// </summary>
        /// <param name="query">Запрос</param>
        /// <param name="tag">Тег</param>
        /// <returns></returns>
        protected XmlNodeList LoadXMLFromQuery(string query, string tag)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(query);
            // The tag is matched against the element's qualified name, so it must carry the same
            // prefix the query uses; a query with no such element gives an empty list and is not
            // claimed.
            return doc.GetElementsByTagName(tag);
        }


        public void ParseQuery(BaseSmevSupplierQuery query)
        {
            if (CheckTypeQuery(query.XmlQuery))
            {
                ValidateResult checkResult = CheckQuery(query);
                if (!checkResult.IsValidate)
                {
                    // Execute is not reached for an invalid query; the caller gets an
                    // ArgumentException carrying the validation message.
                    throw new ArgumentException("Ошибка в запросе. " + Environment.NewLine + checkResult.Message);
                }
                Execute(query);
            }
        }

        /// <summary>
        /// Осуществляет проверку запроса
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual ValidateResult CheckQuery(BaseSmevSupplierQuery query) { return new ValidateResult() { IsValidate = true }; }

    }
}
