namespace Brisalin.LANLEVO.PRD.WCF.DataModels.ReportModule
{
    /// <summary>
    /// Search filter of the goods-following detail module.
    /// </summary>
    public class SearchGoodsFollowingEntity
    {
    }
}
