// 替身：工位 PLC 的信号（stand-in for the station PLC's signals, not a real PLC driver）。
// 信号按工位和信号名保存在内存中；Read_/Write_ 成员使用去掉前缀的名称，PLC 一侧用 SetSignal 按名称设置任意信号。
using System;
using System.Collections.Generic;
using System.Data;
using DataLinkMesWork;
using SqlServerCmd;

namespace MesServerWork
{
    public class MIS_BASE
    {
        private static readonly Dictionary<string, Dictionary<string, object>> signals = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// 信号类型代码与信号名
        /// </summary>
        private static readonly Dictionary<int, string> tagTypes = new Dictionary<int, string>
        {
            { 2, "WorkStart" }, { 14, "HeartBeatPLC" }, { 15, "HeartBeatMES" }, { 19, "MesRead" },
            { 34, "MesError" }, { 43, "PartLoad" }, { 44, "EngineTypeGetOverPLC" }, { 61, "AlarmReset" }
        };

        public static void SetSignal(string opName, string name, object value)
        {
            lock (signals)
            {
                if (!signals.ContainsKey(opName))
                    signals[opName] = new Dictionary<string, object>();
                signals[opName][name] = value;
            }
        }

        public static object GetSignal(string opName, string name)
        {
            lock (signals)
            {
                object value;
                return signals.ContainsKey(opName) && signals[opName].TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// 工位的全部信号（副本）
        /// </summary>
        public static Dictionary<string, object> SignalsOf(string opName)
        {
            lock (signals)
            {
                return signals.ContainsKey(opName) ? new Dictionary<string, object>(signals[opName]) : new Dictionary<string, object>();
            }
        }

        private static bool Bool(string opName, string name)
        {
            object value = GetSignal(opName, name);
            return value is bool ? (bool)value : Convert.ToString(value) == "1" || string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static int Int(string opName, string name)
        {
            object value = GetSignal(opName, name);
            return value == null || Convert.ToString(value) == "" ? 0 : Convert.ToInt32(value);
        }

        private static string Text(string opName, string name)
        {
            return Convert.ToString(GetSignal(opName, name)) ?? "";
        }

        public static void Read_WorkStart(string opName, out bool value) { value = Bool(opName, "WorkStart"); }
        public static void Read_PartLoad(string opName, out bool value) { value = Bool(opName, "PartLoad"); }
        public static void Read_EngineGetOver_PLC(string opName, out bool value) { value = Bool(opName, "EngineTypeGetOverPLC"); }
        public static void Read_FixAllow(string opName, out bool value) { value = Bool(opName, "FixAllow"); }
        public static void Read_QualityData_Read_CF(string opName, out bool value) { value = Bool(opName, "MesRead"); }
        public static void Read_MesReadOver(string opName, out bool value) { value = Bool(opName, "MesReadOver"); }
        public static void Read_MaterialVerifyOver(string opName, out bool value) { value = Bool(opName, "MaterialVerifyOver"); }
        public static void Read_FalseGo(string opName, out bool value) { value = Bool(opName, "FalseGO"); }
        public static void Read_QualityMask(string opName, out int value) { value = Int(opName, "QualityMask"); }
        public static void Read_PalletCode(string opName, out int value) { value = Int(opName, "PalletCode"); }

        public static void Write_FixAllow(string opName, bool value) { SetSignal(opName, "FixAllow", value); }
        public static void Write_MesReadOver(string opName, bool value) { SetSignal(opName, "MesReadOver", value); }
        public static void Write_MesWorkFinish(string opName, bool value) { SetSignal(opName, "MesWorkFinish", value); }
        public static void Write_FalseGO(string opName, bool value) { SetSignal(opName, "FalseGO", value); }
        public static void Write_ConfirmOkGo(string opName, bool value) { SetSignal(opName, "ConfirmOkGo", value); }
        public static void Write_EngineTypeGetOver_MES(string opName, bool value) { SetSignal(opName, "EngineTypeGetOver_MES", value); }
        public static void Write_OpNameIsOk(string opName, int value) { SetSignal(opName, "OpNameIsOk", value); }
        public static void Write_MesErrorType(string opName, int value) { SetSignal(opName, "MesErrorType", value); }
        public static void Write_EngineTypeID_MES(string opName, int value) { SetSignal(opName, "EngineTypeID_MES", value); }
        public static void Write_EngineID_MES(string opName, string value) { SetSignal(opName, "EngineID_MES", value); }
        public static void Write_EngineType_MES(string opName, string value) { SetSignal(opName, "EngineType_MES", value); }
        public static void Write_OrderForm_MES(string opName, string value) { SetSignal(opName, "OrderForm_MES", value); }

        public static void Write_TagValueByTagTypeID(int tagTypeID, string opName, object value)
        {
            SetSignal(opName, tagTypes[tagTypeID], value);
        }

        public static object Read_TagValueByTagTypeID(int tagTypeID, string opName)
        {
            return GetSignal(opName, tagTypes[tagTypeID]);
        }

        /// <summary>
        /// PLC 传来的产品
        /// </summary>
        public static void GetEngineTypeFromPLC(string opName, out int engineTypeID, out string engineType, out string engineID, out int orderFlag, out string barcodeErrorType)
        {
            engineTypeID = Int(opName, "EngineTypeID_PLC");
            engineType = Text(opName, "EngineType_PLC");
            engineID = Text(opName, "EngineID_PLC");
            orderFlag = Int(opName, "OrderFlag_PLC");
            barcodeErrorType = Text(opName, "BarcodeErrorType_PLC");
        }

        /// <summary>
        /// MES 写给 PLC 的产品
        /// </summary>
        public static void GetEngineTypeFromPLC_MES(string opName, out int engineTypeID, out string engineType, out string engineID, out string orderForm)
        {
            engineTypeID = Int(opName, "EngineTypeID_MES");
            engineType = Text(opName, "EngineType_MES");
            engineID = Text(opName, "EngineID_MES");
            orderForm = Text(opName, "OrderForm_MES");
        }

        /// <summary>
        /// 数据库中工位的当前产品（MIS_MOBY）
        /// </summary>
        public static void GetEngineTypeFromDB(string opName, out int engineTypeID, out string engineType, out string engineID, out int orderFlag)
        {
            engineTypeID = 0;
            engineType = "";
            engineID = "";
            orderFlag = 0;
            ParamData[] p = { new ParamData { name = "OpName", value = opName } };
            DataTable dt;
            if (!SqlCmd.ExecuteSql("SELECT EngineTypeID, EngineType, EngineID, OrderFlag FROM MIS_MOBY WHERE OpName=@OpName", ref p, out dt) || dt.Rows.Count == 0)
                return;
            engineTypeID = Convert.ToInt32(dt.Rows[0]["EngineTypeID"]);
            engineType = Convert.ToString(dt.Rows[0]["EngineType"]);
            engineID = Convert.ToString(dt.Rows[0]["EngineID"]);
            orderFlag = Convert.ToInt32(dt.Rows[0]["OrderFlag"]);
        }
    }
}
