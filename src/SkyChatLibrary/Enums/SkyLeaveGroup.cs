/*
 * Results of leaving a group, numbered 0 to 2 in order.
 */
namespace SkyChatLibrary
{
    public enum SkyLeaveGroupResponse
    {
        UserRemoved,
        YouAreNotInAGroup,
        PermissionDenied
    }
}
