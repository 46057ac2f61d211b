namespace IS.DaldeNia.Platform.Core.Configuration.SMEVService
{
    /// <summary>
    /// Настройки сервиса СМЭВ.
    /// </summary>
    public class BaseSMEVServiceConfiguration
    {
    }
}
