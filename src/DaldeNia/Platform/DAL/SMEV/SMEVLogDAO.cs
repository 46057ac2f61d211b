/*
 * Create hands back a new SMEVLog at once but defers its INSERT by queueing a closure on the unit
 * of work, which runs it inside SaveChangesWithoutCheck's transaction; until then Id stays 0.
 */
using IS.DaldeNia.Platform.DAL.Common;
using Npgsql;

namespace IS.DaldeNia.Platform.DAL.SMEV
{
    /// <summary>
    /// Доступ к логу запросов СМЭВ (таблица smev_log, схема в SMEVLog.sql).
    /// </summary>
    public class SMEVLogDAO
    {
        private readonly UnitOfWorkPlatform unitOfWork;

        public SMEVLogDAO(UnitOfWorkPlatform unitOfWork)
        {
            this.unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Создаёт строку лога; она вставляется при SaveChangesWithoutCheck единицы работы.
        /// </summary>
        public SMEVLog Create()
        {
            var smevLog = new SMEVLog();
            // The closure reads smevLog only when run, so values the caller sets after Create are
            // the ones inserted.
            unitOfWork.AddInsert(connection =>
            {
                using (var command = new NpgsqlCommand(
                    "INSERT INTO smev_log (date_query, type, url) VALUES (@dateQuery, @type, @url) RETURNING id", connection))
                {
                    command.Parameters.AddWithValue("dateQuery", smevLog.DateQuery);
                    command.Parameters.AddWithValue("type", smevLog.Type);
                    command.Parameters.AddWithValue("url", smevLog.Url);
                    // RETURNING id makes ExecuteScalar yield the new key, which is written back
                    // onto the caller's object.
                    smevLog.Id = (int)command.ExecuteScalar();
                }
            });
            return smevLog;
        }
    }
}
