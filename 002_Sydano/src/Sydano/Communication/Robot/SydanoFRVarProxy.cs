/*
 * Sends one HTTP GET to the robot's KAREL program and turns the text reply into a
 * SydanoFRCVarResponse. An instance holds only the address it was built with, usually made through
 * the shared factory from Factory. Each GetResponse call sends a fresh request. Network failures
 * and non-OK statuses come back as a failed response with ErrorMsg set, while an unusable address
 * throws FormatException.
 */
using System;
using System.IO;
using System.Net;
using RuntimeHooks;

namespace Sydano.Communication.Robot
{
    /// <summary>
    /// 珐玛珈的变量代理
    /// </summary>
    public class SydanoFRVarProxy
    {
        /// <summary>
        /// 上一次的请求URL
        /// </summary>
        private string lastReqUrl;

        /// <summary>
        /// 从字符串创建对象
        /// </summary>
        /// <param name="fullUrl">完整的URL链接地址，会检测该地址格式的正确性</param>
        public SydanoFRVarProxy(string fullUrl)
        {
            this.lastReqUrl = fullUrl;
        }

        /// <summary>
        /// 限制变量代理工具的生产类型
        /// </summary>
        private static SydanoFRVarProxyFactory instance;
        public static SydanoFRVarProxyFactory Factory
        {
            get
            {
                // Created lazily on first access, without locking.
                if (SydanoFRVarProxy.instance == null)
                    SydanoFRVarProxy.instance = new SydanoFRVarProxyFactory();
                return SydanoFRVarProxy.instance;
            }
        }

        /// <summary>
        /// 检测请求URL的格式是否正确
        /// </summary>
        private bool RightFormatUrl()
        {
            // Fails only for a null address or one containing a space; CreateHttp can still throw
            // on an otherwise malformed address, since it runs outside the try.
            return this.lastReqUrl != null && !this.lastReqUrl.Contains(" ");
        }

        private Int32 responseTimeoutInMs = 1000;
        public Int32 ResponseTimeoutInMs
        {
            get { return this.responseTimeoutInMs; }
            set { this.responseTimeoutInMs = value; }
        }

        //发送请求并解析返回结果
        public SydanoFRCVarResponse GetResponse()
        {
            SydanoFRCVarResponse res = new SydanoFRCVarResponse()
            {
                OperationOk = false,
                VarValue = string.Empty,
                ErrorMsg = string.Empty
            };
            // Thrown before any network work, so the hook is not set and nothing is sent.
            if (!this.RightFormatUrl())
                throw new System.FormatException("机器人未初始化");

            // Runs before every request and sets the private flag on the robot library's resource
            // manager when that field exists.
            ActionHelper.ConfigureHook(true);

            string respValue = null;
            var request = System.Net.WebRequest.CreateHttp(this.lastReqUrl);
            request.Method = "GET";             //这里的请求方法似乎是没有影响的
            request.KeepAlive = false;          //默认的HTTP请求格式是长连接，为了方便使用，指定为短连接
            // Milliseconds to wait for the response, taken from the property, which defaults to
            // 1000.
            request.Timeout = this.ResponseTimeoutInMs;
            HttpWebResponse response;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException wx) when (wx.Status == WebExceptionStatus.ServerProtocolViolation)
            {
                res.ErrorMsg = "请求失败：" + wx.Message;
                return res;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a timeout, is reported with its own message and no
                // prefix.
                res.ErrorMsg = ex.Message;
                return res;
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    res.ErrorMsg = "请求失败：珐玛珈机器人拒绝了操作（例如：当前连接的变量是个只读变量）";
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    res.ErrorMsg = "请求失败：写变量请求未得到允许，在机器人服务器中检查是否允许使用REQMODE指令";
                else
                    res.ErrorMsg = "请求失败：未知原因";

                response.Close();
                return res;
            }
            // Passing true lets StreamReader pick the encoding from a byte order mark.
            using (var streamReader = new StreamReader(response.GetResponseStream(), true))
            {
                respValue = streamReader.ReadToEnd();
            }
            response.Close();

            //检测返回结果
            if (!respValue.Contains("原因：" + Environment.NewLine))
            {
                //这里返回的值里面没有值的文本标识，返回错误
                return res;
            }

            //分离返回的报文
            string[] parts = respValue.Split(new string[] { "原因：" + Environment.NewLine }, StringSplitOptions.None);
            //1. 获取到被替换的结果
            parts[1] = parts[1].Trim();

            //2. 进一步分析返回的结果，这里的报文格式如：new-message~success( 或 fail(

            if (string.IsNullOrEmpty(parts[0]))
            {
                // Empty text before the marker means the reply carries only an error, so the text
                // after the marker becomes ErrorMsg.
                res.ErrorMsg = parts[1];
                return res;
            }
            else
            {
                // For example, "new-message" followed by the marker and "success(0)" splits into
                // those two parts and sets OperationOk true. Any other first part leaves
                // OperationOk false.
                if (parts[0] == "new-message")
                {
                    //如果是写操作，返回的结果是new-message~success(0)~
                    res.OperationOk = parts[1] == "success(0)";
                }
                else if (parts[0] == "message1")
                {
                    //如果是读操作，返回的结果是message1~success(var值)
                    res.OperationOk = parts[1] != "fail()";
                    // Stores the trimmed text after the marker as it stands, including "fail()".
                    res.VarValue = parts[1];
                }
            }

            // An unrecognised first part reaches here with OperationOk false and an empty
            // ErrorMsg.
            return res;
        }
    }
}
