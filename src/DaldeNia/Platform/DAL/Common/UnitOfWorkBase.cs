namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Базовый класс единицы работы с базой данных.
    /// </summary>
    public abstract class UnitOfWorkBase
    {
    }
}
