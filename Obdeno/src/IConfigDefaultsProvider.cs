/*
 * Asynchronously loads the default configuration DTO.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public interface IConfigDefaultsProvider
    {
        Task<DefaultConfigDto> LoadConfigDefaults();
    }
}
