/*
 * Chat event kinds numbered 0 to 11 by position; inserting one renumbers all later values.
 */
namespace SkyChatLibrary
{
    public enum SkyChatEvents
    {
        USER_SHOW,
        USER_JOIN,
        USER_LEAVE,
        USER_UPDATE,
        USER_CHAT,
        INFO,
        JOINCHANNEL,
        SERVER_BROADCAST,
        PVT_MESSAGE_SEND,
        PVT_MESSAGE_RECV,
        ERROR_MESSAGE,
        GROUP_MSG
    }
}
