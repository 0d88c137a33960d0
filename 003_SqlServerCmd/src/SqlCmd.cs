using System.Data;
using DataLinkMesWork;

namespace SqlServerCmd
{
    /// <summary>
    /// Static facade over DataLink. Every wrapper discards the error text, so callers only see a
    /// bool, and out values are reset before the call so a failed init still leaves them defined.
    /// </summary>
    public class SqlCmd
    {

        /// <summary>
        /// Initialises DataLink lazily on first use; later calls skip init once InitSystemIsOk is
        /// true. If init fails, it is retried on every call.
        /// </summary>
        static bool InitSystem()
        {
            string sError;
            if (!DataLink.InitSystemIsOk)
            {
                // The init error text is dropped; the caller learns only that InitSystemIsOk
                // stayed false.
                DataLink.InitSystem(out sError);
            }
            return DataLink.InitSystemIsOk;
        }

        /// <summary>
        /// 执行存储过程（用参数名和对应参数值形式执行一个存储过程）
        /// </summary>
        /// <param name="procedureName">存储过成名</param>
        /// <param name="paramData">存储过程参数</param> 
        /// <returns>执行是否成功</returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData)
        {
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteStoredProcedure(procedureName, ref paramData, out sError);
        }

        /// <summary>
        /// 执行插入类存储过程（用参数名和对应参数值形式执行一个存储过程），返回最后插入数据的ID
        /// </summary>
        /// <param name="procedureName">存储过成名</param>
        /// <param name="paramData">存储过程参数</param> 
        /// <param name="index">返回插入ID</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out long index)
        {
            // Out values must be assigned before the early return below, so they default to 0 or
            // null on failure.
            index = 0;
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteStoredProcedure(procedureName, ref paramData, out index, out sError);
        }

        /// <summary>
        /// 执行查询存储过程（用参数名和对应参数值形式执行一个存储过程）
        /// </summary>
        /// <param name="procedureName">存储过成名</param>
        /// <param name="paramData">存储过程参数</param>
        /// <param name="dt">查询结果</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out DataTable dt)
        {
            dt = null;
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteStoredProcedure(procedureName, ref paramData, out dt, out sError);
        }

        /// <summary>
        /// 执行查询存储过程（用参数名和对应参数值形式执行一个存储过程）
        /// </summary>
        /// <param name="procedureName">存储过成名</param>
        /// <param name="paramData">存储过程参数</param>
        /// <param name="ds">查询结果集</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteStoredProcedure(string procedureName, ref ParamData[] paramData, out DataSet ds)
        {
            ds = null;
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteStoredProcedure(procedureName, ref paramData, out ds, out sError);
        }

        /// <summary>
        /// 执行 sql 语句，取得查询数据集
        /// </summary>
        /// <param name="sql">语句</param>
        /// <param name="dt">查询数据集</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteDataset(string sql, out DataTable dt)
        {
            dt = null;
            DataSet ds;
            if (!InitSystem()) return false;

            // The result of DataLink.ExecuteDataset is passed back as is, even when no table was
            // returned; dt can be null while the method returns true.
            bool result = DataLink.ExecuteDataset(sql, out ds);
            if (ds != null)
            {
                // Only the first table is kept. Any further result sets from a multi-statement
                // query are dropped.
                if (ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                }
            }
            return result;
        }
        /// <summary>
        /// 执行 sql 语句
        /// </summary>
        /// <param name="sql">语句</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteNonQuery(string sql)
        {
            if (!InitSystem()) return false;
            return DataLink.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// 执行 sql 语句 返回受影响的行数
        /// </summary>
        /// <param name="sql">语句</param>
        /// <param name="count">受影响的行数</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteOutNum(string sql,out int count)
        {
            count = 0;
            if (!InitSystem()) return false;
            return DataLink.ExecuteOutNum(sql, out count);
        }
        /// <summary>
        /// 执行 sql 语句
        /// </summary>
        /// <param name="sql">语句</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteSql(string sql)
        {
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteSql(sql, out sError);
        }

        /// <summary>
        /// 执行 sql 语句（用参数名和对应参数值形式执行一语句）
        /// </summary>
        /// <param name="sql">语句</param>
        /// <param name="paramData">存储过程参数</param> 
        /// <returns>执行是否成功</returns>
        public static bool ExecuteSql(string sql, ref ParamData[] paramData)
        {
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteSql(sql, ref paramData, out sError);
        }

        /// <summary>
        /// 执行查询 sql 语句 返回查询结果集
        /// </summary>
        /// <param name="sql">语句</param>
        /// <param name="dt">查询结果集</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteSql(string sql,out DataTable dt)
        {
            dt = null;
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteSql(sql,out dt, out sError);
        }

        /// <summary>
        /// 执行查询 sql 语句
        /// </summary>
        /// <param name="sql">语句</param>
        /// <param name="paramData">存储过程参数</param> 
        /// <param name="dt">查询结果集</param>
        /// <returns>执行是否成功</returns>
        public static bool ExecuteSql(string sql, ref ParamData[] paramData, out DataTable dt)
        {
            dt = null;
            string sError;
            if (!InitSystem()) return false;
            return DataLink.ExecuteSql(sql, ref paramData, out dt, out sError);
        }

        /// <summary>
        /// 返回分页查询结果集
        /// </summary>
        /// <param name="tbname">表名，可输入多个表名组成的关联表名，注意是从 from 后面开始的内容</param>
        /// <param name="fieldkey">关键列字段集合，可输入多个字段集合，注意是主键列的集合</param>
        /// <param name="where">查询条件允许为空，注意从 where 开始的内容，不要带where关键字</param>
        /// <param name="fieldshow">查询显示列字段集合，可输入多个列的集合</param>
        /// <param name="fieldorder">排序的列字段的集合，注意不带order by关键字</param>
        /// <param name="fieldgroup">分组的列字段集合，注意不带group by关键字</param>
        /// <param name="pagecurrent">当前页</param>
        /// <param name="pagesize">每页行数</param>
        /// <param name="pagecount">总页数</param>
        /// <param name="itemcount">总行数</param>
        /// <param name="dt">当前页数据集</param>
        /// <returns>调用是否成功。pagecount 值小于等于0时，表示出错</returns>
        /// <remarks>注意 大于或等于2005版本的数据库请勿调用此函数</remarks>
        public static bool ExecPageQueryMesWork(string tbname, string fieldkey, string where, string fieldshow,
            string fieldorder,
           string fieldgroup, int pagecurrent, int pagesize, out int pagecount, out int itemcount, out DataTable dt)
        {
            // On init failure pagecount stays 0, matching the documented rule that pagecount <= 0
            // means an error.
            dt = null;
            pagecount = 0;
            itemcount = 0;
            if (!InitSystem()) return false;
            return DataLink.ExecPageQueryMesWork(tbname, fieldkey, where, fieldshow, fieldorder, fieldgroup, pagecurrent, pagesize, out pagecount, out itemcount, out dt);
        }

        /// <summary>
        /// 表格插入一行新数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="paramData">列名和数据</param>
        public static bool Insert(string tableName, ParamData[] paramData)
        {
            string sError;
            if (!InitSystem()) return false;
            return DataLink.Insert(tableName, paramData, out sError);
        }
        /// <summary>
        /// DataTable导入到数据库
        /// </summary>
        /// <param name="dt">表格数据列结构要与要更新的数据表结构一致</param>
        /// <returns>调用是否成功</returns>
        public static bool Insert(DataTable dt)
        {
            string sError;
            if (!InitSystem()) return false;
            return DataLink.Insert(dt, out sError);
        }
        /// <summary>
        /// 表格插入一行新数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="paramData">列名和数据</param>
        /// <param name="id">最后插入的数据的主键ID</param>
        public static bool Insert(string tableName, ParamData[] paramData,out long id)
        {
            id = 0;
            string sError;
            if (!InitSystem()) return false;
            return DataLink.Insert(tableName, paramData, out id, out sError);
        }
        /// <summary>
        /// DataTable导入到数据库
        /// </summary>
        /// <param name="tableName">表名注意和目标数据表相同</param>
        /// <param name="dt">表格数据列结构要与要更新的数据表结构一致</param>
        /// <returns>调用是否成功</returns>
        public static bool Insert(string tableName, DataTable dt)
        {
            string sError;
            dt.TableName = tableName;
            if (!InitSystem()) return false;
            return DataLink.Insert(dt, out sError);
        }

        /// <summary>
        /// 修改表格数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="paramSet">设置的列名和数据</param>
        /// <param name="paramWhere">条件的列名和数据</param>
        /// <returns>修改是否成功</returns>
        public static bool UpDate(string tableName, ParamData[] paramSet, ParamData[] paramWhere)
        {
            string sError;
            if (!InitSystem()) return false;
            // Forwards to DataLink.UpData; the public name here is UpDate.
            return DataLink.UpData(tableName, paramSet, paramWhere, out sError);
        }

        /// <summary>
        /// 删除表格数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="paramWhere">条件的列名和数据</param>
        /// <returns>删除是否成功</returns>
        public static bool Delete(string tableName, ParamData[] paramWhere)
        {
            string sError;
            if (!InitSystem()) return false;
            return DataLink.Delete(tableName, paramWhere, out sError);
        }

    }
}
