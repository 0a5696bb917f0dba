/*
 * Asynchronously shares a text together with a URL.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IShareService
    {
        Task Share(string text, string url);
    }
}
