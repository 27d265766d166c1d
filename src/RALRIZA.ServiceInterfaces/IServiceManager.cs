using System;

namespace RALRIZA.ServiceInterfaces
{
    /// <summary>
    /// A service that the host initializes, starts and stops.
    /// </summary>
    public interface IServiceManager
    {
        void Init(Object serviceTypeDummy, IBaseConfiguration svc_config);

        void Start();

        void Stop();
    }
}
