namespace Obdeno
{
    /// <summary>
    /// An outfit (NavigationService.PresentEnsemblePage): its products, each with a size sheet and
    /// an add-to-bag button (EnsemblePageViewModel).
    /// </summary>
    public class EnsemblePage : BaseContentPage<EnsemblePageViewModel>
    {
        public EnsemblePage(string ensembleId)
        {
            ViewModel = new EnsemblePageViewModel(ensembleId);
        }
    }
}
