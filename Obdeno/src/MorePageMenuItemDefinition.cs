/*
 * Describes a More page menu entry: its title, a tap command that wraps the given action, and
 * whether authentication is required.
 */
using System;
using Xamarin.Forms;
namespace Obdeno
{
    public class MorePageMenuItemDefinition : MenuItemDefinition
    {
        public MorePageMenuItemDefinition(String title, Action<MenuItemDefinition> onTapped, bool requiresAuthentication = false)
        {
            Title = title;
            TappedCommand = new Command<MenuItemDefinition>(onTapped);
            RequiresAuthentication = requiresAuthentication;
        }
    }
}
