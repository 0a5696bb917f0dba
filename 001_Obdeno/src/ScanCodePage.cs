using System;
using Xamarin.Forms;

namespace Obdeno
{
    /// <summary>
    /// Scan step: the code read by the device (or typed) goes into the entry, and the button
    /// closes the page and opens the code as an app link through DeepLinkService.
    /// </summary>
    public class ScanCodePage : XamlContentPage
    {
        private readonly Entry _codeEntry;

        private DeepLinkService DeepLinkSvc => AppContainer.Resolve<DeepLinkService>();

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
                await DeepLinkSvc.Handle(code);
            }
            catch (Exception e)
            {
                App.HandleLocalizedException("UnableToLoadPageContent", e);
            }
        }
    }
}
