/*
 * Read or write selector; its implicit values are Read = 0 and Write = 1.
 */
namespace Sydano.Communication.Robot
{
    /// <summary>
    /// 对珐玛珈变量的操作方式
    /// </summary>
    public enum FRCVarOperation
    {
        Read,
        Write
    }
}
