using Autofac;
using Obdeno;

namespace MeldeNix.Common
{
    /// <summary>
    /// Brand Container Production.  Note that this wires up the candidate implementation to the interface.
    /// Also registers the production apikeys to be used.
    /// </summary>
    public class MeldeNixContainerProduction : BrandContainer
    {
        protected override void RegisterDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<MeldeNixBrandStrings>().As<IBrandStrings>().SingleInstance();
            builder.RegisterType<MeldeNixUris>().As<IBrandUris>().SingleInstance();
            // Only the keys registration differs from the staging container; the strings and uris
            // types are the same.
            builder.RegisterType<MeldeNixApiKeysProduction>().As<IBrandApiKeys>().SingleInstance();
        }
    }
}
