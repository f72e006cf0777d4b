namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// The database a connection is made to. The reports run on the Oracle business database.
    /// </summary>
    public enum DataBaseType
    {
        Oracle
    }
}
