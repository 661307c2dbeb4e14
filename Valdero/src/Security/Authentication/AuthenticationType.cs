/*
 * Three authentication kinds; Password is 0, so default(AuthenticationType) is Password, not None.
 */
namespace Valdero.Security.Authentication
{
    public enum AuthenticationType
    {
        Password,
        SharedSecretKey,
        None
    }
}
