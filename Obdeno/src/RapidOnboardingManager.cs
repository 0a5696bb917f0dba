using System;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// Records sign-ups that came through an in-store (rapid onboarding) link.
    /// </summary>
    public static class RapidOnboardingManager
    {
        private static UserManager UserMgr => AppContainer.Resolve<UserManager>();
        private static IMobileExApi MobileExApi => AppContainer.Resolve<IMobileExApi>();

        /// <summary>
        /// Records the signed-in customer with the link's source (the store) and loyalty card.
        /// Nothing is recorded while nobody is signed in; a failed request is only logged.
        /// </summary>
        public static async Task AddRapidOnboardingSignup(bool isExisting, string source)
        {
            var user = await UserMgr.GetUser(false);
            if (user == null)
            {
                return;
            }

            var signUp = new RapidOnboardingSignUp
            {
                User = user.Email,
                Card = user.LoyaltyData?.CardNumber,
                Store = source,
                SignUpDate = DateTime.Today.ToString("yyyy-MM-dd"),
                IsExisting = isExisting
            };

            await MobileExApi.AddRapidOnboardingSignUp(user, signUp);
        }
    }
}
