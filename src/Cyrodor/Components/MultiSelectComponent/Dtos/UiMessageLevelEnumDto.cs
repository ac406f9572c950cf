/*
 * Declares six message levels, numbered zero to five by declaration order.
 */
namespace Cyrodor.Components.MultiSelectComponent.Dtos
{
    public enum UiMessageLevelEnumDto
    {
        Info,
        Success,
        Warning,
        Error,
        ShowInProgress,
        HideInProgress
    }
}
