/*
 * User flags, each a separate bit from 0x0001 to 0x0010, combinable bitwise.
 */
namespace SkyChatLibrary
{
    public enum SkyUserFlags
    {
        Normal = 0x0001,
        Channel_Moderator = 0x0002,
        Operator = 0x0004,
        System_Operator = 0x0008,
        Mute = 0x0010,
    }
}
