/*
 * Stores files in the database as binary rows through fixed stored procedures called via SqlCmd,
 * then writes a stored Excel file to disk and opens it. Each method builds a ParamData array of
 * named values and passes it with a procedure name to SqlCmd.ExecuteStoredProcedure.
 * getPreViewExcelFile chains FileSelect, a file write under the current directory and OpenExcel.
 */
using DataLinkMesWork;
using System.Data;

namespace SqlServerCmd
{
    public class SqlCmdExcel
    {
        #region 文件存储模块
        /// <summary>
        /// 查询文件二进制
        /// </summary>
        public static bool FileSelectBytes(string fileCode, out string fileNameDownLoad, out byte[] fileByte)
        {
            fileNameDownLoad = "";
            fileByte = null;
 
            ParamData[] paramData = new ParamData[1];
            // An empty or null code returns false before any database call, with both outputs left
            // as the empty name and null bytes.
            if (fileCode == null) return false;
            if (fileCode.Length == 0) return false;
            
            string sProc = "_文件存储_查询_根据文件代码";
            paramData[0].name = "文件代码";
            paramData[0].value = fileCode;

            DataTable dt;
            SqlCmd.ExecuteStoredProcedure(sProc, ref paramData,out dt);
            // dt stays null when SqlCmd's system initialisation or the procedure call fails, so
            // both cases fall through to false.
            if (dt != null)
            {
                // Only the first matching row is read; any further rows with the same code are
                // ignored.
                if (dt.Columns.Count > 0 && dt.Rows.Count > 0)
                {
                    fileNameDownLoad = dt.Rows[0]["下载名称"].ToString();
                    // The cast needs the content column to hold a byte array for the row.
                    fileByte = (byte[])dt.Rows[0]["文件内容"];
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 增加文件
        /// </summary>
        /// <param name="fileCode">文件代码</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="extension">文件后缀</param>
        /// <param name="fileNameDownLoad">下载名称</param>
        /// <param name="fileByte">文件字节</param>
        public static bool FileInsert(string fileCode, string fileName,string extension, string fileNameDownLoad, byte[] fileByte)
        {
            // The five names must match the procedure's parameter names; the value order here does
            // not matter beyond each name-value pair.
            ParamData[] paramData = new ParamData[5];
            if (fileCode == null) return false;
            if (fileCode.Length == 0) return false;

            string sProc = "_文件存储_增加";
            paramData[0].name = "文件代码";
            paramData[0].value = fileCode;
            paramData[1].name = "文件名称";
            paramData[1].value = fileName;
            paramData[2].name = "文件后缀";
            paramData[2].value = extension;
            paramData[3].name = "下载名称";
            paramData[3].value = fileNameDownLoad;
            paramData[4].name = "文件内容";
            paramData[4].value = fileByte;

            // Returns SqlCmd's result, which is false when initialisation fails.
            return SqlCmd.ExecuteStoredProcedure(sProc, ref paramData);
        }
        /// <summary>
        /// 查询所有结构化文件信息
        /// </summary>
        public static void FileSelect(out DataTable dt)
        {

            string sProc = "_文件存储_查询";

            // A null array is passed so the procedure runs without arguments and returns every
            // stored row.
            ParamData[] paramData=null;
            SqlCmd.ExecuteStoredProcedure(sProc, ref paramData, out dt);
        }
        /// <summary>
        /// 查询结构化文件信息
        /// </summary>
        public static void FileSelect(out DataTable dt, int id)
        {

            string sProc = "_文件存储_查询";

            ParamData[] paramData = new ParamData[1];
            paramData[0].name = "ID";
            paramData[0].value = id;
            // The id is sent as the ID parameter; dt is null if the call fails.
            SqlCmd.ExecuteStoredProcedure(sProc, ref paramData,out dt);
        }
        /// <summary>
        /// 删除结构化文件
        /// </summary>
        public static void FileDelete(int id)
        {
            string sProc = "_文件存储_删除";

            ParamData[] paramData = new ParamData[1];
            paramData[0].name = "ID";
            paramData[0].value = id;
            // The success value from SqlCmd is discarded, so callers get no result.
            SqlCmd.ExecuteStoredProcedure(sProc, ref paramData);
        }
        /// <summary>
        /// 修改结构化中文件的下载名称及文件代码
        /// </summary>
        public static void FileUpdate(int id, string fileCode, string fileNameDownLoad)
        {
            string sProc = "_文件存储_修改";

            ParamData[] paramData = new ParamData[3];
            paramData[0].name = "ID";
            paramData[0].value = id;
            paramData[1].name = "文件代码";
            paramData[1].value = fileCode;
            paramData[2].name = "下载名称";
            paramData[2].value = fileNameDownLoad;
            SqlCmd.ExecuteStoredProcedure(sProc, ref paramData);
        }

        /// <summary>
        /// 打开 Excel 文件
        /// </summary>
        /// <param name="fileExcel">Excel 文件，带绝对路径及扩展名</param>
        public static void OpenExcel(string fileExcel)
        {
            // A missing path returns silently instead of throwing.
            if (!System.IO.File.Exists(fileExcel)) return;
            System.Diagnostics.Process.Start(fileExcel);
        }

        /// <summary>
        /// 打开结构化文件数据库中存储的 EXCEL 文件
        /// </summary>
        public static void getPreViewExcelFile(int id)
        {
            byte[] fileByte = null;
            
            string fileName;
            DataTable dt;

            // dt may be null or empty here; both cases are checked below and nothing is written.
            FileSelect(out dt,id);
            try
            {
                if(dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        fileByte = (byte[])dt.Rows[0]["文件内容"];
                        // The download name is joined to the current directory and normalised; for
                        // example with base C:\work a name of ..\x.xlsx resolves to C:\x.xlsx,
                        // which does not start with C:\work\ and so returns without writing.
                        string baseDir = System.IO.Path.GetFullPath(System.IO.Directory.GetCurrentDirectory());
                        // The appended separator stops a sibling folder such as C:\work2 from
                        // passing the prefix test for C:\work.
                        string basePrefix = baseDir.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                        fileName = System.IO.Path.GetFullPath(baseDir + "\\" + dt.Rows[0]["下载名称"].ToString());
                        if (!fileName.StartsWith(basePrefix, System.StringComparison.OrdinalIgnoreCase)) return;
                        // Create overwrites an existing file of the same name. fileByte.Length is only
                        // the buffer size; it does not limit the file.
                        using (System.IO.FileStream CurrentFileStream = System.IO.File.Create(fileName, fileByte.Length))
                        {
                            CurrentFileStream.Write(fileByte, 0, fileByte.Length);
                        }
                        // The file is opened only after the stream is closed by the using block,
                        // so the full content is on disk.
                        OpenExcel(fileName);
                    }
                }
            }
            catch { }
        }
        #endregion 
    }
}
