// Stand-in for Xamarin.Forms.Platform.Android's Deserializer: keeps Application.Properties in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The properties are a data-contract dictionary in PropertyStore.forms; none stored reads as null.
    /// </summary>
    internal class Deserializer : IDeserializer
    {
        private static string StorePath => Path.Combine(global::Android.AndroidHost.DataDirectory, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(StorePath)) return Task.FromResult<IDictionary<string, object>>(null);
            // A file that cannot be read or parsed throws here, whereas the Xamarin.Forms
            // deserializer catches such errors and returns null.
            using (var stream = File.OpenRead(StorePath))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            using (var stream = File.Create(StorePath))
            {
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
