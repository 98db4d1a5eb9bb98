/*
 * Keeps cartes in a single SQLite table, keyed by CarteID. The constructor creates the file and
 * the table if they are missing. Each public call opens its own connection, runs one statement
 * through Execute or Query, and closes it again. Command binds $id on every statement, and Execute
 * also binds $carte, even where the SQL does not use them. For example, GetList binds $id to 0.
 */
using System.Collections.Generic;

using Microsoft.Data.Sqlite;
using Solredex.CC.MainModel;

namespace Solredex.CC.MainService
{
    /// <summary> 本地名片库 (SQLite)
    /// 
    /// </summary>
    public class UserInfoDAL
    {
        private readonly string connectionString;

        public UserInfoDAL(string dbFile)
        {
            // The builder quotes the file path. By default the file is opened read-write and
            // created when absent.
            connectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString();
            // Neither the 0 nor the null is referenced by the CREATE statement.
            Execute("CREATE TABLE IF NOT EXISTS Carte (CarteID INTEGER PRIMARY KEY, Carte BLOB NOT NULL)", 0, null);
        }

        /// <summary> 保存名片，替换同 CarteID 的名片
        /// </summary>
        public void Create(CarteInfoModel model)
        {
            Execute("INSERT OR REPLACE INTO Carte (CarteID, Carte) VALUES ($id, $carte)", model.CarteID, model.Carte);
        }

        public void Update(CarteInfoModel model)
        {
            // When no row has this ID, zero rows change and nothing is inserted, unlike Create.
            Execute("UPDATE Carte SET Carte = $carte WHERE CarteID = $id", model.CarteID, model.Carte);
        }

        public void Delete(long carteID)
        {
            // Deleting an ID that doesn't exist is a no-op.
            Execute("DELETE FROM Carte WHERE CarteID = $id", carteID, null);
        }

        public CarteInfoModel GetModel(long carteID)
        {
            List<CarteInfoModel> list = Query("SELECT CarteID, Carte FROM Carte WHERE CarteID = $id", carteID);
            // Because CarteID is the primary key, at most one row can match.
            return list.Count > 0 ? list[0] : null;
        }

        public List<CarteInfoModel> GetList()
        {
            return Query("SELECT CarteID, Carte FROM Carte", 0);
        }

        private void Execute(string sql, long carteID, byte[] carte)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, sql, carteID))
            {
                // A null carte binds SQL NULL. Create or Update with a null Carte then violates
                // NOT NULL and throws SqliteException.
                command.Parameters.AddWithValue("$carte", (object)carte ?? System.DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        private List<CarteInfoModel> Query(string sql, long carteID)
        {
            List<CarteInfoModel> list = new List<CarteInfoModel>();
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = Command(connection, sql, carteID))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // BLOB columns come back as byte[], so the cast holds for every stored row.
                    list.Add(new CarteInfoModel() { CarteID = reader.GetInt32(0), Carte = (byte[])reader[1] });
                }
            }
            return list;
        }

        private SqliteConnection Open()
        {
            // Opened here and disposed by the caller's using block.
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, long carteID)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("$id", carteID);
            return command;
        }
    }
}
