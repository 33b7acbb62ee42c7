/*
 * Outcomes of inviting a user to a group, numbered from zero.
 */
namespace SkyChatLibrary
{
    public enum SkyInviteGroup
    { 
        Accepted,
        Declined,
        UserOffline,
        ImproperPermissions
    }
}
