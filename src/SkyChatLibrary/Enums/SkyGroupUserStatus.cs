/*
 * Group member presence: Offline is 0, Online is 1.
 */
namespace SkyChatLibrary
{
    public enum SkyGroupUserStatus
    {
        Offline,
        Online
    }
}
