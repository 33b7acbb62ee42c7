/*
 * Describes a group invitation and also serves as the reply. The caller sets Response and sends
 * the same object back.
 */
using System;

namespace SkyChatLibrary
{
    public class InviteResponseEventArgs : EventArgs
    {
        public string Inviter { get; set; }
        public string GroupTag { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Keeps the enum's default value until the caller picks an answer.
        /// </summary>
        public SkyInviteResponse Response { get; set; }

        public InviteResponseEventArgs(string inviter, string groupTag, string groupName)
        {
            Inviter = inviter;
            GroupTag = groupTag;
            GroupName = groupName;
        }
    }
}
