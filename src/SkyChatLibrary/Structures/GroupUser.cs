/*
 * Describes one member in a group info reply. Only the status byte is converted, cast without a
 * range check, while rank and join date stay strings.
 */
namespace SkyChatLibrary
{
    public class GroupUser
    {
        public string Username { get; set; }
        public string Rank { get; set; }
        public string DateJoined { get; set; }
        public SkyGroupUserStatus Status { get; set; }

        public GroupUser(string username, string rank, string dateJoined, byte status)
        {
            Username = username;
            Rank = rank;
            DateJoined = dateJoined;
            Status = (SkyGroupUserStatus)status;
        }
    }
}
