namespace RALRIZA.BrimeNex.Priority.Entities.Enums
{
    /// <summary>
    /// Availability priority of a customer; stored codes are above 0.
    /// </summary>
    public enum AvailabilityTypeEnum
    {
        Undefined = 0,
        UnKnown,
        NewCustomerAI,
        Good,
        VIP,
        InsufficientGoodCredit,
        BadCredit,
        WeekLet,
        WeekLetPeriod,
        GeneralQuotaExhausted,
        Blocked,
        Suspended,
        HighRisk,
        Error,
        Bankrupt,
        ManualSet,
    }
}
