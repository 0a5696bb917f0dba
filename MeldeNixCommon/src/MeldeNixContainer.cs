using Autofac;
using Obdeno;

namespace MeldeNix.Common
{
    /// <summary>
    /// Brand Container. Note that this wires up the candidate implementation to the interface.
    /// Also registers the apikeys to be used.
    /// </summary>
    public class MeldeNixContainer : BrandContainer
    {
        protected override void RegisterDependencies(ContainerBuilder builder)
        {
            // SingleInstance gives every resolve of an interface the same object for the
            // container's lifetime.
            builder.RegisterType<MeldeNixBrandStrings>().As<IBrandStrings>().SingleInstance();
            builder.RegisterType<MeldeNixUris>().As<IBrandUris>().SingleInstance();
            // The base keys type is abstract and not an IBrandApiKeys, so the staging keys the app
            // runs with (MeldeNixStagingContext) are registered here too.
            builder.RegisterType<MeldeNixApiKeysStaging>().As<IBrandApiKeys>().SingleInstance();
        }
    }
}
