/*
 * Static helpers that turn station events into parameterized SQL sent through SqlCmd.ExecuteSql,
 * with P building each named ParamData. MIS_MOBY keeps the station's current product, written by
 * an insert-or-update. MOBY_TrayStart_Update stamps that row, and WorkStartInsert copies its
 * EngineID into 工位过站记录, so both of them act only after the station's row exists. The query helpers
 * fall back to defaults or return whatever table SqlCmd gives back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataLinkMesWork;
using SqlServerCmd;

namespace MisDataFunDll
{
    /// <summary>
    /// 工位数据：消息拆分、产品计划、工位当前产品、过站记录、工位日志、质量数据
    /// </summary>
    public class MisDataFun
    {
        private static ParamData P(string name, object value)
        {
            return new ParamData { name = name, value = value };
        }

        /// <summary>
        /// 按 | 拆分消息
        /// </summary>
        public static List<string> GetCmdStringList(string recData)
        {
            // Split keeps empty fields, so "WEB||x" gives three items, "WEB", "" and "x". Text
            // with no | gives a one-item list, and null input throws.
            return new List<string>(recData.Split('|'));
        }

        /// <summary>
        /// 从产品执行计划查询产品的订单、机型和机型代码，查不到时机型代码为 0
        /// </summary>
        public static void Moby_Select_PDC(string engineID, out string orderForm, out string engineType, out int engineTypeID)
        {
            // The defaults are set before the query, so every out value is assigned even when the
            // product is unknown or the query fails; the caller then sees "", "" and 0.
            orderForm = "";
            engineType = "";
            engineTypeID = 0;
            // Trim runs on engineID, so a null engineID throws before any query is sent.
            ParamData[] p = { P("EngineID", engineID.Trim()) };
            DataTable dt;
            if (!SqlCmd.ExecuteSql("SELECT OrderForm, EngineType, EngineTypeID FROM 产品执行计划 WHERE EngineID=@EngineID", ref p, out dt) || dt.Rows.Count == 0)
                return;
            // Only the first row is read. Convert.ToString turns a DBNull into "", but
            // Convert.ToInt32 on a DBNull EngineTypeID throws InvalidCastException.
            orderForm = Convert.ToString(dt.Rows[0]["OrderForm"]);
            engineType = Convert.ToString(dt.Rows[0]["EngineType"]);
            engineTypeID = Convert.ToInt32(dt.Rows[0]["EngineTypeID"]);
        }

        /// <summary>
        /// 写入工位当前产品（每个工位一行）
        /// </summary>
        public static void OpName_MIS_MOBY_Insert(string opName, int engineTypeID, string engineType, string engineID, int orderFlag,
            string orderForm, int qualityMask, int repairFlag, string remark)
        {
            ParamData[] p = { P("OpName", opName), P("EngineTypeID", engineTypeID), P("EngineType", engineType), P("EngineID", engineID),
                P("OrderFlag", orderFlag), P("OrderForm", orderForm), P("QualityMask", qualityMask), P("RepairFlag", repairFlag), P("Remark", remark) };
            // When a row with the same unique key already exists, ON DUPLICATE KEY UPDATE
            // overwrites every field instead of adding a row. 更新时间 is set to NOW() on both paths.
            SqlCmd.ExecuteSql("INSERT INTO MIS_MOBY (OpName, EngineTypeID, EngineType, EngineID, OrderFlag, OrderForm, QualityMask, RepairFlag, Remark, 更新时间) " +
                "VALUES (@OpName, @EngineTypeID, @EngineType, @EngineID, @OrderFlag, @OrderForm, @QualityMask, @RepairFlag, @Remark, NOW()) ON DUPLICATE KEY UPDATE " +
                "EngineTypeID=@EngineTypeID, EngineType=@EngineType, EngineID=@EngineID, OrderFlag=@OrderFlag, OrderForm=@OrderForm, " +
                "QualityMask=@QualityMask, RepairFlag=@RepairFlag, Remark=@Remark, 更新时间=NOW()", ref p);
        }

        /// <summary>
        /// 托盘到位：在工位当前产品行记下到位时间
        /// </summary>
        public static void MOBY_TrayStart_Update(string opName)
        {
            ParamData[] p = { P("OpName", opName) };
            // If the station has no MIS_MOBY row, no row matches and nothing changes.
            SqlCmd.ExecuteSql("UPDATE MIS_MOBY SET 托盘到位时间=NOW() WHERE OpName=@OpName", ref p);
        }

        /// <summary>
        /// 写入工位当前产品的过站记录
        /// </summary>
        public static void WorkStartInsert(string opName, int qualityMask)
        {
            ParamData[] p = { P("OpName", opName), P("QualityMask", qualityMask) };
            // INSERT … SELECT writes one record for each MIS_MOBY row of the station and none if
            // it has no row. The EngineID comes from that row, so it must already hold the
            // product.
            SqlCmd.ExecuteSql("INSERT INTO 工位过站记录 (EngineID, 工位号, 合格标志, 离开时间) SELECT EngineID, OpName, @QualityMask, NOW() FROM MIS_MOBY WHERE OpName=@OpName", ref p);
        }

        /// <summary>
        /// 工位日志
        /// </summary>
        public static void LogRecording_OP(string opName, string level, string source, string message)
        {
            ParamData[] p = { P("OpName", opName), P("Level", level), P("Source", source), P("Message", message) };
            SqlCmd.ExecuteSql("INSERT INTO 工位日志 (工位号, 级别, 来源, 内容, 记录时间) VALUES (@OpName, @Level, @Source, @Message, NOW())", ref p);
        }

        /// <summary>
        /// 产品在工位最新一次质量索引下的质量数据
        /// </summary>
        public static void GetPartQualityGroupParams(string opName, string engineID, ref DataTable dt)
        {
            ParamData[] p = { P("OpName", opName), P("EngineID", engineID) };
            // The subquery picks the highest 测量数据合格索引 id for this product and station. If no index
            // row exists, MAX gives NULL, "Id_tagCF = NULL" matches nothing, and dt has no rows.
            // Whatever table the caller passed in is replaced.
            SqlCmd.ExecuteSql("SELECT TagID, TagValue, IsGoodBad, 测量项目, 测量单位, 理论值, 上限值, 下限值 FROM 测量数据合格 WHERE Id_tagCF = " +
                "(SELECT MAX(Id_tagCF) FROM 测量数据合格索引 WHERE EngineID=@EngineID AND 工位号=@OpName) ORDER BY ID", ref p, out dt);
        }
    }
}
