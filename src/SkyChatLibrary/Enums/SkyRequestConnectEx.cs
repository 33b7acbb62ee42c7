/*
 * Replies to an extended connect request, numbered 0 to 3.
 */
namespace SkyChatLibrary
{
    public enum SkyRequestConnectEx
        { 
            Accepted,
            OutDated,
            IpBanned,
            InvalidNameSpace
        }
}
