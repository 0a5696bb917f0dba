using System.IO;
using Xunit;

namespace Obdeno.Tests
{
    /// <summary>
    /// The account: the sign-in gate, sign up, log in, reset password, profile, delete account,
    /// in-store onboarding and the legacy-account repair at start.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// First-run onboarding: United States, push "not now", location "not now", Female.
        /// </summary>
        private const string Onboarding = "tap 2; tap 2; tap 2; tap 1; ";
        private const int OnboardingSteps = 4;

        private const string InStoreLink = "https://outletshop.test-app.example/?pid=instore&region=US";

        /// <summary>
        /// The screen after the n-th command of the script (onboarding commands not counted).
        /// </summary>
        private static string After(string output, int n) => output.Split("\n> ")[OnboardingSteps + n];

        /// <summary>
        /// Empties the app's data folder, keeping the remote config that points at the server.
        /// </summary>
        private static void ClearAppData(Phone phone)
        {
            foreach (var file in Directory.GetFiles(phone.DataFolder, "*", SearchOption.AllDirectories))
                if (Path.GetFileName(file) != "remote-config.json")
                    File.Delete(file);
        }

        [Fact]
        public void SignUpThroughTheGateLogsInWithSignUpCouponsAndTheAccountLogsInFromAnEmptyDataFolder()
        {
            using var phone = new Phone();

            // Outlet List tab (needs an account) → gate → Sign up → form.
            var first = phone.Start(Onboarding + "tap 10; tap 3; type 2 Ann; type 3 Lee; type 4 ann@example.com; type 5 Secret1; tap 6; tap 8");
            Assert.Contains("# AuthenticationPage", After(first, 1));
            Assert.Contains("Log in or sign up to continue.", After(first, 1));
            Assert.Contains("# LoyaltyMainPage", Phone.LastScreen(first));

            // Still logged in on a second start, with the sign-up coupon in the wallet.
            var second = phone.Start("tap 10; tap 2");
            Assert.DoesNotContain("# AuthenticationPage", second);
            Assert.Contains("welcome15_en.png", Phone.LastScreen(second));

            ClearAppData(phone);
            var third = phone.Start(Onboarding + "tap 9; tap 1; tap 2; type 2 ann@example.com; tap 3; type 3 Secret1; tap 5");
            var profile = Phone.LastScreen(third);
            Assert.Contains("# UserProfilePage", profile);
            Assert.Contains("Label \"Ann Lee\"", profile);

            // The in-store link is once only for a member who already holds the sign-up coupon.
            var linked = phone.Start("", InStoreLink);
            Assert.Contains("This offer has already been redeemed.", Phone.LastScreen(linked));
        }

        [Fact]
        public void TakenEmailWrongPasswordAndUnknownEmailAreRefusedWithTheirAlerts()
        {
            using var phone = new Phone();

            var output = phone.Start(Onboarding
                + "tap 10; tap 3; type 2 Jane; type 3 Two; type 4 jane@example.com; type 5 Secret1; tap 6; tap 8; tap 2; "
                + "tap 9; tap 1; tap 2; type 2 jane@example.com; tap 3; type 3 Wrong1; tap 5; tap 2; tap 1; "
                + "tap 1; tap 2; type 2 nobody@example.com; tap 3; tap 2; tap 4");

            // Sign up with a taken email: the alert, and the account tab stays closed.
            Assert.Contains("An account with this email already exists.", After(output, 8));
            Assert.Contains("# HomePage", After(output, 9));
            Assert.DoesNotContain("# LoyaltyMainPage", After(output, 9));

            // Wrong password: the alert, then the password page again.
            Assert.Contains("The email or password is incorrect.", After(output, 16));
            Assert.Contains("# LogInPage", After(output, 17));

            // Unknown email: the alert, the email page again, whose Sign up opens the form.
            Assert.Contains("We could not find an account for this email.", After(output, 22));
            Assert.Contains("# PreLogInPage", After(output, 23));
            Assert.Contains("# SignUpPage", Phone.LastScreen(output));
        }

        [Fact]
        public void ResetPasswordRefusesABadEmailThenShowsTheSuccessPageAndDoneClosesTheLogIn()
        {
            using var phone = new Phone();

            var output = phone.Start(Onboarding
                + "tap 9; tap 1; tap 2; type 2 jane@example.com; tap 3; tap 6; type 2 jane@; tap 3; tap 2; "
                + "type 2 jane@example.com; tap 3; tap 2");

            Assert.Contains("The email address is incorrect.", After(output, 8));
            Assert.Contains("# ResetPasswordPage", After(output, 9));
            Assert.Contains("Check your inbox", After(output, 11));
            var end = Phone.LastScreen(output);
            Assert.Contains("# MorePage", end);
            Assert.DoesNotContain("# LogInPage", end);
        }

        [Fact]
        public void EditedProfileNameOutlivesARestartAndADeletedAccountCannotLogIn()
        {
            using var phone = new Phone();

            var first = phone.Start(Onboarding
                + "tap 9; tap 1; tap 2; type 2 jane@example.com; tap 3; type 3 Password1; tap 5; "
                + "tap 2; type 2 Janet; tap 7");
            Assert.Contains("Label \"Janet Doe\"", Phone.LastScreen(first));

            // Profile → Delete account → confirm → Delete; then the login finds no account.
            var second = phone.Start("tap 9; tap 1; tap 11; tap 2; tap 3; tap 1; tap 2; type 2 jane@example.com; tap 3");
            var steps = second.Split("\n> ");
            Assert.Contains("Label \"Janet Doe\"", steps[2]);
            Assert.Contains("# MorePage", steps[5]);
            Assert.Contains("# AuthenticationPage", steps[6]);
            Assert.Contains("We could not find an account for this email.", Phone.LastScreen(second));
        }

        [Fact]
        public void InStoreLinkOnAFirstStartRunsTheWelcomePageAndJoiningAddsTheInStoreCoupon()
        {
            using var phone = new Phone();

            // Welcome → Join → form → Female → push "not now" → location "not now".
            var first = phone.Start("tap 1; type 2 Ro; type 3 Bin; type 4 ro@example.com; type 5 Secret1; tap 6; tap 8; tap 1; tap 2; tap 2", InStoreLink);
            Assert.Contains("# RapidOnboardingWelcomePage", first.Split("\n> ")[0]);
            Assert.Contains("# TabbedPage", Phone.LastScreen(first));

            var wallet = phone.Start("tap 10; tap 2");
            Assert.Contains("ro20_en.png", Phone.LastScreen(wallet));
        }

        [Fact]
        public void AStoredLegacyAccountWithARefusedTokenIsMigratedAndLoggedOutAtStart()
        {
            using var before = new Phone();
            // The first try migrates the account on that server; the second logs in.
            var migrated = before.Start(Onboarding
                + "tap 9; tap 1; tap 2; type 2 legacy@example.com; tap 3; "
                + "tap 1; tap 2; type 2 legacy@example.com; tap 3; type 3 Password1; tap 5");
            Assert.Contains("# UserProfilePage", Phone.LastScreen(migrated));

            // The same phone data against a server that knows neither the token nor the migration.
            using var phone = new Phone();
            foreach (var file in Directory.GetFiles(before.DataFolder, "*", SearchOption.AllDirectories))
            {
                if (Path.GetFileName(file) == "remote-config.json")
                    continue;
                var target = Path.Combine(phone.DataFolder, Path.GetRelativePath(before.DataFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            phone.Start("");

            // Logged out, and the email now leads straight to the password page.
            var output = phone.Start("tap 9; tap 1; tap 2; type 2 legacy@example.com; tap 3");
            Assert.Contains("# AuthenticationPage", output.Split("\n> ")[2]);
            Assert.Contains("# LogInPage", Phone.LastScreen(output));
        }
    }
}
