namespace RALRIZA.ServiceInterfaces
{
    /// <summary>
    /// Configuration handed to a service manager on Init.
    /// </summary>
    public interface IBaseConfiguration
    {
    }
}
