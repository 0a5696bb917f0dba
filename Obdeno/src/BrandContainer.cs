using System;
using Autofac;

namespace Obdeno
{
    /// <summary>
    /// Base of the brand containers: registers the brand's types, then the platform's, which the
    /// head sets in PlatformRegistrations before the brand context builds the container. Platform
    /// registrations come last, so they win over common and brand ones for the same service.
    /// </summary>
    public abstract class BrandContainer : AppContainer
    {
        protected abstract void RegisterDependencies(ContainerBuilder builder);

        protected override void RegisterPlatformDependencies(ContainerBuilder builder)
        {
            RegisterDependencies(builder);
            PlatformRegistrations?.Invoke(builder);
        }

        public static Action<ContainerBuilder> PlatformRegistrations { get; set; }
    }
}
