namespace Solredex.CC.MainModel
{
    /// <summary> info.db 中的名片：Carte 为序列化的 AccountInfoModel
    /// 
    /// </summary>
    public class CarteInfoModel
    {
        public int CarteID { get; set; }
        public byte[] Carte { get; set; }
    }
}
