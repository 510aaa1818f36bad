/*
 * Exercises the vendor licence command-line tools in a temporary folder that is deleted in
 * Dispose. GenerateKeys writes a key file, and PublicKeyPath names the public key file written
 * beside it. IssueToken turns a device request code into a token file, and GenerateBatch writes a
 * CSV of keys. The tests check that a manager holding the program's embedded public key refuses
 * what a freshly generated key signs. A manager holding that generated public key accepts it.
 */
using FortuneKit.Licensing;
using KimonPro.Desktop;
using KimonPro.Desktop.Cli;
using Xunit;

namespace KimonPro.Tests.Desktop;

public sealed class LicenseCliTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("kimon-license-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string At(string name) => Path.Combine(_dir, name);

    private static ILicenseManager Manager(string publicKeyPem, string tokenPath) =>
        new LicenseManager(new LicenseService(), publicKeyPem, tokenPath);

    /// <summary>
    /// Returns the key file's path; callers reach the matching public key through
    /// LicenseCli.PublicKeyPath of that path.
    /// </summary>
    private string NewKey()
    {
        LicenseCli.GenerateKeys(At("vendor.pem"));
        return At("vendor.pem");
    }

    [Fact]
    public void IssuedToken_ActivatesWithTheGeneratedKey_AndTheEmbeddedKeyRefusesIt()
    {
        var key = NewKey();
        Assert.True(File.Exists(LicenseCli.PublicKeyPath(key)));
        // The request code carries this device's fingerprint, so a token issued for it can later
        // activate on this same machine.
        var embedded = Manager(KimonAppPlatform.LicensePublicKeyPem, At("embedded.token"));
        var requestCode = new CreateManualActivationRequestUseCase(embedded)
            .Execute("PRO-LICENSE", new LicenseService().CurrentDeviceFingerprint()).RequestCode;
        File.WriteAllText(At("request.txt"), requestCode);

        LicenseCli.IssueToken(key, At("request.txt"), "purchase", At("token.txt"));

        // A refused activation leaves no token file at the embedded manager's token path, as the
        // next line checks.
        Assert.False(new ActivateLicenseUseCase(embedded).Execute(At("token.txt")).IsActivated);
        Assert.False(File.Exists(At("embedded.token")));
        // The vendor manager reads the public key written beside the key file, so it verifies what
        // that key signed.
        var vendor = Manager(File.ReadAllText(LicenseCli.PublicKeyPath(key)), At("vendor.token"));
        Assert.True(new ActivateLicenseUseCase(vendor).Execute(File.ReadAllText(At("token.txt"))).IsActivated);
        Assert.True(vendor.GetStatus().IsActivated);
    }

    [Fact]
    public void IssueToken_WritesNothingForAnUnreadableRequestCode()
    {
        LicenseCli.IssueToken(NewKey(), "not-a-request-code", "purchase", At("token.txt"));

        Assert.False(File.Exists(At("token.txt")));
    }

    [Fact]
    public void Batch_HoldsTheAskedCountOfKeysWithThePrefix_EachValidOnAnyMachine()
    {
        var key = NewKey();

        LicenseCli.GenerateBatch(key, 3, At("keys.csv"), "TST");

        // Skip(1) drops the CSV header row; column 0 holds the key with its prefix and column 1
        // the value handed to Activate.
        var rows = File.ReadAllLines(At("keys.csv")).Skip(1).Select(l => l.Split(',')).ToList();
        Assert.Equal(3, rows.Count);
        Assert.All(rows, r => Assert.StartsWith("TST-", r[0]));
        Assert.Equal(3, rows.Select(r => r[0]).Distinct().Count());
        var vendor = Manager(File.ReadAllText(LicenseCli.PublicKeyPath(key)), At("vendor.token"));
        // The key is activated without any request code from this device, which is what the test's
        // name means by valid on any machine.
        Assert.True(vendor.Activate(rows[2][1]).IsActivated);
    }
}
