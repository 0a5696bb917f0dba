namespace Obdeno
{
    /// <summary>
    /// Formats amounts with the price format of the current region and language.
    /// </summary>
    public static class MoneyHelper
    {
        private static RegionManager RegionMgr => AppContainer.Resolve<RegionManager>();

        public static string FormatWithCurrency(decimal amount)
        {
            return string.Format(RegionMgr.GetPriceFormat(), amount);
        }
    }
}
