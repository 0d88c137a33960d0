// 替身：工位报警（stand-in for the MES server's alarm reader）。
// 工位的报警是名称以 Alarm 开头、有值的 PLC 信号（AlarmReset 是复位命令，不算报警）。
using System;
using System.Collections;

namespace MisDataSaveDate
{
    public class FuntionMesRead
    {
        public static void Alarm_InitAlarm_Send(string opName, out Hashtable selectAlarm)
        {
            selectAlarm = new Hashtable();
            foreach (var signal in MesServerWork.MIS_BASE.SignalsOf(opName))
            {
                string value = Convert.ToString(signal.Value);
                if (signal.Key.StartsWith("Alarm") && signal.Key != "AlarmReset" && value != "" && value != "0" && value != "False")
                    selectAlarm[opName + "|" + signal.Key] = value;
            }
        }

        public static void Send_AlarmMsg(string alarm, string value)
        {
            SendMessage.Send("ALARM|" + alarm + "|" + value);
        }
    }
}
