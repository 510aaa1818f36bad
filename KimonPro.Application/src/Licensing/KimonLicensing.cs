/*
 * Keeps the licence public key as one PEM text constant, with its line breaks kept so PEM readers
 * can parse header, body and footer.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace KimonPro.Application.Licensing;

public static class KimonLicensing
{
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEMi9MU69Y8rvKNHn0Nar+/ZlqoFKT\n" +
        "l2vrR22k8Xg6lfuI0UjBI1bcP38K/OFKXyHQijNcv2VFmt149geDzGZ3KQ==\n" +
        "-----END PUBLIC KEY-----\n";
}
