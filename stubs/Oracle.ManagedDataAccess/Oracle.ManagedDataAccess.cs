// Stand-in for the Oracle client (Oracle.ManagedDataAccess): no Oracle server can be had here, so it keeps
// only the members that src/main.cs calls and hands the work on to PostgreSQL through Npgsql. A stored
// procedure becomes CALL name(p => @p, ...) and the row that CALL returns fills the output parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Types
{
    public class OracleClob
    {
        internal readonly StringBuilder Text = new StringBuilder();

        public OracleClob(Client.OracleConnection connection)
        {
        }

        public void Write(char[] buffer, int offset, int count)
        {
            Text.Append(buffer, offset, count);
        }
    }
}

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Int64, Varchar2, Clob
    }

    public class OracleConnection
    {
        internal readonly NpgsqlConnection Connection;

        // The connection string keeps its Oracle form: User Id, Password, Data Source=host:port/service.
        // The service names the PostgreSQL database.
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string[] source = oracle["Data Source"].ToString().Split('/');
            string[] hostPort = source[0].Split(':');
            NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder
            {
                Host = hostPort[0],
                Port = int.Parse(hostPort[1]),
                Database = source[1],
                Username = oracle["User Id"].ToString(),
                Password = oracle["Password"].ToString()
            };
            Connection = new NpgsqlConnection(postgres.ConnectionString);
        }

        public void Open()
        {
            Connection.Open();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(this);
        }
    }

    public class OracleCommand : IDisposable
    {
        private readonly OracleConnection connection;

        public bool BindByName { get; set; }
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        internal OracleCommand(OracleConnection pConnection)
        {
            connection = pConnection;
        }

        // Calls the stored procedure named by CommandText. Output parameters go in as NULL of their type, and
        // the columns of the returned row are copied into the InputOutput and Output parameters by name.
        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand cmd = connection.Connection.CreateCommand())
            {
                cmd.CommandText = "CALL " + CommandText + "("
                    + string.Join(", ", Parameters.Select(p => p.ParameterName + " => @" + p.ParameterName)) + ")";
                foreach (OracleParameter p in Parameters)
                {
                    cmd.Parameters.Add(new NpgsqlParameter(p.ParameterName, p.NpgsqlDbType)
                    {
                        Value = p.Direction == ParameterDirection.Output ? DBNull.Value : p.PostgresValue()
                    });
                }
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            OracleParameter p = Parameters.FirstOrDefault(x => x.Direction != ParameterDirection.Input
                                && string.Equals(x.ParameterName, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                            if (p != null)
                                p.Value = reader.GetValue(i);
                        }
                    }
                }
            }
            return -1;
        }

        public DbDataReader ExecuteReader()
        {
            return new NpgsqlCommand(CommandText, connection.Connection).ExecuteReader();
        }

        public void Dispose()
        {
        }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string name, OracleDbType type, ParameterDirection direction)
        {
            OracleParameter p = new OracleParameter(name, type) { Direction = direction };
            Add(p);
            return p;
        }

        public OracleParameter Add(string name, OracleDbType type, int size)
        {
            OracleParameter p = new OracleParameter(name, type, size);
            Add(p);
            return p;
        }
    }

    public class OracleParameter
    {
        internal string ParameterName;
        internal OracleDbType OracleDbType;

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public object Value { get; set; }

        public OracleParameter(string name, OracleDbType type)
        {
            ParameterName = name;
            OracleDbType = type;
        }

        // The size is not enforced: PostgreSQL takes the whole value.
        public OracleParameter(string name, OracleDbType type, int size) : this(name, type)
        {
        }

        internal NpgsqlDbType NpgsqlDbType
        {
            get
            {
                switch (OracleDbType)
                {
                    case OracleDbType.Int64: return NpgsqlDbType.Bigint;
                    case OracleDbType.Clob: return NpgsqlDbType.Text;
                    default: return NpgsqlDbType.Varchar;
                }
            }
        }

        // An Int64 takes a number or a string of digits, a Clob sends the text written to it, and null is NULL.
        internal object PostgresValue()
        {
            if (Value == null || Value is DBNull)
                return DBNull.Value;
            switch (OracleDbType)
            {
                case OracleDbType.Int64: return Convert.ToInt64(Value);
                case OracleDbType.Clob: return ((OracleClob)Value).Text.ToString();
                default: return Value.ToString();
            }
        }
    }
}
