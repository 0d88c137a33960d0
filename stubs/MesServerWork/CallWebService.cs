// 替身：工厂 MES 的 Web 服务（stand-in for the factory MES web service）。
// 进站记住工位上的产品；数据收集只接受已在本工位进站的产品，有不合格行（IsGoodBad 2）时答 13921，否则答 0 并出站。
using System;
using System.Collections.Generic;
using System.Data;

namespace MisDataSaveDate
{
    public class CallWebService
    {
        private static readonly Dictionary<string, string> checkedIn = new Dictionary<string, string>();

        /// <summary>
        /// 进站
        /// </summary>
        public static void Call_miFindCustomAndSfcData(string opName, string engineID, ref string code, ref string message)
        {
            if (string.IsNullOrWhiteSpace(engineID))
            {
                code = "1";
                message = "产品码为空";
            }
            else
            {
                lock (checkedIn) { checkedIn[opName] = engineID; }
                code = "0";
                message = "进站成功";
            }
            SendMessage.Send("MOM|进站|" + opName + "|" + engineID + "|" + code + "|" + message);
        }

        /// <summary>
        /// 数据收集并出站
        /// </summary>
        public static void Call_dataCollectForSfcEx(string opName, string engineID, DataTable qualityData, int qualityMask, ref string result, ref string message)
        {
            foreach (DataRow row in qualityData.Rows)
                SendMessage.Send("MOM|数据收集|" + opName + "|" + engineID + "|" + row["TagID"] + "=" + row["TagValue"] + "|" + row["IsGoodBad"]);
            lock (checkedIn)
            {
                string current;
                if (!checkedIn.TryGetValue(opName, out current) || current != engineID)
                {
                    result = "1";
                    message = "产品未在本工位进站";
                }
                else
                {
                    bool bad = false;
                    foreach (DataRow row in qualityData.Rows)
                        bad |= Convert.ToInt32(row["IsGoodBad"]) == 2;
                    result = bad ? "13921" : "0";
                    message = bad ? "质量数据不合格" : "出站成功";
                    checkedIn.Remove(opName);
                }
            }
            SendMessage.Send("MOM|出站|" + opName + "|" + engineID + "|" + result + "|" + message);
        }
    }
}
