/*
 * Holds a group info reply. The constructor sets only the status, and the other properties stay
 * null or zero until they are assigned.
 */
using System;
using System.Collections.Generic;

namespace SkyChatLibrary
{
    public class GroupInfoEventArgs : EventArgs
    {
        public SkyGroupStatus Result { get; set; }
        public string Owner { get; set; }
        public string DateCreated { get; set; }
        public int TotalMembers { get; set; }
        public List<GroupUser> Members { get; set; }

        public GroupInfoEventArgs(byte result)
        {
            Result = (SkyGroupStatus)result;
        }
    }
}
