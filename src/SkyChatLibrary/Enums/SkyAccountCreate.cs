/*
 * Results of account creation; value 4 is unused, so AccountKeyInUseOrInvalid is 5.
 */
namespace SkyChatLibrary
{
    public enum SkyAccountCreate
    {
        AccountCreated = 0,
        AccountExists = 1,
        IllegalCharactersInAccount = 2,
        AccountIsBanned = 3,
        AccountKeyInUseOrInvalid = 5,
    }
}
