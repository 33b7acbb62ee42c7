/*
 * Answer to an invite: Decline is 0, Accept is 1.
 */
namespace SkyChatLibrary
{
    public enum SkyInviteResponse
    { 
        Decline,
        Accept
    }
}
