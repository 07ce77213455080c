/*
 * Stand-in for the maker's data layer (Bralerio.Shared.DataAccess.DataLib), which runs on SQL Server.
 * This one runs on MariaDB through MySqlConnector, with only the members this project calls.
 * "X.dbo.spName" is called as "X.spName"; every parameter of the procedure is given (NULL for those
 * the caller left out, as MariaDB has no default values), strings are cut to the caller's parameter
 * Size as SqlClient does, and INOUT values are copied back into the caller's parameters.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MySqlConnector;

namespace Bralerio.Shared.DataAccess
{
    public delegate void Connected(object sender);

    public class DataLib
    {
        private MySqlConnection connection;

        public event Connected connected;

        public string DBInUse { get; set; }
        public string DataSourceKey { get; set; }

        /// <param name="dataSourceKey">the key of a line "key=connection string" in the file</param>
        /// <param name="configFilePath">the file of connection strings, relative to the application's folder</param>
        public DataLib(string dataSourceKey, string configFilePath)
        {
            DataSourceKey = dataSourceKey;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFilePath);
            string line = File.ReadAllLines(path).FirstOrDefault(l => l.StartsWith(dataSourceKey + "="));
            if (line == null)
                throw new ArgumentException("No connection string for " + dataSourceKey + " in " + path);
            connection = new MySqlConnection(line.Substring(dataSourceKey.Length + 1));
            DBInUse = new MySqlConnectionStringBuilder(connection.ConnectionString).Database;
        }

        public IDbConnection GetConnection()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                connected?.Invoke(this);
            }
            return connection;
        }

        public void Close()
        {
            connection.Close();
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            using (MySqlCommand command = CreateCommand(commandType, commandText, parameters))
            {
                int rows = command.ExecuteNonQuery();
                CopyOutputValues(command, parameters);
                return rows;
            }
        }

        public DataSet ExecuteDataset(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            DataSet dataSet = new DataSet();
            using (MySqlCommand command = CreateCommand(commandType, commandText, parameters))
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
                adapter.Fill(dataSet);
                CopyOutputValues(command, parameters);
            }
            return dataSet;
        }

        private MySqlCommand CreateCommand(CommandType commandType, string commandText, IDbDataParameter[] parameters)
        {
            GetConnection();
            MySqlCommand command = new MySqlCommand(commandText.Trim().Replace(".dbo.", "."), connection);
            command.CommandType = commandType;
            if (commandType != CommandType.StoredProcedure)
                return command;
            MySqlCommandBuilder.DeriveParameters(command);
            foreach (MySqlParameter procedureParameter in command.Parameters)
            {
                IDbDataParameter given = Find(parameters, procedureParameter.ParameterName);
                procedureParameter.Value = given == null ? DBNull.Value : ValueOf(given);
            }
            return command;
        }

        private static object ValueOf(IDbDataParameter parameter)
        {
            object value = parameter.Value ?? DBNull.Value;
            string text = value as string;
            if (text != null && parameter.Size > 0 && text.Length > parameter.Size)
                value = text.Substring(0, parameter.Size);
            return value;
        }

        private static IDbDataParameter Find(IDbDataParameter[] parameters, string name)
        {
            return (parameters ?? new IDbDataParameter[0]).FirstOrDefault(
                p => string.Equals(p.ParameterName.TrimStart('@'), name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        }

        private static void CopyOutputValues(MySqlCommand command, IDbDataParameter[] parameters)
        {
            foreach (MySqlParameter procedureParameter in command.Parameters)
            {
                if (procedureParameter.Direction == ParameterDirection.Input)
                    continue;
                IDbDataParameter given = Find(parameters, procedureParameter.ParameterName);
                if (given != null && given.Direction != ParameterDirection.Input)
                    given.Value = procedureParameter.Value;
            }
        }
    }
}
