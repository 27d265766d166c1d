/*
 * Lets LogHelper.SetClassDerived attach a helper to any object that implements this interface.
 */
namespace RALRIZA.Common.Logger
{
    public interface ILogInstance
    {
        LogHelper logHelper { get; set; }
    }
}
