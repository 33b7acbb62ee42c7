/*
 * Channel flags, each a separate bit, so several can be combined.
 */
namespace SkyChatLibrary
{
    public enum SkyChannelFlags
    { 
        Public = 0x0001,
        Private = 0x0002,
        Restricted = 0x0004,
        Mute = 0x0008,
    }
}
