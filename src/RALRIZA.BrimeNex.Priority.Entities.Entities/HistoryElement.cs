/*
 * Pairs an availability code with the time it was set; together these make up a customer's
 * previous priority.
 */
using System;

using RALRIZA.BrimeNex.Priority.Entities.Enums;

namespace RALRIZA.BrimeNex.Priority.Entities.Entities
{
    /// <summary>
    /// A customer's previous priority.
    /// </summary>
    public class HistoryElement
    {
        public AvailabilityTypeEnum AvailabilityCode { get; set; }
        public DateTime LastChange { get; set; }
    }
}
