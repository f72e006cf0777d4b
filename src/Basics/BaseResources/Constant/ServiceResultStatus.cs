namespace Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant
{
    /// <summary>
    /// The outcome of a service call, in ServiceResultEntity.Status. Success is the default.
    /// </summary>
    public enum ServiceResultStatus
    {
        Success = 0,

        /// <summary>The query returned no rows.</summary>
        NoData = -100,

        Fail = -1,

        ServerLogicError = -2,

        Lanlevo_DB_ERROR = -3,

        WarningMessage = -4
    }
}
