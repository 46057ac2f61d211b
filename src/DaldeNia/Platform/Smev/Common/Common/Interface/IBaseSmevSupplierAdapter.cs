namespace IS.DaldeNia.Platform.Smev.Common.Common.Interface
{
    /// <summary>
    /// Contract for processing an incoming request: first CheckQuery validates it, then ParseQuery
    /// parses it.
    /// </summary>
    public interface IBaseSmevSupplierAdapter
    {
        /// <summary>
        /// Проверка документа запроса.
        /// </summary>
        BLL.Common.ValidateResult CheckQuery(Param.BaseSmevSupplierQuery query);

        /// <summary>
        /// Разбор документа запроса.
        /// </summary>
        void ParseQuery(Param.BaseSmevSupplierQuery query);
    }
}
