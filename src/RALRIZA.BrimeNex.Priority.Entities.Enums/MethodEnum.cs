/*
 * Names operations; Undefined is 0, which is the value of an unset field.
 */
namespace RALRIZA.BrimeNex.Priority.Entities.Enums
{
    public enum MethodEnum
    {
        Undefined,
        CheckData,
    }
}
