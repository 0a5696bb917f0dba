using System;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Scan step: the code read by the device (or typed) goes into the entry, and the button
    /// closes the page and opens the code as an app link through DeepLinkService, or else looks
    /// it up as a product barcode and opens that product.
    /// </summary>
    public class ScanCodePage : XamlContentPage
    {
        private readonly Entry _codeEntry;

        private DeepLinkService DeepLinkSvc => AppContainer.Resolve<DeepLinkService>();
        private IOcapiExApi OcapiExApi => AppContainer.Resolve<IOcapiExApi>();

        public ScanCodePage()
        {
            this.FindByName<NavigationBar>("navigationBar").Title = LocalizationService.GetText("ScanCode");
            _codeEntry = this.FindByName<Entry>("codeEntry");
            _codeEntry.Placeholder = LocalizationService.GetText("EnterCode");
            var openButton = this.FindByName<Button>("openButton");
            openButton.Text = LocalizationService.GetText("Continue");
            openButton.Clicked += OnOpenClicked;
        }

        private async void OnOpenClicked(object sender, EventArgs args)
        {
            try
            {
                var code = _codeEntry.Text?.Trim();
                await NavService.PopPageAsync();
                if (DeepLinkSvc.IsActionValid(code))
                    await DeepLinkSvc.Handle(code);
                else if (await OcapiExApi.UpcProductCodeSearch(code) is string productId)
                    await NavService.NavigateToProduct(productId);
                else
                    App.HandleLocalizedException("ContentIsNoLongerAvailable", null);
            }
            catch (Exception e)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }
    }
}
