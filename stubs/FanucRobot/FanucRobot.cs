// 替身：珐玛珈(FANUC)机器人上的 KAREL 程序（stand-in for the robot, not the real controller）。
// 在 127.0.0.1 的指定端口上用 HTTP 应答 /KAREL/<程序名>?type=…&op=READ|WRITE 请求，
// 标志位、寄存器、系统变量、IO 和报警都保存在内存里，应答格式与 SydanoFRVarProxy.GetResponse 解析的相同。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web;

namespace FanucRobot
{
    public class RobotStandIn
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// 变量表：键如 Flag[1]、NumericReg[2]、SystemVar[$NAME]、DigitalInput[3]，值带类型后缀如 TRUE_BOOL、12_INT
        /// </summary>
        public readonly Dictionary<string, string> Vars = new Dictionary<string, string>();
        private readonly List<string> Alarms = new List<string>();
        public string SelectedTpe = "";

        public RobotStandIn(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); listener.BeginGetContext(OnRequest, null); }
            catch (Exception) { return; }
            string reply;
            lock (Vars) { reply = Answer(HttpUtility.ParseQueryString(ctx.Request.Url.Query)); }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// 按请求参数处理一次读写，返回应答报文
        /// </summary>
        private string Answer(NameValueCollection q)
        {
            string type = q["type"] ?? "";
            bool read = q["op"] == "READ";
            string key = type + "[" + (q["varname"] ?? q["varindex"]) + "]";
            switch (type)
            {
                case "Flag":
                case "NumericReg":
                case "SystemVar":
                    if (q["varname"] == null && q["varindex"] == null)
                        return Refuse("缺少变量编号或名称");
                    if (read)
                        return Read(Vars.ContainsKey(key) ? Vars[key] : null);
                    if (q["value"] == null)
                        return Refuse("缺少value参数");
                    Vars[key] = Typed(q["value"]);
                    return Written();
                case "DigitalInput":
                case "DigitalOutput":
                case "OperatorPanelInput":
                case "OperatorPanelOutput":
                    if (!read)
                        return Refuse("IO口只读");
                    return Read(Vars.ContainsKey(key) ? Vars[key] : null);
                case "Alarm":
                    if (read)
                        return Read(Alarms.Count > 0 ? "SYST-068 " + Alarms[Alarms.Count - 1] + "_STR" : null);
                    Alarms.Add(q["alarmtxt"] ?? "");
                    return Written();
                case "SpecialOperationReset":
                    if (q["restart"] != "RESTART")
                        return Refuse("缺少restart参数");
                    Alarms.Clear();
                    return Written();
                case "SpecialOperationSelectTpe":
                    if (string.IsNullOrEmpty(q["alarmtxt"]))
                        return Refuse("缺少TPE程序名");
                    SelectedTpe = q["alarmtxt"];
                    return Written();
                default:
                    return Refuse("不支持的变量类型：" + type);
            }
        }

        private static string Typed(string value)
        {
            if (value == "true" || value == "false")
                return value.ToUpper() + "_BOOL";
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                return i + "_INT";
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                return f.ToString(CultureInfo.InvariantCulture) + "_REAL";
            return value + "_STR";
        }

        private static string Read(string value)
        {
            return "message1原因：" + Environment.NewLine + (value ?? "fail()");
        }

        private static string Written()
        {
            return "new-message原因：" + Environment.NewLine + "success(0)";
        }

        private static string Refuse(string reason)
        {
            return "原因：" + Environment.NewLine + reason;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            new RobotStandIn(port);
            Console.WriteLine("替身机器人在 127.0.0.1:" + port + " 上运行，Ctrl+C 结束");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
