/*
 * Loads one outfit by id from the shop API when the page initialises, and exposes its name, image
 * and product rows as bindable properties. IsBusy is raised in the constructor so the page shows
 * as loading before Initialize runs. It is cleared in finally whether or not the load succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdeno
{
    /// <summary>
    /// An outfit (EnsemblePage): its name, image and a row per product (EnsembleProductViewModel).
    /// </summary>
    public class EnsemblePageViewModel : PageViewModel
    {
        private readonly string _ensembleId;
        private string _name;
        private string _image;
        private IEnumerable<EnsembleProductViewModel> _products;

        private IOcapiShopApi OcapiApi => AppContainer.Resolve<IOcapiShopApi>();

        public EnsemblePageViewModel(string ensembleId)
        {
            _ensembleId = ensembleId;
            IsBusy = true;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        public IEnumerable<EnsembleProductViewModel> Products
        {
            get => _products;
            set => SetProperty(ref _products, value);
        }

        protected override async Task Initialize()
        {
            try
            {
                // A failed lookup propagates out of Initialize, and only IsBusy is reset.
                var ensemble = await OcapiApi.GetEnsembleDetails(_ensembleId);
                Name = ensemble.Name;
                Image = ensemble.Image;
                // Products stays null when the ensemble has no product list. ToList builds the row
                // view models once, so bindings keep the same instances.
                Products = ensemble.Products?.Select(p => new EnsembleProductViewModel(p)).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
