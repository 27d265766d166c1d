namespace RALRIZA.Common
{
    /// <summary>
    /// Mail settings of a worker.
    /// </summary>
    public class MailParamters
    {
    }
}
