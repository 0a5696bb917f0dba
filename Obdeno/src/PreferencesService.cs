/*
 * Wraps Xamarin.Essentials Preferences with typed getters and setters for app settings: the
 * staging flag, region, language, local authentication, a visibility flag and two soft-ask timers.
 * Each getter supplies the default used when its key is absent. Each timer stores a UTC file time
 * before which the related permission prompt should not appear again. Postpone methods move it
 * five days ahead, and MustAsk methods compare it with the current time.
 */
using System;
using Xamarin.Essentials;

namespace Obdeno
{
    public class PreferencesService : IPreferencesService
    {
        const string IS_STAGING_KEY = "IsStaging";
        const string REGION_CODE_KEY = "REGION_CODE_KEY";
        const string LOCAL_LANGUAGE_KEY = "LOCAL_LANGUAGE_KEY";
        public const string USE_LOCAL_AUTHENTICATION_KEY = "USE_LOCAL_AUTHENTICATION_KEY";
        const string NEXT_LOCATION_SERVICES_SOFT_ASK_TIMESTAMP = "NEXT_LOCATION_SERVICES_SOFT_ASK_TIMESTAMP";
        const string NEXT_PUSH_NOTIFICATION_SOFT_ASK_TIMESTAMP = "NEXT_PUSH_NOTIFICATION_SOFT_ASK_TIMESTAMP";
        const string WEAR_IT_TODAY_CLOSED = "WEAR_IT_TODAY_CLOSED";

        public void SetStaging(bool isStaging)
        {
            Preferences.Set(IS_STAGING_KEY, isStaging);
        }

        public bool GetStaging()
        {
            return Preferences.Get(IS_STAGING_KEY, false);
        }

        public void SetRegionCode(string regionCode)
        {
            Preferences.Set(REGION_CODE_KEY, regionCode);
        }

        public string GetRegionCode()
        {
            // Without a stored value, the region falls back to RegionManager.US, and the language
            // below falls back to "en".
            return Preferences.Get(REGION_CODE_KEY, RegionManager.US);
        }

        public void SetLanguage(string language)
        {
            Preferences.Set(LOCAL_LANGUAGE_KEY, language);
        }

        public string GetLanguage()
        {
            return Preferences.Get(LOCAL_LANGUAGE_KEY, "en");
        }

        public void SetUseLocalAuthentication(bool useLocalAuthentication)
        {
            Preferences.Set(USE_LOCAL_AUTHENTICATION_KEY, useLocalAuthentication);
        }

        public bool GetUseLocalAuthentication()
        {
            return Preferences.Get(USE_LOCAL_AUTHENTICATION_KEY, false);
        }

        public void PostponeAskLocationPermission()
        {
            PostponeRequestForPermission(NEXT_LOCATION_SERVICES_SOFT_ASK_TIMESTAMP);
        }

        public bool MustAskLocationPermission()
        {
            return MustRequestForPermission(NEXT_LOCATION_SERVICES_SOFT_ASK_TIMESTAMP);
        }

        public void PostponeAskNotificationsPermission()
        {
            PostponeRequestForPermission(NEXT_PUSH_NOTIFICATION_SOFT_ASK_TIMESTAMP);
        }

        public bool MustAskNotificationsPermission()
        {
            return MustRequestForPermission(NEXT_PUSH_NOTIFICATION_SOFT_ASK_TIMESTAMP);
        }

        public void SetIsBopisVisible(bool isVisible)
        {
            // This flag is stored under WEAR_IT_TODAY_CLOSED and reads true until something sets
            // it.
            Preferences.Set(WEAR_IT_TODAY_CLOSED, isVisible);
        }

        public bool GetIsBopisVisible()
        {
            return Preferences.Get(WEAR_IT_TODAY_CLOSED, true);
        }

        void PostponeRequestForPermission(string prefKey)
        {
            // A file time counts 100-nanosecond intervals since 1601 UTC, so the long stored here
            // compares directly with the current file time in MustRequestForPermission.
            var futureFileTime = DateTime.UtcNow.AddDays(5).ToFileTimeUtc();
            Preferences.Set(prefKey, futureFileTime);
        }

        bool MustRequestForPermission(string prefKey)
        {
            // An absent key reads as 0, earlier than any current time, so the first check says to
            // ask; after a postpone on day 0, a check on day 3 returns false and one on day 6
            // returns true.
            try
            {
                long fileTime = Preferences.Get(prefKey, 0L);
                long now = DateTime.UtcNow.ToFileTimeUtc();
                return fileTime < now;
            }
            catch (Exception exception)
            {
                Logging.LogError("error getting preference " + prefKey, exception);
                // If the long read throws, the value is read as a double, truncated to a long and
                // written back as a long before the same comparison.
                var fileTime = (long)Preferences.Get(prefKey, 0.0);
                Preferences.Set(prefKey, fileTime);
                long now = DateTime.UtcNow.ToFileTimeUtc();
                return fileTime < now;
            }
        }
    }
}
