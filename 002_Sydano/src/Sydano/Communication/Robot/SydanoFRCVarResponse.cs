/*
 * Holds the outcome of one robot variable request and turns read text into a typed value by its
 * suffix. ParsedValueType and ParseVarValue test _BOOL, _INT, _REAL and _STR in the same order, so
 * they pick the same case. Empty text or an unknown suffix gives null from both.
 */
using System;
using System.Globalization;

namespace Sydano.Communication.Robot
{
    /// <summary>
    /// 用于修改珐玛珈(FANUC)机器人系统变量的响应报文
    /// </summary>
    public struct SydanoFRCVarResponse
    {
        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool OperationOk;
        /// <summary>
        /// 如果是读取系统变量操作，此字段表示结果
        /// </summary>
        public string VarValue;
        /// <summary>
        /// 如果是操作失败，此字段表示失败意义
        /// </summary>
        public string ErrorMsg;
        /// <summary>
        /// 读取到的变量的类型
        /// </summary>
        public Type ParsedValueType
        {
            // Nullable types let a caller tell a missing or unparsable value apart from a real
            // one.
            get
            {
                if (string.IsNullOrEmpty(this.VarValue))
                    return null;
                if (this.VarValue.EndsWith("_BOOL"))
                    return typeof(bool?);
                if (this.VarValue.EndsWith("_INT"))
                    return typeof(int?);
                if (this.VarValue.EndsWith("_REAL"))
                    return typeof(float?);
                if (this.VarValue.EndsWith("_STR"))
                    return typeof(string);
                return null;
            }
        }
        /// <summary>
        /// 根据读出的变量初步解析出来的值
        /// </summary>
        public object ParseVarValue
        {
            get
            {
                if (string.IsNullOrEmpty(this.VarValue))
                    return null;
                if (this.VarValue.EndsWith("_BOOL"))
                {
                    // Only text beginning with upper-case TRUE gives true, so "TRUE_BOOL" is true
                    // while "FALSE_BOOL" and "true_BOOL" are false.
                    return this.VarValue.StartsWith("TRUE");
                }
                if (this.VarValue.EndsWith("_INT"))
                {
                    int result;
                    // Replace removes every _INT, so "42_INT" gives 42. A number outside the int
                    // range, or any other leftover text, fails and gives null.
                    if (int.TryParse(this.VarValue.Replace("_INT", string.Empty), out result))
                        return result;
                    return null;
                }
                if (this.VarValue.EndsWith("_REAL"))
                {
                    float result;
                    // The robot always writes a '.', so the invariant culture reads "1.5_REAL".
                    if (float.TryParse(this.VarValue.Replace("_REAL", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                        return result;
                    return null;
                }
                if (this.VarValue.EndsWith("_STR"))
                    return this.VarValue.Substring(0, this.VarValue.Length - "_STR".Length);
                return null;
            }
        }
    }
}
