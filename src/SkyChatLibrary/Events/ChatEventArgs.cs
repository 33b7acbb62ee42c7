/*
 * Carries one chat event and converts its raw byte and int codes into the library's enum types at
 * construction.
 */
using System;

namespace SkyChatLibrary
{
    public class ChatEventArgs : EventArgs
    {
        public SkyChatEvents Event { get; set; }
        public SkyUserFlags Flags { get; set; }
        public int Ping { get; set; }
        public SkyChannelFlags ChannelFlags { get; set; }
        public string Username { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// The enum casts do not check range, so a code with no named member is kept as that bare
        /// number.
        /// </summary>
        public ChatEventArgs(byte eventId, int flags, int ping, byte channelFlags, string username, string text)
        {
            Event = (SkyChatEvents)eventId;
            Flags = (SkyUserFlags)flags;
            Ping = ping;
            ChannelFlags = (SkyChannelFlags)channelFlags;
            Username = username;
            Text = text;
        }
    }
}
