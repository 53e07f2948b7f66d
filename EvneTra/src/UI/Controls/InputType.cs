/*
 * Keyboard input kinds and return-key styles for text entry controls.
 */
namespace EvneTra.UI.Controls
{
    //basic and compatible with iOS
    public enum InputType
    {
        Text, Phone, Email, TextNum
    }

    public enum ReturnType
    {
        Default, Return, Join, Next, Send, Continue, Search, Done
    }
}
