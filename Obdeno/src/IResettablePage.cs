/*
 * Page that yields a T result through ResultTask and can be reset.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IResettablePage<T>
    {
        void Reset();
        Task<T> ResultTask { get; }
    }
}
