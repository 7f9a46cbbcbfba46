/*
 * Keeps one lazily created instance per service type, plus the settings assets loaded once when
 * the class is first used.
 */
using System.Collections.Generic;

namespace quarefen.core
{
    public static class Services
    {
        static List<Service> services;
        static List<ServiceSettings> servicesSettings;

        static Services()
        {
            services = new List<Service>();
            servicesSettings = ServiceSettingsDatabase.LoadServiceSettings();
        }

        public static S GetService<S>() where S : Service, new()
        {
            // The is test also matches subclasses, so a registered subclass answers a request for
            // its base type.
            var service = services.Find((s) => { return s is S; }) as S;

            if (service == null)
            {
                service = new S();
                service.Init();
                services.Add(service);
            }

            return service;
        }

        public static S GetService<S, SD>(SD data) where S : Service<SD>, new()
            where SD : ServiceSettings
        {
            // Data reaches Init only when the service is first created; later calls return the
            // existing service and ignore it.
            var service = services.Find((s) => { return s is S; }) as S;

            if (service == null)
            {
                service = new S();
                service.Init(data);
                services.Add(service);
            }

            return service;
        }

        public static SD GetServiceSettings<SD>() where SD : ServiceSettings
        {
            // Returns the first enabled settings of type SD, or null if there is none.
            return servicesSettings.Find((sd) => { return sd is SD && sd.IsEnabled; }) as SD;
        }
    }
}
