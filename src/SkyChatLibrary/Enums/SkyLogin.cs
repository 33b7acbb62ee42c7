/*
 * Login results; 0 to 3 run in order, then values jump to 6 and 7.
 */
namespace SkyChatLibrary
{
    public enum SkyLogin
    {
        Accepted,
        AccountInvalidPassword,
        AccountDoesntExist,
        AccountIsBanned,
        ClosedServer = 6,
        AccountIsAlreadyLoggedOn = 7,
    }
}
