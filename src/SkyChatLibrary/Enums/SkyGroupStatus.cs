/*
 * Whether a group request failed (0) or completed (1).
 */
namespace SkyChatLibrary
{
    public enum SkyGroupStatus
    { 
        RequestCausedError,
        RequestCompleted
    }
}
