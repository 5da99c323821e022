using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace GovernMetadata.Model
{
    /// <summary>
    /// The container that reading features use: the same database and sets, and raw SQL queries.
    /// </summary>
    public class GovernMetadataQueryContainer : GovernMetadataContainer
    {
        /// <summary>
        /// Runs the SQL on this container's connection and returns one list of records per result set.
        /// </summary>
        public List<List<IDataRecord>> ExecuteSqlQueryCommand(string sql, CommandType commandType, SqlParameter[] parameters)
        {
            var connection = Database.Connection;
            var opened = connection.State != ConnectionState.Open;
            if (opened)
                connection.Open();

            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.Parameters.AddRange(parameters);

                    using (var reader = command.ExecuteReader())
                    {
                        var resultSets = new List<List<IDataRecord>>();
                        do
                        {
                            resultSets.Add(reader.Cast<IDataRecord>().ToList());
                        } while (reader.NextResult());
                        return resultSets;
                    }
                }
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }
    }
}
