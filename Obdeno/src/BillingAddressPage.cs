using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
	/// <summary>
	/// Billing address page UI.
	/// </summary>
	public class BillingAddressPage : BaseContentPage<BillingAddressPageViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the class decribing billing address page UI.
		/// </summary>
		public BillingAddressPage()
		{
            ViewModel = new BillingAddressPageViewModel();
		}

        /// <summary>
        /// Task associated to page interaction.
        /// </summary>
        public Task<Tuple<Address, IEnumerable<Address>>> BillingAddressTask
        {
            get
            {
                // The result pairs the chosen billing address with a collection of addresses, both
                // delivered together when the view model completes the task.
                return ViewModel.BillingAddressTask;
            }
        }
	}
}
