/*
 * Contract for action sheets that list selectable items and hand the picked item to a callback.
 * Simple, size, color and product sheets share one shape: items, a selection action, and a caption
 * or title; the first three also take a handler for dismissal. DismissActionSheetAsync returns an
 * ActionSheetPage of the type DisplayActionSheetAsync accepts, so a caller can hold a dismissed
 * sheet and present it again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IActionSheetService
    {
        Task DisplaySimpleActionSheet(IEnumerable<ActionSheetItemViewModel> items,
                                      System.Action<ActionSheetItemViewModel> command,
                                      string caption, System.EventHandler dismissedAction);

        Task DisplaySizeActionSheet(IEnumerable<SizeItemViewModel> items,
                                    System.Action<SizeItemViewModel> command,
                                    string caption, System.EventHandler dismissedAction);

        Task DisplayColorActionSheet(IEnumerable<ColorItemViewModel> items,
                                     System.Action<ColorItemViewModel> command,
                                     string caption, System.EventHandler dismissedAction);

        Task DisplayProductActionSheet(IEnumerable<ProductItemViewModel> items,
                                       System.Action<ProductItemViewModel> command,
                                       string title);
        /// <summary>
        /// Takes the size list and the ensemble product itself, with no selection callback or
        /// caption.
        /// </summary>
        Task DisplayEnsembleProductActionSheet(IEnumerable<SizeItemViewModel> items,
                                               EnsembleProduct product);

        Task<ActionSheetPage> DismissActionSheetAsync();

        Task DisplayActionSheetAsync(ActionSheetPage actionSheet);

        Task<bool> CanDismissActionSheetAsync();
    }
}
