/*
 * Three tracking authorization states; NotDetermined is value zero, so it is the default.
 */
namespace MidaVex.API
{
    public enum MILATRATrackingAuthorizationStatus
    {
        NotDetermined,
        Denied,
        Authorized
    }
}
