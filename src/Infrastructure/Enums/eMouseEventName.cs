/*
 * Names eight mouse events: the preview press and release events for any, left and right buttons,
 * plus enter and leave.
 */
namespace Publisher.Infrastructure.Enums
{
    public enum eMouseEventName
    {
        PreviewMouseDown,
        PreviewMouseUp,
        PreviewMouseLeftButtonDown,
        PreviewMouseLeftButtonUp,
        PreviewMouseRightButtonDown,
        PreviewMouseRightButtonUp,
        MouseEnter,
        MouseLeave
    }
}
