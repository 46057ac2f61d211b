namespace IS.DaldeNia.Platform.Core.Configuration.SMEVService
{
    /// <summary>
    /// Фабрика настроек сервиса СМЭВ для региона.
    /// </summary>
    public class SMEVServiceConfigurationFactory
    {
        /// <param name="regionCode">Код региона</param>
        public SMEVServiceConfigurationFactory(byte regionCode)
        {
        }

        /// <summary>
        /// Возвращает настройки сервиса СМЭВ.
        /// </summary>
        public BaseSMEVServiceConfiguration GetDisplayFormSettings()
        {
            return new BaseSMEVServiceConfiguration();
        }
    }
}
