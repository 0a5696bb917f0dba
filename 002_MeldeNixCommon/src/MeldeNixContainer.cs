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
            // Unlike the staging and production containers, this one registers the base keys type
            // rather than an environment subclass.
            builder.RegisterType<MeldeNixApiKeys>().As<IBrandApiKeys>().SingleInstance();
        }
    }
}
