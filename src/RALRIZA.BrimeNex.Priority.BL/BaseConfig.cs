/*
 * Base for configuration classes: holds the application path and a web service URL that only
 * derived classes set.
 */
using RALRIZA.ServiceInterfaces;

namespace RALRIZA.BrimeNex.Priority.BL
{
    public abstract class BaseConfig : IBaseConfiguration
    {
        public string AppPath { get; set; }
        public string WebServiceUrl { get; protected set; }

        protected BaseConfig()
        {
        }
    }
}
