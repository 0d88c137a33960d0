using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataLinkMesWork;
using MesServerFunctions;
using MesServerWork;
using MisDataSaveDate;
using SqlServerCmd;
using Xunit;

// 替身 MES 服务器等待线程池空闲来判断排队的工作已做完，所以测试不并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    public class FunctionMESTests
    {
        /// <summary>
        /// A new station name for each test. xUnit builds a new instance for each test, so every
        /// test has its own signals, MIS_MOBY row and log rows, and the "|" + op + "|" filter in
        /// Sent picks out only its own lines from the shared static list.
        /// </summary>
        private readonly string op = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static void Hand(string line)
        {
            MesServer.Hand(line, recData => new FunctionMES().FunWork(recData));
        }

        private void Plc(string signal, int tagType, string tagValueJson)
        {
            Hand("PLC|" + signal + "|" + op + "|{\"OpName\":\"" + op + "\",\"TagTypeCodeID\":" + tagType + ",\"TagValue\":" + tagValueJson + "}");
        }

        private List<string> Sent()
        {
            // Takes the same lock SendMessage.Send holds while adding, because pool threads may
            // still be writing to the list; the returned copy can be enumerated while sends go on.
            lock (SendMessage.Sent) { return SendMessage.Sent.Where(l => l.Contains("|" + op + "|")).ToList(); }
        }

        private string Last(string prefix)
        {
            // Gives the most recent matching line; Enumerable.Last throws when nothing matches,
            // which fails the test.
            return Sent().Last(l => l.StartsWith(prefix));
        }

        private object Signal(string name)
        {
            return MIS_BASE.GetSignal(op, name);
        }

        private static DataTable Sql(string sql, params object[] values)
        {
            // Values are named p0, p1 and so on in order, so the SQL refers to the first one as
            // @p0; a failed statement fails the test through Assert.True.
            ParamData[] p = values.Select((v, i) => new ParamData { name = "p" + i, value = v }).ToArray();
            DataTable dt;
            Assert.True(SqlCmd.ExecuteSql(sql, ref p, out dt));
            return dt;
        }

        /// <summary>
        /// 计划中的新产品，OP420 在 minutesAgo 分钟前离开
        /// </summary>
        private static string Product(int minutesAgo)
        {
            // A random product code, so a run never meets an older plan or pass record. The plan's
            // ORD-9, K20 and 7 come back later as OrderForm_MES, EngineType_MES and
            // EngineTypeID_MES.
            string engine = "E" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Sql("INSERT INTO 产品执行计划 VALUES (@p0, 'ORD-9', 'K20', 7)", engine);
            // The static time is measured from this OP420 leave time: Product(45) gives about 45
            // minutes, which passes a minimum of 30 or 40 and fails 50 or 60 in the tests below.
            Sql("INSERT INTO 工位过站记录 (EngineID, 工位号, 合格标志, 离开时间) VALUES (@p0, 'OP420', 1, @p1)", engine, DateTime.Now.AddMinutes(-minutesAgo));
            return engine;
        }

        /// <summary>
        /// The steps must come in this order, since PadConfirmOnline refuses without the tray
        /// signal (WorkStart) and then without the PLC online request (PartLoad); 45 minutes
        /// against a minimum of 30 lets the confirmation succeed.
        /// </summary>
        private string Confirmed()
        {
            string engine = Product(45);
            Plc("WorkStart", 2, "\"1\"");
            Plc("PartLoad", 43, "\"1\"");
            Hand("WEB|PadConfirmOnline|" + op + "|" + engine + "^30");
            return engine;
        }

        private void CheckedIn(string engine)
        {
            // Code and type code are set before the trigger, because the EngineTypeGetOverPLC
            // change compares the stored PLC values with the PAD confirmation; 7 matches the type
            // code planned by Product.
            Plc("EngineID_PLC", 0, "\"" + engine + "\"");
            Plc("EngineTypeID_PLC", 0, "\"7\"");
            Plc("EngineTypeGetOverPLC", 44, "true");
        }

        [Fact]
        public void PadScanQueryAnswersProductAndStaticTime()
        {
            string engine = Product(45);
            Hand("WEB|PadScanQuery|" + op + "|" + engine);
            // Answer fields after the "1" flag are product, order, type, type code and previous
            // station. Field 7 is the static minutes, field 8 the minimum, fields 9 and 10 are
            // flags and field 11 is a message. Without a "^minutes" part the query reports a
            // minimum of 30.
            string[] answer = Last("MES|PadScanQuery").Split('|')[3].Split('^');
            Assert.Equal(new[] { "1", engine, "ORD-9", "K20", "7", "OP420" }, answer.Take(6));
            Assert.Equal(new[] { "30", "0", "0", "PLC尚未申请上线，不允许确认上线" }, answer.Skip(8));
            Assert.InRange(decimal.Parse(answer[7]), 44.9m, 45.1m);
            // The same answer also goes to the OP431PAD topic, with that topic put in front.
            Assert.StartsWith("OP431PAD|MES|PadScanQuery|" + op + "|1^" + engine, Sent().First(l => l.StartsWith("OP431PAD")));

            Plc("PartLoad", 43, "\"1\"");
            Hand("WEB|PadScanQuery|" + op + "|" + engine + "^60");
            answer = Last("MES|PadScanQuery").Split('|')[3].Split('^');
            // After the online request field 9 turns "1"; the minimum of 60 is more than the 45
            // minutes, so the message reports the shortfall.
            Assert.Equal(new[] { "60", "1", "0" }, answer.Skip(8).Take(3));
            Assert.StartsWith("静置时间不足 60 分钟", answer[11]);

            Hand("WEB|PadScanQuery|" + op + "|NOPLAN");
            // An unknown code gives only the failure flag and a message, with none of the product
            // fields.
            Assert.Equal("MES|PadScanQuery|" + op + "|0^未查询到产品执行信息：NOPLAN", Last("MES|PadScanQuery"));
        }

        [Fact]
        public void PadConfirmOnlineWritesProductOnlyWhenAllowed()
        {
            string engine = Product(45);
            // The checks run in order: tray signal, PLC online request, product plan, then static
            // time. Each step below clears one check and meets the next refusal.
            Hand("WEB|PadConfirmOnline|" + op + "|" + engine);
            Assert.Equal("MES|PadConfirmOnline|" + op + "|0^当前无托盘到位信号，不允许扫码确认", Last("MES|PadConfirmOnline"));
            Plc("WorkStart", 2, "\"1\"");
            Hand("WEB|PadConfirmOnline|" + op + "|" + engine);
            Assert.Equal("MES|PadConfirmOnline|" + op + "|0^PLC尚未申请上线，不允许扫码确认", Last("MES|PadConfirmOnline"));
            Plc("PartLoad", 43, "\"1\"");
            Hand("WEB|PadConfirmOnline|" + op + "|NOPLAN");
            Assert.Equal("MES|PadConfirmOnline|" + op + "|0^未查询到产品执行信息：NOPLAN", Last("MES|PadConfirmOnline"));
            Hand("WEB|PadConfirmOnline|" + op + "|" + engine + "^50");
            Assert.StartsWith("MES|PadConfirmOnline|" + op + "|0^静置时间不足 50 分钟", Last("MES|PadConfirmOnline"));
            // A static-time refusal is also pushed to the station as a notice, and no product
            // signal is written.
            Assert.Contains("NOTICE|" + op + "|【" + op + "】静置时间不足 50 分钟", Last("NOTICE"));
            Assert.Null(Signal("EngineID_MES"));

            Hand("WEB|PadConfirmOnline|" + op + "|" + engine + "^40");
            // With 45 minutes against 40, the confirmation writes the product signals from the
            // plan, sets EngineTypeGetOver_MES and stores the product in the station's MIS_MOBY
            // row.
            Assert.Equal("MES|PadConfirmOnline|" + op + "|1^PAD确认上线成功：" + engine, Last("MES|PadConfirmOnline"));
            Assert.Equal(new object[] { engine, 7, "K20", "ORD-9", true },
                new[] { Signal("EngineID_MES"), Signal("EngineTypeID_MES"), Signal("EngineType_MES"), Signal("OrderForm_MES"), Signal("EngineTypeGetOver_MES") });
            Assert.Equal(engine, Sql("SELECT EngineID FROM MIS_MOBY WHERE OpName=@p0", op).Rows[0][0]);
        }

        [Fact]
        public void PageInitSendsSignalsCurrentProductAndAlarms()
        {
            string engine = Confirmed();
            Plc("AlarmDoor", 0, "\"1\"");
            Plc("AlarmFan", 0, "\"0\"");
            // Page init sends the state to the web page: a MSG 5123 line, current signal values
            // such as WorkStart, PartLoad and FixAllow, and the product as code^type code^type^0.
            // It sends an ALARM line for AlarmDoor at "1", while AlarmFan at "0" and AlarmReset
            // get none.
            Hand("WEB|IniSingalToWeb|" + op + "|");
            List<string> sent = Sent();
            Assert.Contains("MSG|5123|" + op + "|1111", sent);
            Assert.Contains("MES|WorkStart|" + op + "|1", sent);
            Assert.Contains("MES|PartLoad|" + op + "|1", sent);
            Assert.Contains("MES|FixAllow|" + op + "|0", sent);
            Assert.Contains("MES|CurrentProduct|" + op + "|" + engine + "^7^K20^0", sent);
            Assert.Contains("ALARM|" + op + "|AlarmDoor|1", sent);
            Assert.DoesNotContain(sent, l => l.Contains("AlarmFan") || l.Contains("AlarmReset"));
        }

        [Fact]
        public void BadPadCommandsAreAnsweredOrLogged()
        {
            // Each malformed argument gets a failure answer: an empty one, "&" in place of "^",
            // three "^" parts, an empty product code and a negative minimum.
            Hand("WEB|PadScanQuery|" + op + "|");
            Assert.StartsWith("MES|PadScanQuery|" + op + "|0^PAD命令参数为空", Last("MES|PadScanQuery"));
            Hand("WEB|PadScanQuery|" + op + "|E1&E2");
            Assert.StartsWith("MES|PadScanQuery|" + op + "|0^PAD命令参数格式错误", Last("MES|PadScanQuery"));
            Hand("WEB|PadConfirmOnline|" + op + "|E1^30^1");
            Assert.StartsWith("MES|PadConfirmOnline|" + op + "|0^PAD命令参数格式错误", Last("MES|PadConfirmOnline"));
            Hand("WEB|PadConfirmOnline|" + op + "|^30");
            Assert.StartsWith("MES|PadConfirmOnline|" + op + "|0^PAD命令产品码为空", Last("MES|PadConfirmOnline"));
            Hand("WEB|PadConfirmOnline|" + op + "|E1^-5");
            Assert.Equal("MES|PadConfirmOnline|" + op + "|0^PAD命令最小静置分钟数无效，收到：-5", Last("MES|PadConfirmOnline"));
            // An unknown command sends nothing for this station and is only written to 工位日志, so
            // the count of sent lines stays the same.
            int before = Sent().Count;
            Hand("WEB|PadReboot|" + op + "|x");
            Assert.Equal(before, Sent().Count);
            Assert.Equal("不支持的PAD命令：PadReboot", Sql("SELECT 内容 FROM 工位日志 WHERE 工位号=@p0 ORDER BY ID DESC LIMIT 1", op).Rows[0][0]);
        }

        [Fact]
        public void TrayArrivesAndLeaves()
        {
            string engine = Confirmed();
            // MesError is forced true first to show that tray arrival clears it; arrival also
            // stamps 托盘到位时间 in the MIS_MOBY row.
            MIS_BASE.SetSignal(op, "MesError", true);
            Plc("WorkStart", 2, "\"1\"");
            Assert.Equal(false, Signal("MesError"));
            Assert.NotEqual(DBNull.Value, Sql("SELECT 托盘到位时间 FROM MIS_MOBY WHERE OpName=@p0", op).Rows[0][0]);

            // When the tray leaves, the product signals, FixAllow and MesErrorType go back to 0,
            // empty or false.
            Plc("WorkStart", 2, "\"0\"");
            Assert.Equal(new object[] { 0, "", "", "", false, false, 0 },
                new[] { Signal("EngineTypeID_MES"), Signal("EngineID_MES"), Signal("EngineType_MES"), Signal("OrderForm_MES"), Signal("EngineTypeGetOver_MES"), Signal("FixAllow"), Signal("MesErrorType") });
        }

        [Fact]
        public void PlcOnlineRequest()
        {
            // MesError is forced true to show that an online request clears it; the request is
            // also echoed to the page and the PAD is told to scan the product.
            MIS_BASE.SetSignal(op, "MesError", true);
            Plc("PartLoad", 43, "\"1\"");
            Assert.Equal(false, Signal("MesError"));
            Assert.Equal("MES|PartLoad|" + op + "|1", Last("MES|PartLoad"));
            Assert.Equal("NOTICE|" + op + "|【" + op + "】PLC已申请上线，请PAD扫描产品码", Last("NOTICE"));

            // Withdrawing the request with a JSON false clears FixAllow, EngineTypeGetOver_MES and
            // MesError, and the page gets "0" for the bool.
            MIS_BASE.SetSignal(op, "FixAllow", true);
            MIS_BASE.SetSignal(op, "EngineTypeGetOver_MES", true);
            Plc("PartLoad", 43, "false");
            Assert.Equal(new object[] { false, false, false }, new[] { Signal("FixAllow"), Signal("EngineTypeGetOver_MES"), Signal("MesError") });
            Assert.Equal("MES|PartLoad|" + op + "|0", Last("MES|PartLoad"));
        }

        [Fact]
        public void PlcEngineTypeIsCheckedAgainstThePadConfirmation()
        {
            // The check-in trigger is accepted as the string "1" here and as true in CheckedIn.
            // Its checks run in order: PLC code and type present, a PAD confirmation exists, codes
            // equal, type codes equal. With nothing set, the notice shows an empty code and type
            // code 0.
            Plc("EngineTypeGetOverPLC", 44, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】PLC产品码或机型为空，产品码：，机型代码：0", Last("NOTICE"));
            Plc("EngineID_PLC", 0, "\"X1\"");
            Plc("EngineTypeID_PLC", 0, "\"7\"");
            Plc("EngineTypeGetOverPLC", 44, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】未查询到PAD确认上线信息，请先在PAD确认上线", Last("NOTICE"));
            // A PAD confirmation now exists, but the PLC still reports X1.
            string engine = Confirmed();
            Plc("EngineTypeGetOverPLC", 44, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】PLC产品码与PAD确认产品码不一致，PLC：X1，PAD：" + engine, Last("NOTICE"));
            Plc("EngineID_PLC", 0, "\"" + engine + "\"");
            Plc("EngineTypeID_PLC", 0, "\"8\"");
            Plc("EngineTypeGetOverPLC", 44, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】PLC机型与PAD确认机型不一致，PLC：8，PAD：7", Last("NOTICE"));
            // After a failed check FixAllow stays false, MesError is set and nothing is sent to
            // MOM.
            Assert.Equal(new object[] { false, true }, new[] { Signal("FixAllow"), Signal("MesError") });
            Assert.DoesNotContain(Sent(), l => l.StartsWith("MOM"));

            // A matching code and type check the product in with MOM, allow the PLC to work
            // through FixAllow and keep the product in MIS_MOBY.
            CheckedIn(engine);
            Assert.Equal("MOM|进站|" + op + "|" + engine + "|0|进站成功", Last("MOM"));
            Assert.Equal(true, Signal("FixAllow"));
            Assert.Equal("NOTICE|" + op + "|【" + op + "】进站成功，允许PLC工作：" + engine, Last("NOTICE"));
            Assert.Equal(engine, Sql("SELECT EngineID FROM MIS_MOBY WHERE OpName=@p0", op).Rows[0][0]);

            // Dropping the trigger takes the work permission back.
            Plc("EngineTypeGetOverPLC", 44, "false");
            Assert.Equal(false, Signal("FixAllow"));
        }

        [Fact]
        public void MesReadSavesStaticDataAndChecksOut()
        {
            string engine = Confirmed();
            CheckedIn(engine);
            // QualityMask "1" is the good case. The read sets OpNameIsOk to 1 and checks out with
            // MOM. It saves four static-data rows under a passing index, the first with 下限值 "30",
            // the PAD minimum from Confirmed. It marks this station's pass record good.
            Plc("QualityMask", 0, "\"1\"");
            Plc("MesRead", 19, "\"1\"");
            Assert.Equal(new object[] { 1, true, true }, new[] { Signal("OpNameIsOk"), Signal("MesWorkFinish"), Signal("MesReadOver") });
            Assert.Equal("MOM|出站|" + op + "|" + engine + "|0|出站成功", Last("MOM"));
            DataTable rows = Sql("SELECT q.TagID, q.IsGoodBad, q.下限值 FROM 测量数据合格 q JOIN 测量数据合格索引 i ON q.Id_tagCF = i.Id_tagCF WHERE i.EngineID=@p0 AND i.工位号=@p1 AND i.合格标志=1 ORDER BY q.ID", engine, op);
            Assert.Equal(new[] { "OP431_M0001_001", "OP431_M0001_002", "OP431_M0001_003", "OP431_M0001_004" }, rows.Select().Select(r => (string)r[0]));
            Assert.Equal("30", rows.Rows[0][2]);
            Assert.Equal(1, Sql("SELECT 合格标志 FROM 工位过站记录 WHERE EngineID=@p0 AND 工位号=@p1", engine, op).Rows[0][0]);

            // Dropping MesRead resets the handshake to -99, false, false.
            Plc("MesRead", 19, "\"0\"");
            Assert.Equal(new object[] { -99, false, false }, new[] { Signal("OpNameIsOk"), Signal("MesWorkFinish"), Signal("MesReadOver") });

            // PLC 给出的产品码带空格、大小写与 PAD 确认的不同
            string padded = Confirmed();
            CheckedIn(padded.ToLower() + " ");
            // The read still ends well, so the code comparison accepts that case and
            // trailing-space difference.
            Plc("MesRead", 19, "\"1\"");
            Assert.Equal(new object[] { 1, true, true }, new[] { Signal("OpNameIsOk"), Signal("MesWorkFinish"), Signal("MesReadOver") });
        }

        [Fact]
        public void MesReadEndsNotGoodOrInTheErrorPath()
        {
            string engine = Confirmed();
            CheckedIn(engine);
            // QualityMask "0" still finishes the read but marks it not good (OpNameIsOk 2) and
            // checks out with MOM using code 13921.
            Plc("QualityMask", 0, "\"0\"");
            Plc("MesRead", 19, "\"1\"");
            Assert.Equal(new object[] { 2, true }, new[] { Signal("OpNameIsOk"), Signal("MesWorkFinish") });
            Assert.Equal("MOM|出站|" + op + "|" + engine + "|13921|质量数据不合格", Last("MOM"));

            // A second read for the same product fails because MOM answers that it is not checked
            // in here; the station gets that error in a notice and MesError is set.
            Plc("MesRead", 19, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】出站失败：" + engine + "，错误代码：1，消息：产品未在本工位进站", Last("NOTICE"));
            Assert.Equal(new object[] { false, false, true }, new[] { Signal("MesWorkFinish"), Signal("MesReadOver"), Signal("MesError") });

            // A planned product that was never confirmed on the PAD has no minimum to save
            // against.
            string notConfirmed = Product(45);
            Plc("EngineID_PLC", 0, "\"" + notConfirmed + "\"");
            Plc("MesRead", 19, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】未找到PAD确认的最小静置标准，请在PAD重新确认上线后再保存：" + notConfirmed, Last("NOTICE"));

            // An empty PLC code is reported in a notice of its own.
            Plc("EngineID_PLC", 0, "\"\"");
            Plc("MesRead", 19, "\"1\"");
            Assert.Equal("NOTICE|" + op + "|【" + op + "】PLC产品码为空，无法保存静置数据", Last("NOTICE"));
        }

        [Fact]
        public void HeartbeatAndAlarmReset()
        {
            // The PLC heartbeat is mirrored into HeartBeatMES as an int and echoed to the page.
            Plc("HeartBeatPLC", 14, "\"5\"");
            Assert.Equal(5, Signal("HeartBeatMES"));
            Assert.Equal("MES|HeartBeatPLC|" + op + "|5", Last("MES|HeartBeatPLC"));

            // AlarmReset true clears the error type set just before.
            MIS_BASE.SetSignal(op, "MesErrorType", 3);
            Plc("AlarmReset", 61, "true");
            Assert.Equal(0, Signal("MesErrorType"));
        }
    }
}
