/*
 * Rules are numbered from 0 in declaration order, so a value saved as a number changes meaning if
 * members are reordered or inserted.
 */
namespace RALRIZA.BrimeNex.Priority.Entities.Enums
{
    /// <summary>
    /// The rule that set the availability.
    /// </summary>
    public enum AvailabilityLevelTypesEnum
    {
        Indeterminite = 0,
        NotFoundPriority,
        GetPrevValue,
        CurrentNewCustomerAI,
        ChangeToNoneFromAI,
        QuotaZero,
        CurrentQuota100,
        N1_Quota120,
        N2_Quota120,
        N3_Quota120,
        N3_WeekLet,
        CurrentQuota120,
        CurrentQuota80,
        N2_Quota80,
        N3_Quota80,
        N3_Quota80_100,
        N1_NoCalls,
    }
}
