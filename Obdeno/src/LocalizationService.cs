/*
 * Static facade whose GetText forwards to the container's ILocalizationService, resolved on each
 * call.
 */
namespace Obdeno
{
    public static class LocalizationService
    {
        private static ILocalizationService LocalizationServiceImp => AppContainer.Resolve<ILocalizationService>();

        public static string GetText(string key)
            => LocalizationServiceImp.GetText(key);
    }
}
