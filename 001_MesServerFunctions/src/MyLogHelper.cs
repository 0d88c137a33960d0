/*
 * Sends error text to one named log4net logger. The static constructor runs BasicConfigurator
 * first, so log4net writes to the console before the first Error call.
 */
using log4net;

namespace MyLog4Net
{
    /// <summary>
    /// 错误日志（log4net）
    /// </summary>
    public class MyLogHelper
    {
        private static readonly ILog log;

        static MyLogHelper()
        {
            log4net.Config.BasicConfigurator.Configure();
            log = LogManager.GetLogger("MesServerFunctions");
        }

        public static void Error(string title, string message)
        {
            log.Error(title + "：" + message);
        }
    }
}
