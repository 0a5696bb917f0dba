/*
 * Stored user preferences as setter and getter pairs for staging, region code, language, local
 * authentication and BOPIS visibility. Location and notification prompts use a postpone call and a
 * MustAsk query instead of a stored bool.
 */
namespace Obdeno
{
    public interface IPreferencesService
    {
        void SetStaging(bool isStaging);
        bool GetStaging();
        void SetRegionCode(string regionCode);
        string GetRegionCode();
        void SetLanguage(string language);
        string GetLanguage();
        void SetUseLocalAuthentication(bool useLocalAuthentication);
        bool GetUseLocalAuthentication();
        void PostponeAskLocationPermission();
        bool MustAskLocationPermission();
        void PostponeAskNotificationsPermission();
        bool MustAskNotificationsPermission();
        void SetIsBopisVisible(bool isVisible);
        bool GetIsBopisVisible();
    }
}
