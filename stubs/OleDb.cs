// Jet OLE DB 提供程序的替身（stand-in）：Mono 的 System.Data.OleDb 没有实现，Jet 引擎也只在 Windows 上有。
// 只含 src/ 调用到的成员，转交给 Mono.Data.Sqlite：连接串的 Data Source 是一个 SQLite 文件，密码接受但不检查。
// 保留 Jet 的两种行为：参数按 @名字 在 SQL 中出现的顺序按位置绑定，不看名字；
// UNION ALL 之后带括号的 SELECT 去掉括号（SQLite 不接受）。
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection connection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Only Data Source is read; a provider or password in the string is ignored, unlike
            // the real OleDbConnection, which hands the string to the named OLE DB provider.
            connection = new SqliteConnection("Data Source=" + builder["Data Source"] + ";FailIfMissing=True");
        }

        public void Open()
        {
            connection.Open();
        }
    }

    public class OleDbParameter
    {
        internal string name;
        internal object value;

        public OleDbParameter(string name, object value)
        {
            this.name = name;
            this.value = value;
        }
    }

    public class OleDbParameterCollection
    {
        internal List<OleDbParameter> items = new List<OleDbParameter>();

        public OleDbParameter Add(OleDbParameter parameter)
        {
            items.Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string name, object value)
        {
            return Add(new OleDbParameter(name, value));
        }
    }

    public class OleDbCommand : IDisposable
    {
        private static readonly Regex unionSelect = new Regex(@"union\s+all\s*\(\s*select", RegexOptions.IgnoreCase);
        private static readonly Regex namedParameter = new Regex(@"@\w+");

        private string commandText;
        private OleDbConnection conn;
        private SqliteCommand command;

        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText;
            this.conn = connection;
        }

        public OleDbDataReader ExecuteReader()
        {
            command = new SqliteCommand(toSqlite(commandText), conn.connection);
            foreach (OleDbParameter p in Parameters.items)
            {
                command.Parameters.Add(new SqliteParameter { Value = p.value });
            }
            return new OleDbDataReader(command.ExecuteReader());
        }

        /// <summary>
        /// Jet 的 SQL 转为 SQLite：去掉 UNION ALL 后 SELECT 的括号，@名字 换成按位置的 ?
        /// </summary>
        internal static string toSqlite(string sql)
        {
            // Unlike the real OleDbCommand, which sends the text unchanged, this rewrites it: only
            // the first "union all (" is unwrapped, dropping its "(" and the ")" that brings the
            // depth back to zero, so "union all (select a)" becomes "union all select a".
            Match m = unionSelect.Match(sql);
            if (m.Success)
            {
                int open = sql.IndexOf('(', m.Index);
                int depth = 0;
                int close = open;
                for (; close < sql.Length; close++)
                {
                    if (sql[close] == '(') depth++;
                    else if (sql[close] == ')' && --depth == 0) break;
                }
                sql = sql.Substring(0, open) + sql.Substring(open + 1, close - open - 1) + sql.Substring(close + 1);
            }
            return namedParameter.Replace(sql, "?");
        }

        public void Dispose()
        {
            if (command != null)
            {
                command.Dispose();
            }
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private SqliteDataReader reader;
        private bool hasRows;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
            // Jet 的 HasRows 读完之后仍为真；SQLite 的读完即为假，所以先记下
            this.hasRows = reader.HasRows;
        }

        public bool HasRows
        {
            get { return hasRows; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public string GetString(int i)
        {
            return reader.GetString(i);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
