using Obdeno;

namespace MeldeNix.Common
{
	//Must be marked public for it to be accessible to iOS Storyboard
	public class MeldeNixBrandStrings : IBrandStrings
	{
		public string AppName => "Outlet Shop";
		public string HashTag => "#OutletShopApp";
		/// <summary>
		/// A new array is built on every read, so a caller that changes the result does not affect
		/// other readers.
		/// </summary>
		public string[] BranchDomains => new string[]
		{
			"outletshop.test-app.example",
			"outletshop-alternate.test-app.example",
			"outletshop.app.example",
			"outletshop-alternate.app.example"
		};
		public string OffersBrand => "factory";
		/// <summary>
		/// Holds a file name rather than the defaults themselves.
		/// </summary>
		public string ConfigDefaults => "ConfigDefaultsFactory.json";
    }
}
