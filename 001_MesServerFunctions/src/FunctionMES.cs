/*
 * Runs a manually confirmed resting station that releases products. It links a tablet client, the
 * station PLC, the database and the factory MES web services. FunWork parses each incoming command
 * and routes it: tablet commands go to WebSubmit, and PLC tag events go to handlers queued on the
 * thread pool. The tablet first confirms a product. That check needs the tray and load-request
 * signals, a product found in the database, and enough resting time since the product left the
 * previous station. The confirmation writes the product to the station's MES-side tags and stores
 * the confirmed minimum rest time in a static per-product dictionary. EngineTypeGetOver_PLC later
 * accepts the product only if the PLC's product code and type match those MES-side values. MesRead
 * then saves the rest-time quality records, which needs the stored minimum, and reports the result
 * through the factory MES.
 */
using DeviceDriver_BasicData;
using MisDataFunDll;
using MisDataSaveDate;
using MyLog4Net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace MesServerFunctions
{
    public class FunctionMES
    {
        /// <summary>
        /// Serializes EngineTypeGetOver_PLC, so two queued type-handoff events for this instance
        /// cannot interleave their checks and tag writes. It is an instance field, so separate
        /// FunctionMES instances do not share it.
        /// </summary>
        private object lockBarcodeEngineTypeGetOver = new object();

        /// <summary>
        /// Station name used in catch blocks where the event's own station name is out of scope.
        /// </summary>
        private const string ManualStaticOutOpName = "OP431";
        /// <summary>
        /// Topic passed to SendMessage.AsyncSendNotOpMessage for every reply to the tablet.
        /// </summary>
        private const string ManualStaticPadTopic = "OP431PAD";
        /// <summary>
        /// Minimum rest time used when a tablet command carries only a product code. It is also the
        /// out value when no stored minimum is found.
        /// </summary>
        private static readonly decimal DefaultManualStaticMinutes = 30m;
        /// <summary>
        /// Written as the measured value of the fourth quality item, the storage location row.
        /// </summary>
        private const string ManualStaticLocation = "777777";
        /// <summary>
        /// Operator code recorded in the quality index row for every save.
        /// </summary>
        private const string ManualStaticOperator = "PAD";
        /// <summary>
        /// Guards ManualStaticMinutesByEngine, because confirm and save run on different
        /// thread-pool threads.
        /// </summary>
        private static readonly object ManualStaticMinutesLocker = new object();
        /// <summary>
        /// Static, so it is shared by every instance. Keys are product codes compared
        /// case-insensitively. ConfirmManualStaticOutProduct writes it and
        /// WriteManualStaticOutQualityData reads it. Re-confirming a product overwrites its entry.
        /// </summary>
        private static readonly Dictionary<string, decimal> ManualStaticMinutesByEngine = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Product identity as returned by MisDataFun.Moby_Select_PDC, with the product code
        /// trimmed.
        /// </summary>
        private class ManualStaticOutProduct
        {
            public string EngineID { get; set; }
            public string OrderForm { get; set; }
            public string EngineType { get; set; }
            public int EngineTypeID { get; set; }
        }

        /// <summary>
        /// Result of one rest-time calculation. It is built anew each time it is needed, so the
        /// minutes always reflect the moment of the call.
        /// </summary>
        private class ManualStaticOutData
        {
            public string SourceOpName { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime FinishTime { get; set; }
            /// <summary>
            /// Elapsed minutes from StartTime to FinishTime, rounded to two decimals.
            /// </summary>
            public decimal Minutes { get; set; }
            /// <summary>
            /// Always 1 or 2 after NormalizeManualStaticQualityMask.
            /// </summary>
            public int QualityMask { get; set; }
        }

        /// <summary>
        /// Looks up the product in the database and fails with a message when the code is blank or
        /// the lookup gives a type ID of zero or less or a blank type name. The lookup uses the
        /// code as received, while the returned product holds the trimmed code.
        /// </summary>
        private bool TryGetManualStaticOutProduct(string engineID, out ManualStaticOutProduct product, out string message)
        {
            product = null;
            message = "";

            if (string.IsNullOrWhiteSpace(engineID))
            {
                message = "产品码为空";
                return false;
            }

            MisDataFunDll.MisDataFun.Moby_Select_PDC(engineID, out string orderForm, out string engineType, out int engineTypeID);
            if (engineTypeID <= 0 || string.IsNullOrWhiteSpace(engineType))
            {
                message = "未查询到产品执行信息：" + engineID;
                return false;
            }

            product = new ManualStaticOutProduct
            {
                EngineID = engineID.Trim(),
                OrderForm = orderForm,
                EngineType = engineType,
                EngineTypeID = engineTypeID
            };
            return true;
        }

        /// <summary>
        /// Calls a stored procedure that returns the station and time at which the product left its
        /// previous station. Only the first row is used. A non-empty error text, an empty result or
        /// any exception turns into false with a message, so callers never see an exception from
        /// here.
        /// </summary>
        private bool TryGetManualStaticStartTime(
            string engineID,
            out string sourceOpName,
            out DateTime startTime,
            out string message)
        {
            sourceOpName = "";
            startTime = DateTime.MinValue;
            message = "";

            try
            {
                string spName = "OP431手动静置出库_前序离开时间_查询";
                var sqlParams = new System.Data.SqlClient.SqlParameter[1]
                {
                    new System.Data.SqlClient.SqlParameter("@发动机号", engineID)
                };

                System.Data.DataTable dt = null;
                string errorMsg = null;
                // The data layer reports failure through errorMsg rather than by throwing, so the
                // text is checked before the table.
                DataLinkMesWork.DataLink.ExecuteStoredProcedure(spName, ref sqlParams, ref dt, ref errorMsg);

                if (!string.IsNullOrWhiteSpace(errorMsg))
                {
                    message = "查询前序出站时间失败：" + errorMsg;
                    return false;
                }

                if (dt == null || dt.Rows.Count == 0)
                {
                    message = "未查询到 OP400/OP410/OP420 前序出站记录";
                    return false;
                }

                // Column names come from the stored procedure's result set; a missing column or a
                // non-date value throws and is caught below.
                sourceOpName = Convert.ToString(dt.Rows[0]["工位号"]);
                startTime = Convert.ToDateTime(dt.Rows[0]["开始静置时间"]);
                return true;
            }
            catch (Exception ex)
            {
                message = "查询前序出站时间失败：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the rest-time data using the current time as the finish time. For example, a
        /// start of 10:00:00 and a call at 10:45:30 gives 45.5 minutes. Math.Round on a decimal
        /// rounds half to even, so 30.125 becomes 30.12. The quality mask is normalized here, so
        /// callers may pass raw PLC values.
        /// </summary>
        private bool TryBuildManualStaticOutData(
            string engineID,
            int qualityMask,
            out ManualStaticOutData staticOutData,
            out string message)
        {
            staticOutData = null;
            message = "";

            // The out message from the start-time lookup is passed straight back to the caller on
            // failure.
            if (!TryGetManualStaticStartTime(engineID, out string sourceOpName, out DateTime startTime, out message))
                return false;

            DateTime finishTime = DateTime.Now;
            decimal minutes = Math.Round(Convert.ToDecimal((finishTime - startTime).TotalMinutes), 2);

            staticOutData = new ManualStaticOutData
            {
                SourceOpName = sourceOpName,
                StartTime = startTime,
                FinishTime = finishTime,
                Minutes = minutes,
                QualityMask = NormalizeManualStaticQualityMask(qualityMask)
            };
            return true;
        }

        /// <summary>
        /// Maps 1 to 1 and every other value to 2, so 0, -99 or 3 are all treated as not good.
        /// </summary>
        private int NormalizeManualStaticQualityMask(int qualityMask)
        {
            return qualityMask == 1 ? 1 : 2;
        }

        /// <summary>
        /// The comparison is strictly less-than, so a product that has rested exactly the minimum
        /// passes. With a minimum of 30, 29.99 minutes fails and 30.00 passes.
        /// </summary>
        private bool IsManualStaticTimeEnough(
            ManualStaticOutData staticOutData,
            decimal minStaticMinutes,
            out string message)
        {
            message = "";
            if (staticOutData.Minutes < minStaticMinutes)
            {
                message = "静置时间不足 " + minStaticMinutes.ToString("0.##") + " 分钟，当前已静置 " +
                    staticOutData.Minutes.ToString() + " 分钟";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one quality index row and then four detail rows under the Id_tagCF that the index
        /// procedure returns. It refuses to write anything unless a minimum rest time was stored
        /// for this product by a tablet confirmation since the process started. Detail rows are
        /// written one at a time and the loop stops at the first error; rows already written by
        /// earlier iterations are not undone here.
        /// </summary>
        private bool WriteManualStaticOutQualityData(
            string opName,
            string engineID,
            ManualStaticOutData data,
            out string message)
        {
            message = "";
            int idTagCF = 0;

            decimal minStaticMinutes;
            // The trimmed code is used because ConfirmManualStaticOutProduct stores the minimum
            // under the trimmed code from TryGetManualStaticOutProduct.
            if (!TryGetManualStaticMinutesForProduct(engineID.Trim(), out minStaticMinutes))
            {
                message = "未找到PAD确认的最小静置标准，请在PAD重新确认上线后再保存：" + engineID;
                return false;
            }
            // Formatted with at most two decimals, so 30 becomes "30" and 45.5 becomes "45.5".
            string minValue = minStaticMinutes.ToString("0.##");

            var indexParams = new System.Data.SqlClient.SqlParameter[6]
            {
                new System.Data.SqlClient.SqlParameter("@EngineID", engineID),
                new System.Data.SqlClient.SqlParameter("@工位号", opName),
                new System.Data.SqlClient.SqlParameter("@操作者工号", ManualStaticOperator),
                new System.Data.SqlClient.SqlParameter("@扫码时间", data.FinishTime),
                new System.Data.SqlClient.SqlParameter("@合格标志", data.QualityMask),
                new System.Data.SqlClient.SqlParameter("@Id_tagCF", idTagCF)
            };
            // Id_tagCF is an output parameter: the procedure fills it, and the value passed in (0)
            // only sets its type.
            indexParams[5].Direction = ParameterDirection.Output;

            string indexError = null;
            DataLinkMesWork.DataLink.ExecuteStoredProcedure("测量数据合格索引_增加_测试设备", ref indexParams, ref indexError);
            if (!string.IsNullOrWhiteSpace(indexError))
            {
                message = "写入静置质量索引失败：" + indexError;
                return false;
            }

            // The output value is read as text and converted. A result of zero or less means no
            // index row was created, so no detail rows are written.
            idTagCF = Convert.ToInt32(indexParams[5].Value.ToString());
            if (idTagCF <= 0)
            {
                message = "写入静置质量索引失败：未生成 Id_tagCF";
                return false;
            }

            // The columns are: tag ID, item name, unit, value sent as 理论值, value sent as 上限值,
            // value sent as 下限值, measured value, and good/bad flag. The three time rows send the
            // confirmed minimum as 下限值. The location row uses -1 for all three limits. Every row
            // carries the same quality mask.
            object[,] qualityItems = new object[,]
            {
                { "OP431_M0001_001", "开始静置时间", "min", "1", "60", minValue, data.StartTime.ToString("yyyy-MM-dd HH:mm:ss"), data.QualityMask },
                { "OP431_M0001_002", "静置完成时间", "min", "1", "60", minValue, data.FinishTime.ToString("yyyy-MM-dd HH:mm:ss"), data.QualityMask },
                { "OP431_M0001_003", "静置时间差", "min", "1", "60", minValue, data.Minutes.ToString("0.##"), data.QualityMask },
                { "OP431_M0001_004", "静置库位号", "静置库位", "-1", "-1", "-1", ManualStaticLocation, data.QualityMask }
            };

            // GetLength(0) is the row count of the two-dimensional array, here 4.
            for (int i = 0; i < qualityItems.GetLength(0); i++)
            {
                var qualityParams = new System.Data.SqlClient.SqlParameter[11]
                {
                    new System.Data.SqlClient.SqlParameter("@Id_tagCF", idTagCF),
                    new System.Data.SqlClient.SqlParameter("@EngineID", engineID),
                    new System.Data.SqlClient.SqlParameter("@TagID", qualityItems[i, 0]),
                    new System.Data.SqlClient.SqlParameter("@TagValue", qualityItems[i, 6]),
                    new System.Data.SqlClient.SqlParameter("@IsGoodBad", qualityItems[i, 7]),
                    new System.Data.SqlClient.SqlParameter("@工位号", opName),
                    new System.Data.SqlClient.SqlParameter("@理论值", qualityItems[i, 3]),
                    new System.Data.SqlClient.SqlParameter("@上限值", qualityItems[i, 4]),
                    new System.Data.SqlClient.SqlParameter("@下限值", qualityItems[i, 5]),
                    new System.Data.SqlClient.SqlParameter("@测量项目", qualityItems[i, 1]),
                    new System.Data.SqlClient.SqlParameter("@测量单位", qualityItems[i, 2])
                };

                string qualityError = null;
                DataLinkMesWork.DataLink.ExecuteStoredProcedure("测量数据合格_增加_测试设备", ref qualityParams, ref qualityError);
                if (!string.IsNullOrWhiteSpace(qualityError))
                {
                    message = "写入静置质量明细失败：" + qualityError;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Requires the tray-present signal and then the load-request signal, read in that order.
        /// The first one that is off decides the message.
        /// </summary>
        private bool CheckManualStaticPadPrecondition(string opName, out string message)
        {
            message = "";
            MesServerWork.MIS_BASE.Read_WorkStart(opName, out bool tray);
            if (!tray)
            {
                message = "当前无托盘到位信号，不允许扫码确认";
                return false;
            }

            MesServerWork.MIS_BASE.Read_PartLoad(opName, out bool partLoad);
            if (!partLoad)
            {
                message = "PLC尚未申请上线，不允许扫码确认";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The order is precondition, product lookup, rest-time check (mask forced to 1), then
        /// station writes. Any failure before the writes leaves the station tags and the stored
        /// minimum untouched. On success the product is inserted for this station, its fields are
        /// written to the MES-side tags, EngineTypeGetOver_MES is raised, and the minimum is stored
        /// for the later save.
        /// </summary>
        private bool ConfirmManualStaticOutProduct(string opName, string engineID, decimal minStaticMinutes, out string message)
        {
            message = "";
            if (!CheckManualStaticPadPrecondition(opName, out message))
                return false;

            if (!TryGetManualStaticOutProduct(engineID, out ManualStaticOutProduct product, out message))
                return false;

            if (!TryBuildManualStaticOutData(product.EngineID, 1, out ManualStaticOutData staticOutData, out message))
                return false;

            if (!IsManualStaticTimeEnough(staticOutData, minStaticMinutes, out message))
                return false;

            MesServerWork.MIS_BASE.Read_PalletCode(opName, out int trayCode);

            // The fifth argument receives the pallet code read from the PLC. EngineTypeGetOver_PLC
            // passes orderflag_PLC in the same position for its insert.
            MisDataFun.OpName_MIS_MOBY_Insert(
                opName,
                product.EngineTypeID,
                product.EngineType,
                product.EngineID,
                trayCode,
                product.OrderForm,
                0,
                0,
                "");

            MesServerWork.MIS_BASE.Write_EngineTypeID_MES(opName, product.EngineTypeID);
            MesServerWork.MIS_BASE.Write_EngineID_MES(opName, product.EngineID);
            MesServerWork.MIS_BASE.Write_EngineType_MES(opName, product.EngineType);
            MesServerWork.MIS_BASE.Write_OrderForm_MES(opName, product.OrderForm);
            // Raised after all four product fields are written, so the flag is never set while the
            // fields are only partly updated.
            MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(opName, true);
            // Stored only after every step has succeeded. MesRead's quality save fails for a
            // product without this entry.
            RememberManualStaticMinutesForProduct(product.EngineID, minStaticMinutes);
            message = "PAD确认上线成功：" + product.EngineID;
            return true;
        }

        /// <summary>
        /// Read-only check for the tablet scan. Unlike confirmation, it does not require the tray
        /// signal. It returns false only when the product or its start time cannot be found.
        /// Otherwise it returns true and reports whether confirmation is allowed in a result field.
        /// The result has eleven '^'-separated fields, for example "ENG1^F1^T1^5^OP420^2024-01-01
        /// 08:00:00^45.5^30^1^1^允许确认上线".
        /// </summary>
        private bool QueryManualStaticOutProduct(string opName, string engineID, decimal minStaticMinutes, out string resultMessage)
        {
            resultMessage = "";

            if (!TryGetManualStaticOutProduct(engineID, out ManualStaticOutProduct product, out resultMessage))
                return false;

            if (!TryBuildManualStaticOutData(product.EngineID, 1, out ManualStaticOutData staticOutData, out resultMessage))
                return false;

            bool timeEnough = IsManualStaticTimeEnough(staticOutData, minStaticMinutes, out string timeMessage);
            MesServerWork.MIS_BASE.Read_PartLoad(opName, out bool partLoad);
            bool canConfirm = timeEnough && partLoad;
            // If the time is too short, that message wins over the missing load request, so the
            // tablet sees the rest-time shortfall first.
            string reason = canConfirm ? "允许确认上线" :
                (!timeEnough ? timeMessage : "PLC尚未申请上线，不允许确认上线");
            resultMessage = string.Join("^", new[]
            {
                product.EngineID,
                product.OrderForm,
                product.EngineType,
                product.EngineTypeID.ToString(),
                staticOutData.SourceOpName,
                staticOutData.StartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                staticOutData.Minutes.ToString("0.##"),
                minStaticMinutes.ToString("0.##"),
                partLoad ? "1" : "0",
                canConfirm ? "1" : "0",
                reason
            });
            return true;
        }

        /// <summary>
        /// Replies "1^message" or "0^message" on both the tablet topic and
        /// SendMessageFun.SendInfomation. Failures are also raised as a station notice.
        /// </summary>
        private void SendManualStaticOutResult(string opName, string command, bool success, string message)
        {
            string value = (success ? "1" : "0") + "^" + message;
            SendManualStaticPadMqttMessage(command, opName, value);
            SendMessageFun.SendInfomation(command, value, opName);

            if (!success)
                SendMessage.AsyncSendMessage_Notice(opName, "【" + opName + "】" + message);
        }

        /// <summary>
        /// Payload format is "MES|command|station|value", for example
        /// "MES|PadScanQuery|OP431|1^ENG1^...".
        /// </summary>
        private void SendManualStaticPadMqttMessage(string command, string opName, string value)
        {
            SendMessage.AsyncSendNotOpMessage(
                ManualStaticPadTopic,
                "MES|" + command + "|" + opName + "|" + value);
        }

        /// <summary>
        /// Overwrites any earlier minimum for the same product, so the latest confirmation wins.
        /// </summary>
        private void RememberManualStaticMinutesForProduct(string engineID, decimal minStaticMinutes)
        {
            lock (ManualStaticMinutesLocker)
            {
                ManualStaticMinutesByEngine[engineID] = minStaticMinutes;
            }
        }

        /// <summary>
        /// On a miss it returns false and sets the out value to the 30-minute default. Its only
        /// caller treats false as an error, so the default is not used there.
        /// </summary>
        private bool TryGetManualStaticMinutesForProduct(string engineID, out decimal minStaticMinutes)
        {
            lock (ManualStaticMinutesLocker)
            {
                if (ManualStaticMinutesByEngine.ContainsKey(engineID))
                {
                    minStaticMinutes = ManualStaticMinutesByEngine[engineID];
                    return true;
                }
            }

            minStaticMinutes = DefaultManualStaticMinutes;
            return false;
        }

        /// <summary>
        /// 功能
        /// WEB：WEB_页面反馈到服务器数据传递
        /// PLC：PLC_PLC信号反馈到服务器数据传递
        /// DB:DB_定时从数据库获取数据
        /// </summary>
        /// <param name="recData"></param>
        public void FunWork(string recData)
        {
            // The parsed list must have at least four elements, otherwise the indexers below
            // throw. The order is command type, tag, station, data.
            List<string> dataList = MisDataFun.GetCmdStringList(recData);

            string cmdType = dataList[0];
            string tagID = dataList[1];
            string opName = dataList[2];
            string TagData = dataList[3];
            CustomeEvetnArgs e = new CustomeEvetnArgs();
            switch (cmdType)
            {
                // Tablet commands are rebuilt as "tag|data" because WebSubmit splits on '|' and
                // expects exactly two parts.
                case "WEB":
                    e.OpName = opName;
                    e.TagValue = tagID + "|" + TagData;
                    fun_WebSubmit(e);
                    break;
                // For PLC events the data field is JSON that replaces the whole event object. The
                // station from the list is only used for the alarm reset in RoutePlcSignal. Any
                // other command type is ignored.
                case "PLC":
                    e = JsonConvert.DeserializeObject<CustomeEvetnArgs>(TagData);
                    e.TagValue = NormalizeTagValue(e.TagValue);
                    RoutePlcSignal(e, opName);
                    break;
            }
        }

        // 将布尔字符串归一为 PLC 信号期望的 "0"/"1"，
        // 避免 Convert.ToInt32 解析 "False"/"True" 报错。
        private string NormalizeTagValue(object tagValue)
        {
            // Convert.ToString of a null object gives an empty string, which passes through
            // unchanged.
            string raw = Convert.ToString(tagValue);
            switch (raw.ToLower())
            {
                case "false": return "0";
                case "true": return "1";
                default: return raw;
            }
        }

        /// <summary>
        /// Chooses the handler from the event's tag type code. Every handler except the alarm reset
        /// is queued on the thread pool, and unknown codes are ignored. Code 14 queues two handlers
        /// for the same event.
        /// </summary>
        private void RoutePlcSignal(CustomeEvetnArgs e, string opName)
        {
            switch (e.TagTypeCodeID.ToString())
            {
                case "2":   // 托盘到位
                    fun_WorkStart(e);
                    break;
                case "19":
                    fun_MesRead(e);
                    break;
                case "43":  // PLC申请上线
                    PartLoad(e);
                    break;
                case "44":// PLC传递机型
                    fun_EngineTypeGetOverPLC(e);
                    break;
                case "14":
                    fun_HeartBeatMIS(e);
                    fun_HeartBeatPLC(e);
                    break;
                case "61"://重置报警
                    // Runs synchronously on the caller's thread and clears the station's error
                    // type to 0.
                    MesServerWork.MIS_BASE.Write_MesErrorType(opName, 0);
                    break;
                default:
                    break;
            }


        }

        #region 线程分队列
        /// <summary>
        /// 托盘PLC返回机型
        /// </summary>
        /// <param name="e"></param>
        public void fun_EngineTypeGetOverPLC(CustomeEvetnArgs e)
        {
            // Thread-pool items have no ordering between them, so a handler for a later PLC event
            // may run before an earlier one. Only EngineTypeGetOver_PLC is serialized, by its
            // lock.
            ThreadPool.QueueUserWorkItem(EngineTypeGetOver_PLC, e);
        }

        /// <summary>
        ///  工艺能通过，开始保存数据,托盘进站
        /// </summary>
        /// <param name="e"></param>
        public void fun_MesRead(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(MesRead, e);
        }

        /// <summary>
        /// 托盘到位
        /// </summary>
        /// <param name="e"></param>
        public void fun_WorkStart(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WorkStart, e);
        }

        /// <summary>
        ///  WEB提交
        /// </summary>
        /// <param name="e"></param>
        public void fun_WebSubmit(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(WebSubmit, e);
        }

        /// <summary>
        ///  心跳
        /// </summary>
        /// <param name="e"></param>
        public void fun_HeartBeatMIS(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(HeartBeatMES, e);
        }

        /// <summary>
        ///  心跳
        /// </summary>
        /// <param name="e"></param>
        public void fun_HeartBeatPLC(CustomeEvetnArgs e)
        {
            ThreadPool.QueueUserWorkItem(HeartBeatPLC, e);
        }
        #endregion

        #region 逻辑处理
        /// <summary>
        /// 收到PLC的机型信号后，验证、测试发动机型号
        /// </summary>
        /// <param name="e"></param>
        private void EngineTypeGetOver_PLC(object e)
        {
            // Accepts the product the PLC hands over only if it matches the tablet confirmation.
            // The checks run in this order: PLC fields present, MES-side fields present, codes
            // equal, type IDs equal, product still in the database, MES entry call returns code
            // "0". The first failure goes to WriteManualStaticEngineError, which clears FixAllow.
            // Only full success records the product and sets FixAllow true.
            lock (lockBarcodeEngineTypeGetOver)
            {
                try
                {
                    CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                    string opName = Convert.ToString(customEvevtArgument.OpName);
                    // The tag value has already been normalized, so "True" arrives as "1". A value
                    // that is not an integer throws and ends in the catch block below.
                    int flagValue = Convert.ToInt32(customEvevtArgument.TagValue);
                    if (flagValue != 1)
                    {
                        MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC传递机型取消！");
                        MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                        return;
                    }

                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC传递机型！");
                    // Clears tag 34 before the checks. WriteManualStaticEngineError sets it back
                    // to true on any failure.
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);

                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out int engineTypeID_PLC, out string engineType_PLC, out string engineID_PLC, out int orderflag_PLC, out string plcBarcodeErrorType);
                    MesServerWork.MIS_BASE.GetEngineTypeFromPLC_MES(opName, out int engineTypeID_MES, out string engineType_MES, out string engineID_MES, out string orderform_MES);

                    if (string.IsNullOrWhiteSpace(engineID_PLC) || engineTypeID_PLC <= 0)
                    {
                        WriteManualStaticEngineError(opName, "PLC产品码或机型为空，产品码：" + engineID_PLC + "，机型代码：" + engineTypeID_PLC);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(engineID_MES) || engineTypeID_MES <= 0)
                    {
                        WriteManualStaticEngineError(opName, "未查询到PAD确认上线信息，请先在PAD确认上线");
                        return;
                    }

                    // Compared after trimming and ignoring case, so "eng1 " and "ENG1" match.
                    if (!string.Equals(engineID_PLC.Trim(), engineID_MES.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        WriteManualStaticEngineError(opName, "PLC产品码与PAD确认产品码不一致，PLC：" + engineID_PLC + "，PAD：" + engineID_MES);
                        return;
                    }

                    if (engineTypeID_PLC != engineTypeID_MES)
                    {
                        WriteManualStaticEngineError(opName, "PLC机型与PAD确认机型不一致，PLC：" + engineTypeID_PLC + "，PAD：" + engineTypeID_MES);
                        return;
                    }

                    // Queried again so the recorded order, type and type ID come from the database
                    // rather than from the PLC.
                    if (!TryGetManualStaticOutProduct(engineID_PLC, out ManualStaticOutProduct currentProduct, out string productMessage))
                    {
                        WriteManualStaticEngineError(opName, productMessage);
                        return;
                    }

                    string miCode = null;
                    string miMessage = null;
                    MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData(opName, engineID_PLC, ref miCode, ref miMessage);
                    // Any code other than "0", including null when the call sets nothing, is
                    // treated as a failed entry.
                    if (miCode != "0")
                    {
                        WriteManualStaticEngineError(opName, "进站失败：" + engineID_PLC + "，code：" + miCode + "，message：" + miMessage);
                        return;
                    }

                    MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "进站成功：" + engineID_PLC);
                    // The fifth argument here is the PLC's order flag, the position where
                    // ConfirmManualStaticOutProduct passes the pallet code.
                    MisDataFun.OpName_MIS_MOBY_Insert(opName, currentProduct.EngineTypeID, currentProduct.EngineType, currentProduct.EngineID, orderflag_PLC, currentProduct.OrderForm, 0, 0, "");
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, true);
                    SendMessage.AsyncSendMessage_Notice(opName, "【" + opName + "】进站成功，允许PLC工作：" + engineID_PLC);
                }
                catch (Exception ex)
                {
                    MyLogHelper.Error("Function1062.EngineTypeGetOver", ex.Message);
                    // The station comes from the event object again, because opName is declared
                    // inside the try block.
                    WriteManualStaticEngineError(((CustomeEvetnArgs)e).OpName, "进站验证失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// The shared failure path for the type handoff: it denies FixAllow, raises tag 34,
        /// notifies the station and logs under EngineTypeGetOver.
        /// </summary>
        private void WriteManualStaticEngineError(string opName, string message)
        {
            MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, true);
            SendMessage.AsyncSendMessage_Notice(opName, "【" + opName + "】" + message);
            MisDataFun.LogRecording_OP(opName, "ERROR", "EngineTypeGetOver", message);
        }

        /// <summary>
        /// MIS监视PLC心跳
        /// </summary>
        /// <param name="e"></param>
        private void HeartBeatMES(object e)
        {
            try
            {
                CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(customEvevtArgument.OpName);
                int flagValue = Convert.ToInt32(customEvevtArgument.TagValue);
                // Writes the received heartbeat value straight into the tag with type ID 15.
                MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(15, opName, flagValue);
            }
            catch (Exception ex)
            {
                //记录错误日志
                MyLogHelper.Error("Function1062.HeartBeatMES", ex.Message);
            }
        }

        /// <summary>
        /// MIS监视PLC心跳
        /// </summary>
        /// <param name="e"></param>
        private void HeartBeatPLC(object e)
        {
            try
            {
                CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(customEvevtArgument.OpName);
                int flagValue = Convert.ToInt32(customEvevtArgument.TagValue);
                // Reads the current value of the tag with type ID 14 and broadcasts it as
                // "MES|HeartBeatPLC|station|value".
                int heartBeatPLC = Convert.ToInt32(MesServerWork.MIS_BASE.Read_TagValueByTagTypeID(14, opName));
                SendMessage.AsyncSendMessage("MES|HeartBeatPLC|" + opName + "|" + heartBeatPLC);
            }
            catch (Exception ex)
            {
                //记录错误日志
                MyLogHelper.Error("Function1062.HeartBeatPLC", ex.Message);
            }
        }

        /// <summary>
        /// PLC托盘MES读取
        /// </summary>
        /// <param name="e"></param>
        private void MesRead(object e)
        {
            try
            {
                CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(customEvevtArgument.OpName);
                int flagValue = Convert.ToInt32(customEvevtArgument.TagValue);

                // When the PLC withdraws the request, both finish flags are cleared and the
                // station result is set to -99 before returning.
                if (flagValue != 1)
                {
                    MesServerWork.MIS_BASE.Write_MesReadOver(opName, false);
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, false);
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(opName, -99);
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC允许保存数据取消！");
                    return;
                }

                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC允许保存OP431静置数据！");
                // Only the product code from the PLC is used. The type, type ID and order are
                // overwritten by the database lookup below.
                MesServerWork.MIS_BASE.GetEngineTypeFromPLC(opName, out int engineTypeId, out string engineType, out string engineID, out int orderFlag, out string errorType);
                if (string.IsNullOrWhiteSpace(engineID))
                {
                    WriteManualStaticMesReadError(opName, "PLC产品码为空，无法保存静置数据");
                    return;
                }

                MisDataFun.Moby_Select_PDC(engineID, out string orderForm, out engineType, out engineTypeId);
                if (engineTypeId <= 0)
                {
                    WriteManualStaticMesReadError(opName, "未查询到产品执行信息：" + engineID);
                    return;
                }

                // The PLC's quality mask is normalized before use, so any value other than 1 saves
                // the product as not good.
                MesServerWork.MIS_BASE.Read_QualityMask(opName, out int qualityMaskTemp);
                qualityMaskTemp = NormalizeManualStaticQualityMask(qualityMaskTemp);
                // The rest time is recalculated at save time, so the stored minutes run up to this
                // moment, not to the confirmation. The rest time is not compared with the minimum
                // here; the minimum only appears as the limit column of the quality items.
                if (!TryBuildManualStaticOutData(engineID, qualityMaskTemp, out ManualStaticOutData staticOutData, out string staticMessage))
                {
                    WriteManualStaticMesReadError(opName, staticMessage);
                    return;
                }

                // Fails when no tablet confirmation stored a minimum for this product, for example
                // after a process restart.
                if (!WriteManualStaticOutQualityData(opName, engineID, staticOutData, out string saveMessage))
                {
                    WriteManualStaticMesReadError(opName, saveMessage);
                    return;
                }

                MisDataFun.WorkStartInsert(opName, qualityMaskTemp);

                DataTable qualityParamsDT = null;
                // The quality group read back for this product is sent to the factory MES. An
                // empty group stops the save instead of reporting the product out without data.
                MisDataFun.GetPartQualityGroupParams(opName, engineID, ref qualityParamsDT);
                if (qualityParamsDT == null || qualityParamsDT.Rows.Count == 0)
                {
                    WriteManualStaticMesReadError(opName, "未查询到OP431静置质量数据组，禁止静默出站：" + engineID);
                    return;
                }

                string sendMesResult = null;
                string sendMesResultMessage = null;
                // Result "0" reports the station result with the PLC's mask. Result "13921" is
                // handled as a not-good outcome: the mask is forced to 2 and the station still
                // finishes. Any other result is an error and leaves both finish flags cleared.
                MisDataSaveDate.CallWebService.Call_dataCollectForSfcEx(opName, engineID, qualityParamsDT, qualityMaskTemp, ref sendMesResult, ref sendMesResultMessage);
                if (sendMesResult == "0")
                {
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(opName, qualityMaskTemp);
                }
                else if (sendMesResult == "13921")
                {
                    qualityMaskTemp = 2;
                    MesServerWork.MIS_BASE.Write_OpNameIsOk(opName, qualityMaskTemp);
                    MisDataFun.LogRecording_OP(opName, "INFO", "MOM", engineID + " 工厂MES质量判定不合格，按不合格完成OP431过站");
                }
                else
                {
                    WriteManualStaticMesReadError(opName, "出站失败：" + engineID + "，错误代码：" + sendMesResult + "，消息：" + sendMesResultMessage);
                    return;
                }

                // The finish flags are raised only after the station result is written, so the PLC
                // sees the result before the finish signal.
                MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, true);
                MesServerWork.MIS_BASE.Write_MesReadOver(opName, true);
                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES保存OP431静置数据完成！");
                MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "MES工作完成！");
            }
            catch (Exception ex)
            {
                MyLogHelper.Error("Function1062.MesRead", ex.Message);
                WriteManualStaticMesReadError(((CustomeEvetnArgs)e).OpName, "保存静置数据失败：" + ex.Message);
            }
        }

        /// <summary>
        /// The shared failure path for the save: it clears both finish flags, raises tag 34,
        /// notifies the station and logs under MesRead.
        /// </summary>
        private void WriteManualStaticMesReadError(string opName, string message)
        {
            MesServerWork.MIS_BASE.Write_MesReadOver(opName, false);
            MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, false);
            MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, true);
            SendMessage.AsyncSendMessage_Notice(opName, "【" + opName + "】" + message);
            MisDataFun.LogRecording_OP(opName, "ERROR", "MesRead", message);
        }

        /// <summary>
        /// PLC请求托盘上线
        /// </summary>
        /// <param name="e"></param>
        private void PartLoad(object e)
        {
            try
            {
                CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(customEvevtArgument.OpName);
                int flagValue = Convert.ToInt32(customEvevtArgument.TagValue);
                // On a load request of 1 it clears tag 34 and asks the tablet to scan. Any other
                // value withdraws the load, which clears EngineTypeGetOver_MES and FixAllow so an
                // earlier confirmation cannot release the next product.
                if (flagValue == 1)
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC申请上线，等待PAD扫描已有产品！");
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);
                    SendMessage.AsyncSendMessage_Notice(opName, "【" + opName + "】PLC已申请上线，请PAD扫描产品码");
                    SendMessageFun.SendInfomation("PartLoad", "1", opName);
                }
                else
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "PLC申请上线取消！");
                    MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(opName, false);
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);
                    SendMessageFun.SendInfomation("PartLoad", "0", opName);
                }
            }
            catch (Exception ex)
            {
                MyLogHelper.Error("Function1062.PartLoad", ex.Message);
                // Logged under the fixed station name because opName is out of scope in the catch
                // block.
                MisDataFun.LogRecording_OP(ManualStaticOutOpName, "ERROR", "PartLoad", ex.Message);
            }
        }


        /// <summary>
        /// WEB传回数据后
        /// </summary>
        /// <param name="e"></param>
        private void WebSubmit(object e)
        {
            try
            {
                CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(customEvevtArgument.OpName);
                string raw = Convert.ToString(customEvevtArgument.TagValue);
                string[] parts = raw.Split('|');
                // Expects exactly "tag|data". An extra '|' inside the data also makes the length
                // wrong and the command is rejected.
                if (parts.Length != 2)
                {
                    MisDataFun.LogRecording_OP(opName, "ERROR", "WEB", "PAD命令格式错误，内容：" + raw);
                    return;
                }
                string tagID = parts[0].Trim();
                string TagData = parts[1].Trim();

                switch (tagID)
                {
                    case "PadScanQuery":
                        // When the request is invalid, TryGetManualStaticPadRequest has already
                        // replied to the tablet and logged the error, so nothing more is sent.
                        if (!TryGetManualStaticPadRequest(opName, tagID, TagData, out string scanQueryEngineID, out decimal scanQueryMinutes))
                            return;

                        bool scanQuerySuccess = QueryManualStaticOutProduct(opName, scanQueryEngineID, scanQueryMinutes, out string scanQueryMessage);
                        SendManualStaticOutResult(opName, tagID, scanQuerySuccess, scanQueryMessage);
                        // Query failures are logged as WARNING and confirmation failures as ERROR.
                        MisDataFun.LogRecording_OP(opName, scanQuerySuccess ? "INFO" : "WARNING", tagID, scanQueryMessage);
                        break;
                    case "PadConfirmOnline":
                        if (!TryGetManualStaticPadRequest(opName, tagID, TagData, out string confirmEngineID, out decimal confirmMinutes))
                            return;

                        bool confirmSuccess = ConfirmManualStaticOutProduct(opName, confirmEngineID, confirmMinutes, out string confirmMessage);
                        SendManualStaticOutResult(opName, tagID, confirmSuccess, confirmMessage);
                        MisDataFun.LogRecording_OP(opName, confirmSuccess ? "INFO" : "ERROR", tagID, confirmMessage);
                        break;
                    case "IniSingalToWeb":
                        // Pushes the station's current state to the page; it sends no reply
                        // through SendManualStaticOutResult.
                        InitializeSingalToWeb(opName);
                        break;
                    default:
                        MisDataFun.LogRecording_OP(opName, "WARNING", "WebSubmit", "不支持的PAD命令：" + tagID);
                        break;
                }
            }
            catch (Exception ex)
            {
                MyLogHelper.Error("Function1062.WebSubmit", ex.Message);
                MisDataFun.LogRecording_OP(ManualStaticOutOpName, "ERROR", "WebSubmit", ex.Message);
            }
        }

        /// <summary>
        /// Parses "code" or "code^minutes". For example, "ENG1^45" gives ENG1 and 45, and "ENG1"
        /// gives ENG1 and the 30-minute default. It rejects blank input, any '&amp;', more than one
        /// '^', a blank code, and minutes that fail to parse or are negative; zero minutes is
        /// accepted. Each rejection replies to the tablet with a failure and logs it.
        /// </summary>
        private bool TryGetManualStaticPadRequest(
            string opName,
            string command,
            string value,
            out string engineID,
            out decimal minStaticMinutes)
        {
            engineID = "";
            minStaticMinutes = DefaultManualStaticMinutes;

            string raw = Convert.ToString(value).Trim();
            if (string.IsNullOrWhiteSpace(raw))
            {
                string message = "PAD命令参数为空，格式：" + command + "|产品码 或 " + command + "|产品码^最小静置分钟数";
                SendManualStaticOutResult(opName, command, false, message);
                MisDataFun.LogRecording_OP(opName, "ERROR", "WEB", message);
                return false;
            }

            if (raw.Contains("&"))
            {
                string message = "PAD命令参数格式错误，格式：" + command + "|产品码 或 " + command + "|产品码^最小静置分钟数，收到：" + value;
                SendManualStaticOutResult(opName, command, false, message);
                MisDataFun.LogRecording_OP(opName, "ERROR", "WEB", message);
                return false;
            }

            string[] parts = raw.Split('^');
            if (parts.Length > 2)
            {
                string message = "PAD命令参数格式错误，格式：" + command + "|产品码 或 " + command + "|产品码^最小静置分钟数，收到：" + value;
                SendManualStaticOutResult(opName, command, false, message);
                MisDataFun.LogRecording_OP(opName, "ERROR", "WEB", message);
                return false;
            }

            engineID = parts[0].Trim();
            if (string.IsNullOrWhiteSpace(engineID))
            {
                string message = "PAD命令产品码为空，格式：" + command + "|产品码 或 " + command + "|产品码^最小静置分钟数";
                SendManualStaticOutResult(opName, command, false, message);
                MisDataFun.LogRecording_OP(opName, "ERROR", "WEB", message);
                return false;
            }

            if (parts.Length == 2)
            {
                string minutesText = parts[1].Trim();
                // decimal.TryParse uses the current culture's number format, so the decimal
                // separator depends on the server's settings.
                if (!decimal.TryParse(minutesText, out minStaticMinutes) || minStaticMinutes < 0m)
                {
                    string message = "PAD命令最小静置分钟数无效，收到：" + minutesText;
                    SendManualStaticOutResult(opName, command, false, message);
                    MisDataFun.LogRecording_OP(opName, "ERROR", "WEB", message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the current product from the database and each station flag to the page as "0"/"1"
        /// tags, then the active alarms. The 5123 message is sent only when a product code is
        /// present. CurrentProduct is sent as "code^typeID^type^order".
        /// </summary>
        private void InitializeSingalToWeb(string opName)
        {
            MesServerWork.MIS_BASE.GetEngineTypeFromDB(opName, out int iEngineTypeID, out string sEngineType, out string sEngineID, out int iOrderform);
            MesServerWork.MIS_BASE.Read_WorkStart(opName, out bool bTray);
            MesServerWork.MIS_BASE.Read_PartLoad(opName, out bool bPartLoad);
            MesServerWork.MIS_BASE.Read_EngineGetOver_PLC(opName, out bool bEngineTypeGetOver_PLC);
            MesServerWork.MIS_BASE.Read_FixAllow(opName, out bool bFixedOk);
            MesServerWork.MIS_BASE.Read_QualityData_Read_CF(opName, out bool bMesRead);
            MesServerWork.MIS_BASE.Read_MesReadOver(opName, out bool bMesReadOver);
            MesServerWork.MIS_BASE.Read_MaterialVerifyOver(opName, out bool bMaterialVerifyOver);
            MesServerWork.MIS_BASE.Read_QualityMask(opName, out int iQualityMask);
            MesServerWork.MIS_BASE.Read_FalseGo(opName, out bool bFalseGo);

            if (!string.IsNullOrWhiteSpace(sEngineID))
                SendMessageFun.SendMessage("5123", "1111", opName);

            SendMessageFun.SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(bTray)), opName);
            SendMessageFun.SendInfomation("PartLoad", Convert.ToString(Convert.ToInt32(bPartLoad)), opName);
            SendMessageFun.SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(bEngineTypeGetOver_PLC)), opName);
            SendMessageFun.SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(bFixedOk)), opName);
            SendMessageFun.SendInfomation("MesRead", Convert.ToString(Convert.ToInt32(bMesRead)), opName);
            SendMessageFun.SendInfomation("MesReadOver", Convert.ToString(Convert.ToInt32(bMesReadOver)), opName);
            SendMessageFun.SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(bMaterialVerifyOver)), opName);
            SendMessageFun.SendInfomation("QualityMask", Convert.ToString(iQualityMask), opName);
            SendMessageFun.SendInfomation("FalseGO", Convert.ToString(Convert.ToInt32(bFalseGo)), opName);
            SendMessageFun.SendInfomation("CurrentProduct", sEngineID + "^" + iEngineTypeID + "^" + sEngineType + "^" + iOrderform, opName);
            InitAlarm(opName);
        }

        private void InitAlarm(string opName)
        {
            Hashtable selectAlarm;
            MisDataSaveDate.FuntionMesRead.Alarm_InitAlarm_Send(opName, out selectAlarm);
            // Each alarm entry is sent as its key and value text.
            foreach (DictionaryEntry de in selectAlarm)
                MisDataSaveDate.FuntionMesRead.Send_AlarmMsg(de.Key.ToString(), de.Value.ToString());
        }

        /// <summary>
        /// 托盘到位准备开始工作
        /// </summary>
        /// <param name="e"></param>
        private void WorkStart(object e)
        {
            try
            {
                CustomeEvetnArgs customEvevtArgument = (CustomeEvetnArgs)e;
                string opName = Convert.ToString(customEvevtArgument.OpName);
                string flagValue = customEvevtArgument.TagValue.ToString();
                // The value is compared as text, which works because NormalizeTagValue turns
                // "True" into "1".
                if (flagValue == "1")
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "工件到位！");
                    MisDataFun.MOBY_TrayStart_Update(opName);
                    MesServerWork.MIS_BASE.Write_TagValueByTagTypeID(34, opName, false);
                }
                else
                {
                    MisDataFun.LogRecording_OP(opName, "INFO", "MIS", "工件离开！");
                    // When the part leaves, every MES-side flag and product field for the station
                    // is reset, including EngineTypeGetOver_MES, so the next tray starts without a
                    // tablet confirmation. The stored minimum rest times are left as they are.
                    MesServerWork.MIS_BASE.Write_EngineTypeGetOver_MES(opName, false);
                    MesServerWork.MIS_BASE.Write_MesWorkFinish(opName, false);
                    MesServerWork.MIS_BASE.Write_FalseGO(opName, false);
                    MesServerWork.MIS_BASE.Write_ConfirmOkGo(opName, false);
                    MesServerWork.MIS_BASE.Write_FixAllow(opName, false);
                    MesServerWork.MIS_BASE.Write_MesReadOver(opName, false);
                    MesServerWork.MIS_BASE.Write_EngineTypeID_MES(opName, 0);
                    MesServerWork.MIS_BASE.Write_EngineID_MES(opName, "");
                    MesServerWork.MIS_BASE.Write_EngineType_MES(opName, "");
                    MesServerWork.MIS_BASE.Write_OrderForm_MES(opName, "");
                    MesServerWork.MIS_BASE.Write_MesErrorType(opName, 0);
                }
            }
            catch (Exception ex)
            {
                // Logged under the literal name "Function1062" rather than the station name,
                // because opName is out of scope here.
                MisDataFun.LogRecording_OP("Function1062", "ERROR", "WorkStart", ex.Message);
            }
        }
        #endregion
    }
}
