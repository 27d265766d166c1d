/*
 * Holds one customer's priority record: its code, the level check result, whether the site was
 * checked manually, who updated it and when. Every value is set through the constructor, and
 * afterwards only the code can change, through SetPriorityCode.
 */
using System;

using RALRIZA.BrimeNex.Priority.Entities.Enums;

namespace RALRIZA.BrimeNex.Priority.Entities.Entities
{
    /// <summary>
    /// A customer's current priority.
    /// </summary>
    public class AvailabilityElement
    {
        public int CustomerID { get; private set; }
        public AvailabilityTypeEnum AvailabilityCode { get; private set; }
        public AvailabilityLevelTypesEnum LevelCheckResult { get; private set; }
        public bool WasSiteCheckedManually { get; private set; }
        public int UpdatorID { get; private set; }
        public DateTime LastUpdate { get; private set; }

        public AvailabilityElement(int customerId, AvailabilityTypeEnum code, AvailabilityLevelTypesEnum level, bool wasSiteCheckedManually, int updatorId, DateTime lastUpdate)
        {
            CustomerID = customerId;
            AvailabilityCode = code;
            LevelCheckResult = level;
            WasSiteCheckedManually = wasSiteCheckedManually;
            UpdatorID = updatorId;
            LastUpdate = lastUpdate;
        }

        /// <summary>
        /// Replaces only the code; LevelCheckResult, UpdatorID and LastUpdate keep their old
        /// values.
        /// </summary>
        public void SetPriorityCode(AvailabilityTypeEnum code)
        {
            AvailabilityCode = code;
        }
    }
}
