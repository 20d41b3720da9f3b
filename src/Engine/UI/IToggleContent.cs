/*
 * Content linked to a UiToggle through ToggleSource and notified by OnToggleChange.
 */
namespace Engine.UI
{
    public interface IToggleContent
    {
        void OnToggleChange();
        UiToggle ToggleSource { get; set; }
    }
}
