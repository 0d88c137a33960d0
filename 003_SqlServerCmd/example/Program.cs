/*
 * Takes one file through SqlCmdExcel from start to end. It stores the bytes under a code made from
 * the current time, then lists the stored rows to find that row's ID. The listing step matters
 * because FileUpdate, getPreViewExcelFile and FileDelete take the ID, while FileSelectBytes takes
 * the code. It then reads the bytes back and compares them, changes the download name, writes a
 * preview, deletes the row, and prints whether the code can still be read.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SqlServerCmd;

namespace SqlServerCmdExample
{
    /// <summary>
    /// 把命令行给出的文件存入数据库，列出、读回、改名、预览，最后删除。用法：SqlServerCmdExample.exe 文件
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // A file argument is required; running with none throws IndexOutOfRangeException here.
            string path = args[0];
            byte[] bytes = File.ReadAllBytes(path);
            // The code has second resolution, so two runs within the same second produce the same
            // code.
            string code = "EX" + DateTime.Now.ToString("yyyyMMddHHmmss");
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            Console.WriteLine("存入 " + path + "（" + bytes.Length + " 字节），文件代码 " + code + "：" + SqlCmdExcel.FileInsert(code, name, ext, name + ext, bytes));

            DataTable dt;
            SqlCmdExcel.FileSelect(out dt);
            Console.WriteLine("已存文件：");
            // id stays 0 if no listed row carries this code, and the update, preview and delete
            // below then receive 0.
            int id = 0;
            foreach (DataRow row in dt.Rows)
            {
                Console.WriteLine("  ID=" + row["ID"] + " 文件代码=" + row["文件代码"] + " 下载名称=" + row["下载名称"]);
                if (row["文件代码"].ToString() == code) id = Convert.ToInt32(row["ID"]);
            }

            string downLoadName;
            byte[] back;
            bool found = SqlCmdExcel.FileSelectBytes(code, out downLoadName, out back);
            // && short-circuits, so back is compared only when the read found the file.
            Console.WriteLine("读回 " + code + "：" + found + "，下载名称 " + downLoadName + "，字节一致：" + (found && back.SequenceEqual(bytes)));

            string newName = "预览_" + name + ext;
            SqlCmdExcel.FileUpdate(id, code, newName);
            SqlCmdExcel.FileSelectBytes(code, out downLoadName, out back);
            Console.WriteLine("下载名称改为：" + downLoadName);

            SqlCmdExcel.getPreViewExcelFile(id);
            // File.Exists resolves the relative newName against the current directory, which is
            // the same path printed beside it.
            Console.WriteLine("预览：写入 " + Path.Combine(Directory.GetCurrentDirectory(), newName) + "：" + File.Exists(newName));

            SqlCmdExcel.FileDelete(id);
            Console.WriteLine("删除后还能读到：" + SqlCmdExcel.FileSelectBytes(code, out downLoadName, out back));
        }
    }
}
