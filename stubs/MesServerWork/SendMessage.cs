// 替身：通往 PAD 和工位网页的消息通道（stand-in for the MES server's message channel）。
// 每条消息作为一行写到标准输出，并保存在 Sent 列表中。
using System;
using System.Collections.Generic;

namespace MisDataSaveDate
{
    public class SendMessage
    {
        public static readonly List<string> Sent = new List<string>();

        public static void Send(string line)
        {
            lock (Sent)
            {
                Sent.Add(line);
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// 发给工位的通知
        /// </summary>
        public static void AsyncSendMessage_Notice(string opName, string message)
        {
            Send("NOTICE|" + opName + "|" + message);
        }

        /// <summary>
        /// 发给不属于工位的主题（如 PAD）
        /// </summary>
        public static void AsyncSendNotOpMessage(string topic, string message)
        {
            Send(topic + "|" + message);
        }

        public static void AsyncSendMessage(string message)
        {
            Send(message);
        }
    }

    public class SendMessageFun
    {
        /// <summary>
        /// 工位网页上的信号值
        /// </summary>
        public static void SendInfomation(string command, string value, string opName)
        {
            MisDataSaveDate.SendMessage.Send("MES|" + command + "|" + opName + "|" + value);
        }

        public static void SendMessage(string code, string value, string opName)
        {
            MisDataSaveDate.SendMessage.Send("MSG|" + code + "|" + opName + "|" + value);
        }
    }
}
