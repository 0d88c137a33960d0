/*
 * One name–value pair that DataLink turns into an SQL parameter or a column; names carry no @.
 */
namespace DataLinkMesWork
{
    /// <summary>
    /// 参数名和参数值（存储过程参数，或表格的列名和数据）
    /// </summary>
    public struct ParamData
    {
        public string name;
        public object value;
    }
}
