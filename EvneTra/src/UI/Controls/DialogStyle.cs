/*
 * The two styles a dialog control can take: a plain message or a dialog.
 */
namespace EvneTra.UI.Controls
{
    internal enum DialogStyle
    {
        Message, Dialog
    }
}
