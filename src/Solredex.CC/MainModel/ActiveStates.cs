/*
 * Values are 0, 1, 2 in order; OffLine is the default.
 */
namespace Solredex.CC.MainModel
{
    /// <summary> 在线状态，新账号为离线
    /// 
    /// </summary>
    public enum ActiveStates
    {
        OffLine,
        OnLine,
        Hidden
    }
}
