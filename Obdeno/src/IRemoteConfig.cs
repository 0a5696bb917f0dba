/*
 * Remote config contract: asynchronous fetch and activate, and typed reads by key.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IRemoteConfig
    {
        Task FetchAndActivate();
        T GetConfigObject<T>(string key);
    }
}
