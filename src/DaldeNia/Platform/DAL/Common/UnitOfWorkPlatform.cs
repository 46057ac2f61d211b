using System;
using System.Collections.Generic;
using Npgsql;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Единица работы с базой данных платформы (PostgreSQL).
    /// </summary>
    public class UnitOfWorkPlatform : UnitOfWorkBase, IDisposable
    {
        private readonly NpgsqlConnection connection;

        /// <summary>
        /// Вставки строк, созданных через DAO и ещё не сохранённых.
        /// </summary>
        private readonly List<Action<NpgsqlConnection>> inserts = new List<Action<NpgsqlConnection>>();

        /// <summary>
        /// Открывает подключение к базе данных.
        /// </summary>
        /// <param name="serverName">Сервер</param>
        /// <param name="databaseName">База данных</param>
        /// <param name="dbAdminLogin">Логин</param>
        /// <param name="dbAdminPassword">Пароль</param>
        public UnitOfWorkPlatform(string serverName, string databaseName, string dbAdminLogin, string dbAdminPassword)
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = serverName,
                Database = databaseName,
                Username = dbAdminLogin,
                Password = dbAdminPassword
            };
            connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
        }

        /// <summary>
        /// Добавляет вставку строки, выполняемую при сохранении.
        /// </summary>
        internal void AddInsert(Action<NpgsqlConnection> insert)
        {
            inserts.Add(insert);
        }

        /// <summary>
        /// Сохраняет созданные строки в одной транзакции; каждая строка получает свой Id из базы.
        /// </summary>
        public void SaveChangesWithoutCheck()
        {
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var insert in inserts)
                    insert(connection);
                transaction.Commit();
            }
            inserts.Clear();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
