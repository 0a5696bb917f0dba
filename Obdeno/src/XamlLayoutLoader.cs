using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obdeno
{
    /// <summary>
    /// Loads a layout file named after a type ("ApplyDiscountsPage.xaml") onto a view at run time.
    /// Only files without x:Class are loaded here: such a file adds no generated partial class, so
    /// it fits classes that are not partial; a file with x:Class is loaded by the class's own
    /// InitializeComponent.
    /// </summary>
    public static class XamlLayoutLoader
    {
        /// <summary>
        /// Returns false when the assembly holds no such layout. Named elements are registered, so
        /// FindByName finds them afterwards.
        /// </summary>
        public static bool TryLoad(Element view, Type type)
        {
            var assembly = type.GetTypeInfo().Assembly;
            var suffix = "." + type.Name + ".xaml";
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
            if (resourceName == null)
                return false;

            string xaml;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                xaml = reader.ReadToEnd();
            }

            if (xaml.Contains("x:Class="))
                return false;

            view.LoadFromXaml(xaml);
            return true;
        }
    }
}
