/*
 * Loads configuration defaults from a container-resolved provider into Defaults; Initialize loads
 * only while Defaults is null, so a null result is retried next call.
 */
using System.Threading.Tasks;

namespace Obdeno
{
    public class DefaultsManager
    {
        IConfigDefaultsProvider DefaultsProvider => AppContainer.Resolve<IConfigDefaultsProvider>();
        public DefaultConfigDto Defaults { get; private set; }

        public async Task Initialize()
        {
            if (Defaults is null)
            {
                Defaults = await DefaultsProvider.LoadConfigDefaults();
            }
        }

        public DefaultsManager()
        {
            
        }
    }
}
