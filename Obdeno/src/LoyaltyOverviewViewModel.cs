using System;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// Figures of the loyalty card and progress rings: points earned toward the next reward, this
    /// calendar year's spend toward the next level, and the level as a tier position (0 = first
    /// tier, at most 2). Loads itself on creation and raises UserUpdated once the figures are in.
    /// </summary>
    public class LoyaltyOverviewViewModel : ViewModelBase
    {
        private const int MAX_LEVEL_INDEX = 2;

        private string _cardNumber;
        private string _levelName;
        private string _earnedPoints;
        private int _transactionAmount;
        private int _currentLevelIndex;

        private LoyaltyManager LoyaltyMgr => AppContainer.Resolve<LoyaltyManager>();
        private IMobileApi MobileApi => AppContainer.Resolve<IMobileApi>();

        public LoyaltyOverviewViewModel()
        {
            Load();
        }

        public event EventHandler UserUpdated;

        public string CardNumber
        {
            get => _cardNumber;
            private set => SetProperty(ref _cardNumber, value);
        }

        /// <summary>
        /// Name of the current tier from the region's loyalty programme.
        /// </summary>
        public string LevelName
        {
            get => _levelName;
            private set => SetProperty(ref _levelName, value);
        }

        /// <summary>
        /// Whole points, as text (the view parses it).
        /// </summary>
        public string EarnedPoints
        {
            get => _earnedPoints;
            private set => SetProperty(ref _earnedPoints, value);
        }

        public int TransactionAmount
        {
            get => _transactionAmount;
            private set => SetProperty(ref _transactionAmount, value);
        }

        public int CurrentLevelIndex
        {
            get => _currentLevelIndex;
            private set => SetProperty(ref _currentLevelIndex, value);
        }

        /// <summary>
        /// A failed spend lookup leaves the spend at 0; other figures still show.
        /// </summary>
        private async void Load()
        {
            try
            {
                var loyaltyData = await LoyaltyMgr.GetLoyaltyData(true);
                CardNumber = loyaltyData?.CardNumber;
                var points = loyaltyData?.LoyaltyAccount?.PointsBalances?.Where(p => p.Type == "Earned").Sum(p => p.Amount) ?? 0;
                EarnedPoints = ((int)points).ToString();
                // Loyalty levels count from 1, as the tiers' LoyaltyLevel in loyalty_programs.
                CurrentLevelIndex = Math.Max(0, Math.Min(MAX_LEVEL_INDEX, (loyaltyData?.LoyaltyAccount?.LoyaltyLevel ?? 0) - 1));
                LevelName = StaticConfigurationManager.GetLoyaltyProgram()?.LoyaltyTiers?.ElementAtOrDefault(CurrentLevelIndex)?.Name;

                if (loyaltyData != null)
                {
                    try
                    {
                        var today = DateTime.Today;
                        var transactions = await MobileApi.GetTransactionHistory(new DateTime(today.Year, 1, 1), today);
                        TransactionAmount = (int)(transactions?.Sum(t => t.TransactionTotal) ?? 0);
                    }
                    catch (Exception e)
                    {
                        Logging.LogError("error loading loyalty transactions", e);
                    }
                }

                UserUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logging.LogError("error loading loyalty overview", e);
            }
        }
    }
}
