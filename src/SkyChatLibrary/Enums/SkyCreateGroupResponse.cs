/*
 * Results of a group creation request, numbered from zero in order.
 */
namespace SkyChatLibrary
{
    public enum SkyCreateGroupResponse
    {
        Created,
        AlreadyInAGroup,
        IllegalTagOrName,
        GroupTagInUse
    }
}
