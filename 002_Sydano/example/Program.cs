/*
 * Runs a write and then a read of the same variable for a flag, a numeric register and a system
 * variable, then raises and reads an alarm, all against one address. Print calls GetResponse on
 * each request and writes every response field on one line with its title.
 */
using System;
using Sydano.Communication.Robot;

namespace SydanoExample
{
    /// <summary>
    /// 写入并读回几个机器人变量，打印每次的响应。用法：SydanoExample.exe 机器人IP:端口
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : "127.0.0.1:8080";
            SydanoFRVarProxyFactory f = SydanoFRVarProxy.Factory;
            Print("写标志位 F[1]=true", f.CreateWriteFlagRequest(ip, 1, true));
            Print("读标志位 F[1]", f.CreateReadFlagRequest(ip, 1));
            Print("写寄存器 R[5]=42", f.CreateWriteNumericRegRequest(ip, 5, "42"));
            Print("读寄存器 R[5]", f.CreateReadNumericRegRequest(ip, 5));
            Print("写系统变量 $SPEED=1.5", f.CreateWriteSystemVarRequest(ip, "$SPEED", 1.5f));
            Print("读系统变量 $SPEED", f.CreateReadSystemVarRequest(ip, "$SPEED"));
            Print("触发报警", f.CreateRaiseSystemAlarmRequest(ip, "门已打开"));
            Print("读报警", f.CreateReadAlarmRequest(ip));
        }

        static void Print(string title, SydanoFRVarProxy proxy)
        {
            SydanoFRCVarResponse r = proxy.GetResponse();
            Console.WriteLine("{0}: OperationOk={1} VarValue={2} ParsedValueType={3} ParseVarValue={4} ErrorMsg={5}",
                title, r.OperationOk, r.VarValue, r.ParsedValueType, r.ParseVarValue, r.ErrorMsg);
        }
    }
}
