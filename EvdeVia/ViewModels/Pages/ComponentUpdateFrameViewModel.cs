/*
 * Empty observable view model for the component update frame; it holds no state and defines no
 * commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvdeVia.ViewModels.Pages
{
    public partial class ComponentUpdateFrameViewModel : ObservableObject
    {
        public ComponentUpdateFrameViewModel()
        {
        }
    }
}
