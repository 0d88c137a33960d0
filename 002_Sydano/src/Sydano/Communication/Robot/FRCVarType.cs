/*
 * Unknown is declared first, so it is the enum's default value 0, and an unset field of this type
 * reads as Unknown.
 */
namespace Sydano.Communication.Robot
{
    /// <summary>
    /// 珐玛珈变量的类型，名称随URL中的type参数发送
    /// </summary>
    public enum FRCVarType
    {
        Unknown,
        Flag,
        NumericReg,
        Alarm,
        SystemVar,
        DigitalInput,
        DigitalOutput,
        OperatorPanelInput,
        OperatorPanelOutput,
        SpecialOperationReset,
        SpecialOperationSelectTpe
    }
}
