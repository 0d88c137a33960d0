/*
 * Reads standard input until it ends, skips blank lines and lines that start with #, echoes each
 * remaining line, then passes it to MesServer.Hand with a callback that makes a new FunctionMES
 * for every message.
 */
using System;
using MesServerFunctions;
using MesServerWork;

namespace MesServerFunctionsExample
{
    /// <summary>
    /// MES 服务器的一部分：从标准输入逐行读消息（WEB|… 或 PLC|…），交给 FunctionMES.FunWork
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                MesServer.Hand(line, recData => new FunctionMES().FunWork(recData));
            }
        }
    }
}
