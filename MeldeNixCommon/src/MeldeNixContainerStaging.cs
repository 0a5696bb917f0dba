using Autofac;
using Obdeno;

namespace MeldeNix.Common
{
    /// <summary>
    /// Brand Container. Note that this wires up the candidate implementation to the interface.
    /// Also registers the staging apikeys to be used.
    /// </summary>
    public class MeldeNixContainerStaging : BrandContainer
    {
        protected override void RegisterDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<MeldeNixBrandStrings>().As<IBrandStrings>().SingleInstance();
            builder.RegisterType<MeldeNixUris>().As<IBrandUris>().SingleInstance();
            // Only this line differs from the production container, which swaps in the production
            // keys.
            builder.RegisterType<MeldeNixApiKeysStaging>().As<IBrandApiKeys>().SingleInstance();
        }
    }
}
