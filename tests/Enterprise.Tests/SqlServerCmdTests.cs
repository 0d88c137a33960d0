/*
 * Tests SqlCmd and SqlCmdExcel against the database: stored procedures, plain and parameterized
 * SQL, paged queries, the table insert, update and delete helpers, and the file-storage table.
 * Each test writes its own random mark into 工位号 or 文件代码, so its rows can be picked out of shared
 * tables. Parameters travel as ParamData name and value pairs. The calls report success as a bool
 * and give results through out parameters.
 */
using System;
using System.Data;
using System.IO;
using DataLinkMesWork;
using SqlServerCmd;
using Xunit;

namespace Enterprise.Tests
{
    public class SqlServerCmdTests
    {
        /// <summary>
        /// "T" and 12 hex digits, new for each test.
        /// </summary>
        private readonly string mark = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

        private static ParamData P(string name, object value)
        {
            return new ParamData { name = name, value = value };
        }

        private DataTable Logs()
        {
            DataTable dt;
            ParamData[] p = { P("m", mark) };
            // Ordered by ID, so the rows come back in insertion order.
            Assert.True(SqlCmd.ExecuteSql("SELECT 级别, 内容 FROM 工位日志 WHERE 工位号=@m ORDER BY ID", ref p, out dt));
            return dt;
        }

        [Fact]
        public void StoredProceduresGiveRowsDataSetLastIdAndFillLeftOutParameters()
        {
            ParamData[] add = { P("文件代码", mark), P("文件名称", "a"), P("文件后缀", ".txt"), P("下载名称", "a.txt"), P("文件内容", new byte[] { 1 }) };
            long id;
            // The add procedure hands back the new row's ID through the out long.
            Assert.True(SqlCmd.ExecuteStoredProcedure("_文件存储_增加", ref add, out id));
            Assert.True(id > 0);

            ParamData[] byId = { P("ID", id) };
            DataTable dt;
            // The same procedure gives a DataTable or a DataSet, depending on the overload.
            Assert.True(SqlCmd.ExecuteStoredProcedure("_文件存储_查询", ref byId, out dt));
            Assert.Equal(mark, dt.Rows[0]["文件代码"]);
            DataSet ds;
            Assert.True(SqlCmd.ExecuteStoredProcedure("_文件存储_查询", ref byId, out ds));
            Assert.Single(ds.Tables[0].Rows);

            ParamData[] none = new ParamData[0];
            // With an empty parameter array the query procedure still runs and returns rows that
            // include this test's file.
            Assert.True(SqlCmd.ExecuteStoredProcedure("_文件存储_查询", ref none, out dt));
            Assert.Contains(dt.Select(), r => (string)r["文件代码"] == mark);

            Assert.True(SqlCmd.ExecuteStoredProcedure("_文件存储_删除", ref byId));
            // A procedure that does not exist gives false, not an exception.
            Assert.False(SqlCmd.ExecuteStoredProcedure("不存在的过程", ref byId));
        }

        [Fact]
        public void PlainSqlForms()
        {
            // One row each goes in through literal SQL, parameterized SQL and ExecuteNonQuery, so
            // the update below touches 3 rows and ExecuteOutNum reports that count.
            Assert.True(SqlCmd.ExecuteSql("INSERT INTO 工位日志 (工位号, 级别) VALUES ('" + mark + "', 'A')"));
            ParamData[] p = { P("m", mark), P("l", "B") };
            Assert.True(SqlCmd.ExecuteSql("INSERT INTO 工位日志 (工位号, 级别) VALUES (@m, @l)", ref p));
            Assert.True(SqlCmd.ExecuteNonQuery("INSERT INTO 工位日志 (工位号, 级别) VALUES ('" + mark + "', 'C')"));
            int count;
            Assert.True(SqlCmd.ExecuteOutNum("UPDATE 工位日志 SET 内容='x' WHERE 工位号='" + mark + "'", out count));
            Assert.Equal(3, count);

            DataTable dt;
            Assert.True(SqlCmd.ExecuteSql("SELECT 级别 FROM 工位日志 WHERE 工位号='" + mark + "' ORDER BY ID", out dt));
            Assert.Equal("A", dt.Rows[0][0]);
            Assert.True(SqlCmd.ExecuteDataset("SELECT COUNT(*) FROM 工位日志 WHERE 工位号='" + mark + "'", out dt));
            // Convert.ToInt64 lets the assertion hold whatever integer type the count comes back
            // as.
            Assert.Equal(3L, Convert.ToInt64(dt.Rows[0][0]));
            // A missing table gives false.
            Assert.False(SqlCmd.ExecuteNonQuery("SELECT * FROM 没有这张表"));
        }

        [Fact]
        public void PageQueryGivesPageAndCounts()
        {
            for (int i = 1; i <= 5; i++)
                SqlCmd.ExecuteSql("INSERT INTO 工位日志 (工位号, 级别) VALUES ('" + mark + "', 'L" + i + "')");
            int pagecount, itemcount;
            DataTable dt;
            // Five rows L1 to L5 in ID order. Page 2 with 2 rows per page is L3 and L4, and 5 rows
            // make 3 pages (5 / 2 rounded up). Page size and page number are both 2 here.
            Assert.True(SqlCmd.ExecPageQueryMesWork("工位日志", "ID", "工位号='" + mark + "'", "ID, 级别", "ID", "", 2, 2, out pagecount, out itemcount, out dt));
            Assert.Equal(5, itemcount);
            Assert.Equal(3, pagecount);
            Assert.Equal(new object[] { "L3", "L4" }, new[] { dt.Rows[0]["级别"], dt.Rows[1]["级别"] });
        }

        [Fact]
        public void InsertUpdateAndDelete()
        {
            // InitSystemIsOk is cleared before Insert, UpDate and Delete and is true after each
            // one succeeds.
            DataLink.InitSystemIsOk = false;
            Assert.True(SqlCmd.Insert("工位日志", new[] { P("工位号", mark), P("级别", "A") }));
            Assert.True(DataLink.InitSystemIsOk);
            long id;
            Assert.True(SqlCmd.Insert("工位日志", new[] { P("工位号", mark), P("级别", "B") }, out id));
            Assert.True(id > 0);

            DataTable rows = new DataTable("别的表");
            rows.Columns.Add("工位号");
            rows.Columns.Add("级别");
            rows.Rows.Add(mark, "C");
            // With a table name given, the DataTable's own name 别的表 is not used; Insert(rows)
            // without a name takes rows.TableName, which is set to 工位日志 first.
            Assert.True(SqlCmd.Insert("工位日志", rows));
            rows.TableName = "工位日志";
            rows.Rows[0]["级别"] = "D";
            Assert.True(SqlCmd.Insert(rows));

            DataLink.InitSystemIsOk = false;
            // Sets 内容 on the row whose ID came back from the second insert, the B row.
            Assert.True(SqlCmd.UpDate("工位日志", new[] { P("内容", "改") }, new[] { P("ID", id) }));
            Assert.True(DataLink.InitSystemIsOk);
            DataLink.InitSystemIsOk = false;
            // Delete matches on all the given columns, so only the A row goes, leaving B, C and D
            // in order.
            Assert.True(SqlCmd.Delete("工位日志", new[] { P("工位号", mark), P("级别", "A") }));
            Assert.True(DataLink.InitSystemIsOk);

            DataTable dt = Logs();
            Assert.Equal(new object[] { "B", "C", "D" }, new[] { dt.Rows[0]["级别"], dt.Rows[1]["级别"], dt.Rows[2]["级别"] });
            Assert.Equal("改", dt.Rows[0]["内容"]);
        }

        [Fact]
        public void FileStorageRoundTrip()
        {
            byte[] bytes = { 0, 1, 2, 255 };
            // Stores the bytes under the code mark with a download name; FileSelectBytes finds
            // them by code and returns both.
            Assert.True(SqlCmdExcel.FileInsert(mark, "表", ".xlsx", "表.xlsx", bytes));
            string downLoadName;
            byte[] back;
            Assert.True(SqlCmdExcel.FileSelectBytes(mark, out downLoadName, out back));
            Assert.Equal("表.xlsx", downLoadName);
            Assert.Equal(bytes, back);

            DataTable all;
            // Without an ID, FileSelect lists the stored files; the row with this mark gives the
            // ID the later calls need.
            SqlCmdExcel.FileSelect(out all);
            int id = Convert.ToInt32(all.Select("文件代码='" + mark + "'")[0]["ID"]);
            // FileUpdate changes the download name, which FileSelect with the ID then reads back.
            SqlCmdExcel.FileUpdate(id, mark, mark + ".xlsx");
            DataTable one;
            SqlCmdExcel.FileSelect(out one, id);
            Assert.Equal(mark + ".xlsx", one.Rows[0]["下载名称"]);

            // The preview writes the stored bytes to a file named after the download name in the
            // current directory; the test reads that file and deletes it.
            SqlCmdExcel.getPreViewExcelFile(id);
            Assert.Equal(bytes, File.ReadAllBytes(mark + ".xlsx"));
            File.Delete(mark + ".xlsx");

            // After the delete, the lookup by code reports false.
            SqlCmdExcel.FileDelete(id);
            Assert.False(SqlCmdExcel.FileSelectBytes(mark, out downLoadName, out back));
        }

        [Fact]
        public void FileStorageRefusesEmptyCodeAndNamesOutsideTheWorkingFolder()
        {
            // An empty code is refused both for storing and for lookup.
            Assert.False(SqlCmdExcel.FileInsert("", "a", ".txt", "a.txt", new byte[] { 1 }));
            string downLoadName;
            byte[] back;
            Assert.False(SqlCmdExcel.FileSelectBytes("", out downLoadName, out back));

            // A download name pointing into the parent folder is stored, but previewing it does
            // not create that file one level up.
            Assert.True(SqlCmdExcel.FileInsert(mark, "a", ".txt", "../" + mark + ".txt", new byte[] { 1 }));
            DataTable all;
            SqlCmdExcel.FileSelect(out all);
            int id = Convert.ToInt32(all.Select("文件代码='" + mark + "'")[0]["ID"]);
            SqlCmdExcel.getPreViewExcelFile(id);
            Assert.False(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "..", mark + ".txt")));
            SqlCmdExcel.FileDelete(id);
        }
    }
}
