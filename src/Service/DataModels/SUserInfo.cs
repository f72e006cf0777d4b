/*
 * Carries the user's three identifiers; the example call fills all three.
 */
namespace Brisalin.LANLEVO.PRD.Service.DataModels
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class SUserInfo
    {
        public int AccountID { get; set; }

        public int UserID { get; set; }

        public string UserCode { get; set; }
    }
}
