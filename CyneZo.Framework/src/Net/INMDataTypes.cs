/*
 * Lists message directions and message types as plain enums numbered from zero.
 */
namespace CyneZo.Framework.Net
{
    public enum MessageDirection
    {
        Broadcast
        , Information
        , CustomerInfo
    }

    public enum MessageType
    {
        Text
        , File
        , Link
        , Form
    }
}
