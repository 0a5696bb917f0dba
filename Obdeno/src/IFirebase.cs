/*
 * Firebase setup plus asynchronous retrieval of the instance ID.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IFirebase
    {
        Task<string> GetInstanceId();
        void Initialize();
    }
}
