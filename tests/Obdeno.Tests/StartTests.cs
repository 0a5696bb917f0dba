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

        [Fact]
        public void AStartWithoutAConnectionWaitsOnTheNoConnectionPageUntilTheNetworkIsBack()
        {
            using var phone = new Phone();

            // United States, then the network comes back; push and location "not now", Female.
            var output = phone.Start("tap 2; network on; tap 2; tap 2; tap 1", offline: true);
            var offline = output.Split("\n> network on\n")[0];
            Assert.Contains("# NoConnectionPage\n  Image wifi\n  Label \"No internet connection. Please check your connection and try again.\"", offline);
            Assert.DoesNotContain("# AskPage", offline);
            Assert.Contains("# TabbedPage", Phone.LastScreen(output));
        }
    }
}
