/*
 * Outcomes of a password change request, numbered from zero in order.
 */
namespace SkyChatLibrary
{
    public enum SkyAccountChangePasswordResponse
    {
        Changed,
        IncorrectOldPassword,
        AccountBanned,
        AccountDoesntExist
    }
}
