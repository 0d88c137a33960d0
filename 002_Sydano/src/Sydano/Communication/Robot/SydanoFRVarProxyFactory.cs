using System;
using System.Globalization;

namespace Sydano.Communication.Robot
{
    /// <summary>
    /// 变量生产工厂类，该类的存在是用来快速字符串动态完成增删改操作
    /// </summary>
    public class SydanoFRVarProxyFactory
    {
        /// <summary>
        /// 珐玛珈程序名称
        /// </summary>
        private static string karelProganame = "sydano_var";

        /// <summary>
        /// This setting is static, so changing it affects every address built afterwards, on every
        /// thread.
        /// </summary>
        public static string KarelProgameName
        {
            get
            {
                return karelProganame;
            }
            set
            {
                karelProganame = value;
            }
        }

        /// <summary>
        /// 生产请求的URL格式
        /// </summary>
        private static string urlFormat = "http://{0}/KAREL/{1}?rtn=ab&type={2}&op={3}";

        /// <summary>
        /// 产生不同情况下发送给珐玛珈的URL时的不同定制连接方式。
        /// </summary>
        /// <param name="ip">珐玛珈机器人IP</param>
        /// <param name="type">操作类型</param>
        /// <param name="op">方式</param>
        private static string MakeUrlString(string ip, FRCVarType type, FRCVarOperation op)
        {
            string typeName = string.Empty;

            switch (type)
            {
                case FRCVarType.Unknown:
                    typeName = FRCVarType.Unknown.ToString();
                    break;
                case FRCVarType.Flag:
                    typeName = FRCVarType.Flag.ToString();
                    break;
                case FRCVarType.NumericReg:
                    typeName = FRCVarType.NumericReg.ToString();
                    break;
                case FRCVarType.Alarm:
                    typeName = FRCVarType.Alarm.ToString();
                    break;
                case FRCVarType.SystemVar:
                    typeName = FRCVarType.SystemVar.ToString();
                    break;
                case FRCVarType.DigitalInput:
                    typeName = FRCVarType.DigitalInput.ToString();
                    break;
                case FRCVarType.DigitalOutput:
                    typeName = FRCVarType.DigitalOutput.ToString();
                    break;
                case FRCVarType.OperatorPanelInput:
                    typeName = FRCVarType.OperatorPanelInput.ToString();
                    break;
                case FRCVarType.OperatorPanelOutput:
                    typeName = FRCVarType.OperatorPanelOutput.ToString();
                    break;
                case FRCVarType.SpecialOperationReset:
                    typeName = FRCVarType.SpecialOperationReset.ToString();
                    break;
                case FRCVarType.SpecialOperationSelectTpe:
                    typeName = FRCVarType.SpecialOperationSelectTpe.ToString();
                    break;
            }

            // Any operation other than Read is sent as WRITE.
            return string.Format(SydanoFRVarProxyFactory.urlFormat, ip, KarelProgameName, typeName, op == FRCVarOperation.Read ? "READ" : "WRITE");
        }

        /// <summary>
        /// 创建读标志位变量请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">读取的变量编号</param>
        public SydanoFRVarProxy CreateReadFlagRequest(string ip, uint index)
        {
            // A uint index can never be negative, so "varindex" is always a plain non-negative
            // number.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.Flag, FRCVarOperation.Read) + string.Format("&varindex={0}", index));
        }

        /// <summary>
        /// 创建写标志位变量的请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">写变量的编号</param>
        /// <param name="value">写变量的值</param>
        public SydanoFRVarProxy CreateWriteFlagRequest(string ip, uint index, bool value)
        {
            // A bool is sent as lowercase "true" or "false", not in the default "True" form.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.Flag, FRCVarOperation.Write) + string.Format("&varindex={0}", index) + "&value=" + (value ? "true" : "false"));
        }

        /// <summary>
        /// 创建读寄存器的请求，使用int类型进行读取
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">访问的变量寄存器地址</param>
        public SydanoFRVarProxy CreateReadNumericRegRequest(string ip, uint index)
        {
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.NumericReg, FRCVarOperation.Read) + string.Format("&varindex={0}", index));
        }

        /// <summary>
        /// 创建写数字寄存器变量
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">写入的变量的编号</param>
        /// <param name="value">写入的值</param>
        public SydanoFRVarProxy CreateWriteNumericRegRequest(string ip, uint index, string value)
        {
            // The value string is added without encoding, so the caller must not put '&', '#' or
            // spaces in it. Spaces also make GetResponse throw.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.NumericReg, FRCVarOperation.Write) + string.Format("&varindex={0}&value={1}", index, value));
        }

        /// <summary>
        /// 创建读取警报变量的变量请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        public SydanoFRVarProxy CreateReadAlarmRequest(string ip)
        {
            // Reading alarms takes no index or name, only the type and the operation.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.Alarm, FRCVarOperation.Read));
        }

        /// <summary>
        /// 创建写报警变量的请求，这里的报警是弹出报警消息机器人会强制报警，
        /// 报警代码是：SYST-068
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="alarmText">警报的文字，不能含有空格和特殊的尖括符，换行符可以，自动忽略空格之后的内容，多个词语可以使用'_'连接</param>
        public SydanoFRVarProxy CreateRaiseSystemAlarmRequest(string ip, string alarmText)
        {
            //替换掉可能存在的不能显示的字符
            alarmText = Uri.EscapeDataString(alarmText);

            // Encoding first means spaces become %20 and '&', '#', '=' are escaped too, so the text
            // stays one query value and the address passes the no-space check in GetResponse.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.Alarm, FRCVarOperation.Write) + "&alarmtxt=" + alarmText);
        }

        /// <summary>
        /// 创建读系统变量的请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="varName">变量的名称</param>
        public SydanoFRVarProxy CreateReadSystemVarRequest(string ip, string varName)
        {
            // The name is not encoded. A name such as "$HOSTC_CFG[1].$REMOTE" is sent as it is.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SystemVar, FRCVarOperation.Read) + "&varname=" + varName);
        }

        /// <summary>
        /// 创建写系统变量的请求 - bool类型
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="varName">变量的名称</param>
        /// <param name="varValue">变量的值</param>
        public SydanoFRVarProxy CreateWriteSystemVarRequest(string ip, string varName, bool varValue)
        {
            // The bool overload sends lowercase, the same as the flag write.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SystemVar, FRCVarOperation.Write) + "&varname=" + varName + "&value=" + (varValue ? "true" : "false"));
        }

        /// <summary>
        /// 创建写系统变量的请求 - int类型
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="varName">变量的名称</param>
        /// <param name="varValue">变量的值</param>
        public SydanoFRVarProxy CreateWriteSystemVarRequest(string ip, string varName, int varValue)
        {
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SystemVar, FRCVarOperation.Write) + string.Format("&varname={0}&value={1}", varName, varValue));
        }

        /// <summary>
        /// 创建写系统浮点数变量的请求 - float类型
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="varName">变量的名称</param>
        /// <param name="varValue">变量的值</param>
        public SydanoFRVarProxy CreateWriteSystemVarRequest(string ip, string varName, float varValue)
        {
            // "R" keeps every digit of the value, and the invariant culture always writes a '.'.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SystemVar, FRCVarOperation.Write) + string.Format(CultureInfo.InvariantCulture, "&varname={0}&value={1:R}", varName, varValue));
        }

        /// <summary>
        /// 创建写系统浮点数变量的请求 - double类型
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="varName">变量的名称</param>
        /// <param name="varValue">变量的值，使用double类型时会截取到float类型的值</param>
        [Obsolete("Please use float type as varValue, not double type",false)]
        public SydanoFRVarProxy CreateWriteSystemVarRequest(string ip, string varName, double varValue)
        {
            // This overload is marked obsolete but still builds an address. Its value is written
            // in the same way as the float overload.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SystemVar, FRCVarOperation.Write) + string.Format(CultureInfo.InvariantCulture, "&varname={0}&value={1:R}", varName, varValue));
        }

        /// <summary>
        /// 创建写系统变量的请求 - string类型
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="varName">变量的名称</param>
        /// <param name="varValue">变量的值</param>
        public SydanoFRVarProxy CreateWriteSystemVarRequest(string ip, string varName, string varValue)
        {
            // The string value is sent without encoding.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SystemVar, FRCVarOperation.Write) + "&varname=" + varName + "&value=" + varValue);
        }

        /// <summary>
        /// 创建读取物理数字输入IO口的变量请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">变量编号</param>
        public SydanoFRVarProxy CreateReadDigitalInputRequest(string ip, uint index)
        {
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.DigitalInput, FRCVarOperation.Read) + string.Format("&varindex={0}", index));
        }

        /// <summary>
        /// 创建读取物理数字输出IO口的变量请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">变量编号</param>
        public SydanoFRVarProxy CreateReadDigitalOutputRequest(string ip, uint index)
        {
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.DigitalOutput, FRCVarOperation.Read) + string.Format("&varindex={0}", index));
        }

        /// <summary>
        /// 创建读取操作器面板输入口的变量请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">变量编号</param>
        public SydanoFRVarProxy CreateReadOperatorPanelInputRequest(string ip, uint index)
        {
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.OperatorPanelInput, FRCVarOperation.Read) + string.Format("&varindex={0}", index));
        }

        /// <summary>
        /// 创建读取操作器面板输出口的变量请求
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="index">变量编号</param>
        public SydanoFRVarProxy CreateReadOperatorPanelOutputRequest(string ip, uint index)
        {
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.OperatorPanelOutput, FRCVarOperation.Read) + string.Format("&varindex={0}", index));
        }


        /// <summary>
        /// 创建对机器人系统进行复位的URL请求
        /// </summary>
        /// <param name="ip">机器人IP地址</param>
        public SydanoFRVarProxy CreateResetRequest(string ip)
        {
            // "restart=RESTART" is the only extra parameter, and the request is sent as a WRITE.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SpecialOperationReset, FRCVarOperation.Write) + "&restart=RESTART");
        }

        /// <summary>
        /// 选择TPE程序
        /// </summary>
        /// <param name="ip">机器人IP</param>
        /// <param name="tpePrognameName">TPE程序名</param>
        public SydanoFRVarProxy CreateSelectTpeRequest(string ip, string tpePrognameName)
        {
            // The program name travels in the "alarmtxt" parameter and, unlike the alarm text, is
            // not encoded.
            return new SydanoFRVarProxy(MakeUrlString(ip, FRCVarType.SpecialOperationSelectTpe, FRCVarOperation.Write) + "&alarmtxt=" + tpePrognameName);
        }
    }
}
