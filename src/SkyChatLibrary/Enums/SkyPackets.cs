/*
 * Packet identifiers with fixed explicit numbers; gaps include 6 and 16 to 25, and SC_SETEMAIL
 * (42) sits out of numeric order, so check a new value against every listed number to avoid a
 * duplicate.
 */
namespace SkyChatLibrary
{
    public enum SkyPackets
    { 
        SC_REQUESTCONNECT = 1,
        SC_LOGIN = 2,
        SC_ENTERCHAT = 3,
        SC_CHATSEND = 4,
        SC_CHATEVENT = 5,
        SC_CREATEACCOUNT = 7,
        SC_PING = 8,
        SC_KEEPALIVE = 9,
        SC_NEWS = 10,
        SC_REQUESTCONNECTEX = 11,
        SC_RESETPASSWORD = 12,
        SC_ENTERCHATEX = 13,
        SC_REQUESTVOICECONNECT = 14,
        SC_REGISTERCHANNEL = 15,
        SC_CHANGEPASSWORD = 26,
        SC_SETEMAIL = 42,
        SC_CREATEGROUP = 32,
        SC_INVITEGROUP = 33,
        SC_INVITERESPONSE = 34,
        SC_LEAVEGROUP = 35,
        SC_GROUPINFO = 36
    }
}
