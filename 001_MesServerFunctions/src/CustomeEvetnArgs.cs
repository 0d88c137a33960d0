/*
 * Holds one signal event's fields with no logic of its own; TagValue is an object, so a string or
 * a bool can be stored as received.
 */
namespace DeviceDriver_BasicData
{
    /// <summary>
    /// 信号事件参数：工位、信号值（JSON 中为字符串或布尔值）、信号类型代码
    /// </summary>
    public class CustomeEvetnArgs
    {
        public string OpName { get; set; }
        public object TagValue { get; set; }
        public int TagTypeCodeID { get; set; }
    }
}
