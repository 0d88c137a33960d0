/*
 * Static MariaDB access through MySqlConnector. Every public method ends in Run, which binds
 * ParamData values, executes a callback and turns any exception into false plus its message. No
 * connection or transaction is shared between calls, so values tied to one session, such as
 * LAST_INSERT_ID, are read inside the same callback. Insert, UpData and Delete build their SQL
 * from ParamData names and bind the values under numbered parameter names.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using MySqlConnector;

namespace DataLinkMesWork
{
    /// <summary>
    /// MesWork 数据库访问层（MariaDB）。每次调用都用 App.config 中名为 MesWork 的连接字符串打开自己的连接。
    /// </summary>
    public class DataLink
    {
        /// <summary>
        /// Only InitSystem sets this flag, so it reflects the last connectivity check and not the
        /// outcome of later calls.
        /// </summary>
        public static bool InitSystemIsOk;

        /// <summary>
        /// Stays null until the first Run, then keeps the string for the life of the process; a
        /// changed config file takes effect only after a restart.
        /// </summary>
        private static string connectionString;

        /// <summary>
        /// 直接打开程序的配置文件读取：Mono 的 System.Web（如 HttpUtility）一经使用就替换 ConfigurationManager 的配置来源，
        /// 之后 ConfigurationManager.ConnectionStrings 读不到 App.config
        /// </summary>
        private static string ConnectionString
        {
            get
            {
                if (connectionString == null)
                    connectionString = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["MesWork"].ConnectionString;
                return connectionString;
            }
        }

        /// <summary>
        /// 检查数据库是否应答，设置 InitSystemIsOk
        /// </summary>
        public static bool InitSystem(out string sError)
        {
            // The scalar result is discarded; only whether opening the connection and running the
            // query throws matters.
            InitSystemIsOk = Run("SELECT 1", false, null, cmd => cmd.ExecuteScalar(), out sError);
            return InitSystemIsOk;
        }

        /// <summary>
        /// 打开连接、建立命令并执行 work。存储过程的参数由数据库给出，调用中没有的参数按 NULL 传递。
        /// </summary>
        private static bool Run(string text, bool procedure, ParamData[] paramData, Action<MySqlCommand> work, out string sError)
        {
            sError = "";
            try
            {
                // The using blocks close the command and the connection once work returns or
                // throws.
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                using (MySqlCommand cmd = new MySqlCommand(text, conn))
                {
                    // The connection opens before DeriveParameters, which reads the procedure's
                    // parameter list from the server.
                    conn.Open();
                    if (procedure)
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        MySqlCommandBuilder.DeriveParameters(cmd);
                        foreach (MySqlParameter p in cmd.Parameters)
                            p.Value = DBNull.Value;
                    }
                    // A null paramData binds nothing, so a procedure then runs with all parameters
                    // NULL.
                    if (paramData != null)
                    {
                        foreach (ParamData pd in paramData)
                        {
                            if (procedure)
                                cmd.Parameters[pd.name].Value = pd.value ?? DBNull.Value;
                            else
                                cmd.Parameters.AddWithValue("@" + pd.name, pd.value ?? DBNull.Value);
                        }
                    }
                    // work must read all its results now, because the connection closes as soon as
                    // it returns. Fill loads whole tables for that reason.
                    work(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception type, inner exception and stack trace
                // are lost.
                sError = ex.Message;
                return false;
            }
        }

        private static DataTable Fill(MySqlCommand cmd)
        {
            DataTable dt = new DataTable();
            new MySqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        private static long LastInsertId(MySqlCommand cmd)
        {
            // The query runs on the caller's open connection because LAST_INSERT_ID is per
            // session. A fresh Run would open a new session and get 0, and the result is also 0
            // when the statement created no auto-increment value.
            return Convert.ToInt64(new MySqlCommand("SELECT LAST_INSERT_ID()", cmd.Connection).ExecuteScalar());
        }

        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out string sError)
        {
            // paramData is passed by ref but never reassigned.
            return Run(procedureName, true, paramData, cmd => cmd.ExecuteNonQuery(), out sError);
        }

        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out long index, out string sError)
        {
            long id = 0;
            // An out parameter cannot be assigned inside a lambda, so the id passes through the
            // captured local and is copied out afterwards. The same pattern is used by the
            // overloads below.
            bool ok = Run(procedureName, true, paramData, cmd => { cmd.ExecuteNonQuery(); id = LastInsertId(cmd); }, out sError);
            index = id;
            return ok;
        }

        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out DataTable dt, out string sError)
        {
            DataTable result = null;
            // dt comes back null if Run fails before Fill completes.
            bool ok = Run(procedureName, true, paramData, cmd => result = Fill(cmd), out sError);
            dt = result;
            return ok;
        }

        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out DataSet ds, out string sError)
        {
            DataSet result = new DataSet();
            bool ok = Run(procedureName, true, paramData, cmd => new MySqlDataAdapter(cmd).Fill(result), out sError);
            // On failure any partly filled DataSet is dropped and ds is null.
            ds = ok ? result : null;
            return ok;
        }

        /// <summary>
        /// 以 SqlParameter 调用存储过程：结果行放入 dt，错误文本放入 errorMsg，输出参数写回 sqlParams
        /// </summary>
        public static bool ExecuteStoredProcedure(string procedureName, ref SqlParameter[] sqlParams, ref DataTable dt, ref string errorMsg)
        {
            // given is the caller's array, so values written into its SqlParameter objects below
            // reach the caller without reassigning sqlParams.
            SqlParameter[] given = sqlParams;
            ParamData[] paramData = new ParamData[given.Length];
            for (int i = 0; i < given.Length; i++)
            {
                // The SQL Server parameter names lose their leading @ to match the ParamData
                // convention; for example "@Code" becomes "Code".
                paramData[i].name = given[i].ParameterName.TrimStart('@');
                // Output parameters are sent as NULL. Input and InputOutput parameters send their
                // Value.
                paramData[i].value = given[i].Direction == ParameterDirection.Output ? null : given[i].Value;
            }
            DataTable result = null;
            string sError;
            bool ok = Run(procedureName, true, paramData, cmd =>
            {
                result = Fill(cmd);
                // This runs after Fill has read the results. It copies back every parameter that
                // is not pure Input, which covers Output, InputOutput and ReturnValue.
                foreach (SqlParameter p in given)
                    if (p.Direction != ParameterDirection.Input)
                        p.Value = cmd.Parameters[p.ParameterName.TrimStart('@')].Value;
            }, out sError);
            dt = result;
            errorMsg = sError;
            return ok;
        }

        public static bool ExecuteStoredProcedure(string procedureName, ref SqlParameter[] sqlParams, ref string errorMsg)
        {
            DataTable dt = null;
            // The rows are read and then thrown away; only the output parameters and the error
            // text reach the caller.
            return ExecuteStoredProcedure(procedureName, ref sqlParams, ref dt, ref errorMsg);
        }

        public static bool ExecuteDataset(string sql, out DataSet ds)
        {
            DataSet result = new DataSet();
            string sError;
            // The error text is dropped; ds is null on failure.
            bool ok = Run(sql, false, null, cmd => new MySqlDataAdapter(cmd).Fill(result), out sError);
            ds = ok ? result : null;
            return ok;
        }

        public static bool ExecuteNonQuery(string sql)
        {
            string sError;
            return Run(sql, false, null, cmd => cmd.ExecuteNonQuery(), out sError);
        }

        public static bool ExecuteOutNum(string sql, out int count)
        {
            int n = 0;
            string sError;
            // n is the number of affected rows the server reports; count stays 0 if the call
            // fails.
            bool ok = Run(sql, false, null, cmd => n = cmd.ExecuteNonQuery(), out sError);
            count = n;
            return ok;
        }

        public static bool ExecuteSql(string sql, out string sError)
        {
            return Run(sql, false, null, cmd => cmd.ExecuteNonQuery(), out sError);
        }

        public static bool ExecuteSql(string sql, ref ParamData[] paramData, out string sError)
        {
            return Run(sql, false, paramData, cmd => cmd.ExecuteNonQuery(), out sError);
        }

        public static bool ExecuteSql(string sql, out DataTable dt, out string sError)
        {
            ParamData[] paramData = null;
            // A null parameter array binds nothing, so the SQL must not contain placeholders.
            return ExecuteSql(sql, ref paramData, out dt, out sError);
        }

        public static bool ExecuteSql(string sql, ref ParamData[] paramData, out DataTable dt, out string sError)
        {
            DataTable result = null;
            bool ok = Run(sql, false, paramData, cmd => result = Fill(cmd), out sError);
            dt = result;
            return ok;
        }

        /// <summary>
        /// 分页查询：返回第 pagecurrent 页（每页 pagesize 行）、总行数和总页数
        /// </summary>
        public static bool ExecPageQueryMesWork(string tbname, string fieldkey, string where, string fieldshow, string fieldorder,
            string fieldgroup, int pagecurrent, int pagesize, out int pagecount, out int itemcount, out DataTable dt)
        {
            // The out values are set first so that an early return on a failed count still leaves
            // them at 0, 0 and null.
            pagecount = 0;
            itemcount = 0;
            dt = null;
            // Blank where or fieldgroup clauses are left out. The SQL is built by joining the
            // caller's text fragments as they are given.
            string body = " FROM " + tbname + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where)
                + (string.IsNullOrWhiteSpace(fieldgroup) ? "" : " GROUP BY " + fieldgroup);
            string sError;
            DataTable count;
            // Counting over a derived table counts groups when GROUP BY is present, so 100 rows in
            // 7 groups give itemcount 7.
            if (!ExecuteSql("SELECT COUNT(*) FROM (SELECT " + fieldshow + body + ") t", out count, out sError)) return false;
            itemcount = Convert.ToInt32(count.Rows[0][0]);
            // This is ceiling division; pagesize must be at least 1. For example, 23 items at 10
            // per page give (23 + 9) / 10 = 3 pages.
            pagecount = (itemcount + pagesize - 1) / pagesize;
            // Without fieldorder the pages are sorted by fieldkey, so page boundaries stay fixed
            // between calls.
            string order = " ORDER BY " + (string.IsNullOrWhiteSpace(fieldorder) ? fieldkey : fieldorder);
            // pagecurrent starts at 1. Page 3 at 10 per page becomes LIMIT 20,10, which holds
            // items 21 to 30, or only 21 to 23 when there are 23.
            return ExecuteSql("SELECT " + fieldshow + body + order + " LIMIT " + (pagecurrent - 1) * pagesize + "," + pagesize, out dt, out sError);
        }

        /// <summary>
        /// 把 paramData 的列名写成 `列`=@前缀序号 并用 separator 连接，值作为参数
        /// </summary>
        private static string Columns(ParamData[] paramData, string prefix, string separator)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < paramData.Length; i++)
                sb.Append(i > 0 ? separator : "").Append("`" + paramData[i].name + "`=@" + prefix + i);
            return sb.ToString();
        }

        /// <summary>
        /// This returns a copy named prefix plus position, with the values unchanged, so the
        /// parameter names always match what Columns wrote for the same prefix.
        /// </summary>
        private static ParamData[] Renamed(ParamData[] paramData, string prefix)
        {
            ParamData[] result = new ParamData[paramData.Length];
            for (int i = 0; i < paramData.Length; i++)
            {
                result[i].name = prefix + i;
                result[i].value = paramData[i].value;
            }
            return result;
        }

        public static bool Insert(string tableName, ParamData[] paramData, out string sError)
        {
            long id;
            return Insert(tableName, paramData, out id, out sError);
        }

        public static bool Insert(string tableName, ParamData[] paramData, out long id, out string sError)
        {
            long newId = 0;
            // Uses MariaDB's INSERT … SET form. The id is read on the same connection right after
            // the insert.
            bool ok = Run("INSERT INTO `" + tableName + "` SET " + Columns(paramData, "v", ","), false, Renamed(paramData, "v"),
                cmd => { cmd.ExecuteNonQuery(); newId = LastInsertId(cmd); }, out sError);
            id = newId;
            return ok;
        }

        /// <summary>
        /// 把 dt 的每一行插入 dt.TableName 表，列名取自 dt 的列
        /// </summary>
        public static bool Insert(DataTable dt, out string sError)
        {
            sError = "";
            // Each row is a separate Insert on its own connection with no transaction. The first
            // failure stops the loop, and rows inserted before it remain. An empty table returns
            // true.
            foreach (DataRow row in dt.Rows)
            {
                ParamData[] paramData = new ParamData[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    paramData[i].name = dt.Columns[i].ColumnName;
                    // A DBNull cell is passed through unchanged and is stored as NULL.
                    paramData[i].value = row[i];
                }
                if (!Insert(dt.TableName, paramData, out sError)) return false;
            }
            return true;
        }

        public static bool UpData(string tableName, ParamData[] paramSet, ParamData[] paramWhere, out string sError)
        {
            // The different s and w prefixes keep names from colliding when one column is both set
            // and filtered: Name becomes @s0 in SET and @w0 in WHERE.
            ParamData[] all = new ParamData[paramSet.Length + paramWhere.Length];
            Renamed(paramSet, "s").CopyTo(all, 0);
            Renamed(paramWhere, "w").CopyTo(all, paramSet.Length);
            return Run("UPDATE `" + tableName + "` SET " + Columns(paramSet, "s", ",") + " WHERE " + Columns(paramWhere, "w", " AND "),
                false, all, cmd => cmd.ExecuteNonQuery(), out sError);
        }

        public static bool Delete(string tableName, ParamData[] paramWhere, out string sError)
        {
            // An empty paramWhere leaves nothing after WHERE. The server rejects that statement,
            // so no rows are deleted and false is returned.
            return Run("DELETE FROM `" + tableName + "` WHERE " + Columns(paramWhere, "w", " AND "), false, Renamed(paramWhere, "w"),
                cmd => cmd.ExecuteNonQuery(), out sError);
        }
    }
}
