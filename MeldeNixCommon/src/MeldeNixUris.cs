/*
 * Supplies fixed brand URIs: an app action scheme prefix, plus store links that use the market:
 * and itms-apps: schemes.
 */
using Obdeno;

namespace MeldeNix.Common
{
	/// <summary>
	/// Brand Uris.
	/// </summary>
	public class MeldeNixUris : IBrandUris
	{		
		public string ActionPrefix => "outletshop-app:";

		public string AndroidPlayStoreUrl => "market://details?id=com.outletshop.app";
		public string IOSAppStoreUrl => "itms-apps://itunes.apple.com/app/bars/idYOUR_APP_STORE_ID";
    }
}
