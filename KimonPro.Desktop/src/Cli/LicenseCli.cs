/*
 * The seller's licence tools, run from the command line: make an ECDSA P-256 signing key pair,
 * issue a licence token for one customer's request code, and issue a batch of serial keys that are
 * not tied to a machine. Tokens use the format FortuneKit's LicenseManager verifies:
 * base64url(UTF-8 JSON payload) + "." + base64url(P1363 ECDSA/SHA-256 signature over the first
 * part's ASCII bytes). A token verifies only against the public key of the pair that signed it; the
 * program accepts only its embedded public key, so tokens signed with a newly made key stay refused
 * until that key's public half is embedded in a build. Missing options are reported on standard
 * error and nothing is written.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace KimonPro.Desktop.Cli;

internal static class LicenseCli
{
    /// <summary>
    /// Writes the private key (PKCS#8 PEM) to path and the public key (SubjectPublicKeyInfo PEM, the
    /// form the program embeds) beside it as &lt;name&gt;.pub.pem, and prints the public key.
    /// </summary>
    public static void GenerateKeys(string path)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicPem = key.ExportSubjectPublicKeyInfoPem() + "\n";
        WriteText(path, key.ExportPkcs8PrivateKeyPem() + "\n");
        WriteText(PublicKeyPath(path), publicPem);
        Console.WriteLine(publicPem);
    }

    /// <summary>The file GenerateKeys writes the public key to: "vendor.pem" gives "vendor.pub.pem".</summary>
    public static string PublicKeyPath(string privateKeyPath) => Path.ChangeExtension(privateKeyPath, ".pub.pem");

    /// <summary>
    /// Issues a token bound to the product and device of a request code. requestPath is the file
    /// --license-request wrote, or the request code itself. Without outPath the token is printed.
    /// </summary>
    public static void IssueToken(string? keyPath, string? requestPath, string reason, string? outPath)
    {
        if (string.IsNullOrWhiteSpace(keyPath) || string.IsNullOrWhiteSpace(requestPath))
        {
            Console.Error.WriteLine("usage: --license-issue --key <private.pem> --request <request file or code> [--reason purchase] [--out token.txt]");
            return;
        }

        var requestText = File.Exists(requestPath) ? File.ReadAllText(requestPath) : requestPath;
        LicenseRequestPayload? request;
        try
        {
            request = JsonSerializer.Deserialize<LicenseRequestPayload>(Base64Url.DecodeFromChars(requestText.Trim()));
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            request = null;
        }

        if (request is null || request.Version != LicenseService.FormatVersion || string.IsNullOrEmpty(request.Device))
        {
            Console.Error.WriteLine("申請コードを読み取れません。");
            return;
        }

        using var key = LoadPrivateKey(keyPath);
        var licenseId = "LIC-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
        var token = Sign(key, new LicenseTokenPayload(LicenseService.FormatVersion, licenseId, request.Product,
            request.Device, reason, DateTimeOffset.UtcNow, null));
        if (string.IsNullOrWhiteSpace(outPath))
        {
            Console.WriteLine(token);
            return;
        }

        WriteText(outPath, token + "\n");
        Console.WriteLine($"{licenseId} を発行しました: {Path.GetFullPath(outPath)}");
    }

    /// <summary>
    /// Issues count serial keys for any machine, ids "{prefix}-{yyyyMMddHHmmss}-{n:D4}", written as
    /// CSV lines "licenseId,token" after a header. A count of zero or less writes the header only.
    /// </summary>
    public static void GenerateBatch(string? keyPath, int count, string? outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(keyPath) || string.IsNullOrWhiteSpace(outPath))
        {
            Console.Error.WriteLine("usage: --license-batch --key <private.pem> --out keys.csv [--count 100] [--prefix KMP]");
            return;
        }

        using var key = LoadPrivateKey(keyPath);
        var issuedAt = DateTimeOffset.UtcNow;
        var stamp = issuedAt.ToLocalTime().ToString("yyyyMMddHHmmss");
        var lines = new List<string> { "licenseId,token" };
        for (var n = 1; n <= count; n++)
        {
            var licenseId = $"{prefix}-{stamp}-{n:D4}";
            lines.Add(licenseId + "," + Sign(key, new LicenseTokenPayload(LicenseService.FormatVersion, licenseId,
                "PRO-LICENSE", null, "batch", issuedAt, null)));
        }

        WriteText(outPath, string.Join("\n", lines) + "\n");
        Console.WriteLine($"{Math.Max(count, 0)} 件のキーを発行しました: {Path.GetFullPath(outPath)}");
    }

    private static ECDsa LoadPrivateKey(string keyPath)
    {
        var key = ECDsa.Create();
        key.ImportFromPem(File.ReadAllText(keyPath));
        return key;
    }

    private static string Sign(ECDsa key, LicenseTokenPayload payload)
    {
        var body = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(payload));
        var signature = key.SignData(Encoding.ASCII.GetBytes(body), HashAlgorithmName.SHA256);
        return body + "." + Base64Url.EncodeToString(signature);
    }

    private static void WriteText(string path, string text)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        File.WriteAllText(path, text);
    }
}
