/*
 * Base for remote configuration sources: subclasses return raw strings by key, and this class
 * turns them into typed objects via JSON.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Obdeno
{
    public abstract class RemoteConfigBase
    {
        public abstract string GetConfigValue(string key);

        public T GetConfigObject<T>(string key)
        {
            string json = GetConfigValue(key);
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                // If deserialization fails, fallback on defaults
                Logging.LogError($"Could not deserialize {json ?? "null"} from RemoteConfig {key}", e);
            }
            // Reached after a failed deserialization, returning null for reference types so that
            // callers fall back to defaults.
            return default(T);
        }

        protected void NotifyFetched()
        {
            MessagingCenter.Send(Application.Current, Messages.CONFIG_FETCHED);
        }
    }
}
