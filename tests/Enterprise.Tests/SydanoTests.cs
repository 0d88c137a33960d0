using System;
using FanucRobot;
using Sydano.Communication.Robot;
using Xunit;

namespace Enterprise.Tests
{
    public class SydanoTests : IDisposable
    {
        /// <summary>
        /// Interlocked.Increment returns the new value, so the first test listens on 18601 and
        /// every test gets a different port.
        /// </summary>
        private static int nextPort = 18600;
        private readonly RobotStandIn robot;
        private readonly string ip;
        private readonly SydanoFRVarProxyFactory f = SydanoFRVarProxy.Factory;

        public SydanoTests()
        {
            int port = System.Threading.Interlocked.Increment(ref nextPort);
            robot = new RobotStandIn(port);
            ip = "127.0.0.1:" + port;
        }

        public void Dispose()
        {
            robot.Stop();
        }

        [Fact]
        public void FlagAndRegisterAreWrittenAndReadBack()
        {
            // A write reports OperationOk, and the read parses the flag to a boxed true.
            Assert.True(f.CreateWriteFlagRequest(ip, 3, true).GetResponse().OperationOk);
            SydanoFRCVarResponse flag = f.CreateReadFlagRequest(ip, 3).GetResponse();
            Assert.Equal(true, flag.ParseVarValue);

            // The register value is sent as the text "42" and read back parsed as int? 42.
            Assert.True(f.CreateWriteNumericRegRequest(ip, 7, "42").GetResponse().OperationOk);
            SydanoFRCVarResponse reg = f.CreateReadNumericRegRequest(ip, 7).GetResponse();
            Assert.True(reg.OperationOk);
            Assert.Equal(typeof(int?), reg.ParsedValueType);
            Assert.Equal(42, reg.ParseVarValue);
        }

        [Fact]
        public void SystemVariablesKeepTheirType()
        {
            // The write responses are not checked. The reads show that each variable keeps the
            // type of the value written: bool?, an int, float? and string.
            f.CreateWriteSystemVarRequest(ip, "$B", true).GetResponse();
            f.CreateWriteSystemVarRequest(ip, "$I", 12).GetResponse();
            f.CreateWriteSystemVarRequest(ip, "$F", 1.5f).GetResponse();
            f.CreateWriteSystemVarRequest(ip, "$PI", 3.14159f).GetResponse();
            f.CreateWriteSystemVarRequest(ip, "$S", "abc").GetResponse();

            SydanoFRCVarResponse b = f.CreateReadSystemVarRequest(ip, "$B").GetResponse();
            SydanoFRCVarResponse i = f.CreateReadSystemVarRequest(ip, "$I").GetResponse();
            SydanoFRCVarResponse fl = f.CreateReadSystemVarRequest(ip, "$F").GetResponse();
            SydanoFRCVarResponse s = f.CreateReadSystemVarRequest(ip, "$S").GetResponse();
            Assert.Equal(typeof(bool?), b.ParsedValueType);
            Assert.Equal(true, b.ParseVarValue);
            Assert.Equal(12, i.ParseVarValue);
            Assert.Equal(typeof(float?), fl.ParsedValueType);
            Assert.Equal(1.5f, fl.ParseVarValue);
            // The float reads back equal to 3.14159f, so its value survives the round trip.
            Assert.Equal(3.14159f, f.CreateReadSystemVarRequest(ip, "$PI").GetResponse().ParseVarValue);
            Assert.Equal(typeof(string), s.ParsedValueType);
            Assert.Equal("abc", s.ParseVarValue);
        }

        [Fact]
        public void InputOutputIsRead()
        {
            robot.Vars["DigitalInput[2]"] = "TRUE_BOOL";
            robot.Vars["OperatorPanelOutput[1]"] = "FALSE_BOOL";
            Assert.Equal(true, f.CreateReadDigitalInputRequest(ip, 2).GetResponse().ParseVarValue);
            Assert.Equal(false, f.CreateReadOperatorPanelOutputRequest(ip, 1).GetResponse().ParseVarValue);
        }

        [Fact]
        public void AlarmIsRaisedReadAndResetAndTpeSelected()
        {
            // A raised alarm reads back with SYST-068 in front. After a reset there is no alarm,
            // so the read is not OK.
            Assert.True(f.CreateRaiseSystemAlarmRequest(ip, "门 已打开").GetResponse().OperationOk);
            SydanoFRCVarResponse alarm = f.CreateReadAlarmRequest(ip).GetResponse();
            Assert.True(alarm.OperationOk);
            Assert.Equal("SYST-068 门 已打开", alarm.ParseVarValue);

            Assert.True(f.CreateResetRequest(ip).GetResponse().OperationOk);
            Assert.False(f.CreateReadAlarmRequest(ip).GetResponse().OperationOk);

            Assert.True(f.CreateSelectTpeRequest(ip, "MAIN").GetResponse().OperationOk);
            Assert.Equal("MAIN", robot.SelectedTpe);
        }

        [Fact]
        public void ErrorPaths()
        {
            // An unset flag fails, and VarValue holds the raw reply fail().
            SydanoFRCVarResponse missing = f.CreateReadFlagRequest(ip, 99).GetResponse();
            Assert.False(missing.OperationOk);
            Assert.Equal("fail()", missing.VarValue);

            // A URL built by hand with an empty type gives an error message that names the type,
            // here empty.
            SydanoFRCVarResponse reasonOnly = new SydanoFRVarProxy("http://" + ip + "/KAREL/sydano_var?rtn=ab&type=&op=READ").GetResponse();
            Assert.False(reasonOnly.OperationOk);
            Assert.Equal("不支持的变量类型：", reasonOnly.ErrorMsg);

            // A name with a space makes GetResponse throw FormatException instead of returning a
            // failed response.
            Assert.Throws<FormatException>(() => f.CreateReadSystemVarRequest(ip, "$A B").GetResponse());

            // Nothing listens on port 1, so the failed connection shows up as OperationOk false
            // with a message, not as an exception.
            SydanoFRCVarResponse nobody = f.CreateReadFlagRequest("127.0.0.1:1", 1).GetResponse();
            Assert.False(nobody.OperationOk);
            Assert.NotEqual("", nobody.ErrorMsg);
        }
    }
}
