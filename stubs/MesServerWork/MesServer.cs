// 替身：MES 服务器把消息交给工位模块的部分（stand-in for the MES server host）。
using System;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MesServerWork
{
    public class MesServer
    {
        /// <summary>
        /// 交出一条消息：PLC 消息先由 PLC 设置所名的信号，再交给 funWork（FunctionMES.FunWork），等排队的工作做完
        /// </summary>
        public static void Hand(string recData, Action<string> funWork)
        {
            string[] parts = recData.Split(new[] { '|' }, 4);
            if (parts[0] == "PLC")
            {
                JToken value = JObject.Parse(parts[3])["TagValue"];
                MIS_BASE.SetSignal(parts[2], parts[1], value.Type == JTokenType.Boolean ? (object)value.Value<bool>() : value.ToString());
            }
            ThreadPool.GetAvailableThreads(out int before, out int io);
            funWork(recData);
            for (int idle = 0; idle < 3; )
            {
                Thread.Sleep(30);
                ThreadPool.GetAvailableThreads(out int now, out io);
                idle = now >= before ? idle + 1 : 0;
            }
        }
    }
}
