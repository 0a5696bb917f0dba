using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The start: first-run onboarding, a returning start, the lifecycle.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartWalksOnboardingInTheChosenLanguageAndASecondStartGoesStraightToTheTabs()
        {
            using var phone = new Phone();

            // Canada, Français, push ask "not now", location ask "not now", then gender.
            var first = phone.Start("tap 3; tap 2; tap 2; tap 2; tap 1");
            Assert.Contains("# SelectLanguagePage", first);
            Assert.Contains("Activer les notifications", first);
            Assert.Contains("Activer la localisation", first);
            var tabs = Phone.LastScreen(first);
            Assert.Contains("# TabbedPage", tabs);
            Assert.Contains("Label \"Femmes\"", tabs);

            var second = phone.Start("");
            Assert.DoesNotContain("# SelectCountryPage", second);
            Assert.Contains("# TabbedPage", second);
        }
    }
}
