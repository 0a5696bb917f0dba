/*
 * Alert contract with fire-and-forget, awaitable and yes/no confirmation forms; every text
 * argument except message defaults to null.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IAlertService
    {
        void DisplayAlert(string message, string title = null);
        Task DisplayAlertAsync(string message, string title = null);
        Task<bool> DisplayConfirmationAsync(string message, string title = null, string accept = null, string cancel = null);
    }
}
