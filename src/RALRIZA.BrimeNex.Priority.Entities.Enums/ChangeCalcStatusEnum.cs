/*
 * Five outcomes of a change calculation, in which NONE is 0, the default.
 */
namespace RALRIZA.BrimeNex.Priority.Entities.Enums
{
    public enum ChangeCalcStatusEnum
    {
        NONE,
        NEW,
        CHANGED,
        CONSTANT,
        EMPTY,
    }
}
