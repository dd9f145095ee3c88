using GalaSoft.MvvmLight;

namespace norlelio.ViewModel
{
    /// <summary>
    /// The shared view model ViewModelLocator makes at start for the animation resources; no
    /// screen of this version binds anything of it.
    /// </summary>
    public class AnimationResourcesViewModel : ViewModelBase
    {
    }
}
