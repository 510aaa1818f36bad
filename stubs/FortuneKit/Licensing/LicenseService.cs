// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FortuneKit.Licensing;

/// <summary>
/// 手動認証の申請コードの中身。
/// 申請コード = base64url(UTF-8 JSON)。JSON は {"v":1,"product":製品コード,"device":端末ハッシュ,"requestedAt":ISO-8601}。
/// 端末ハッシュ = SHA-256(UTF-8 の端末識別文字列 "マシン名|ユーザー名") の小文字 16 進 64 文字。
/// </summary>
public sealed record LicenseRequestPayload(
    [property: JsonPropertyName("v")] int Version,
    [property: JsonPropertyName("product")] string Product,
    [property: JsonPropertyName("device")] string Device,
    [property: JsonPropertyName("requestedAt")] DateTimeOffset RequestedAt);

/// <summary>
/// ライセンストークンの中身（署名される部分）。
///
/// トークン = base64url(ペイロードの UTF-8 JSON) + "." + base64url(署名)
///   署名: ECDSA P-256 / SHA-256。署名対象は 1 つ目の部分（base64url 文字列）の ASCII バイト列。
///         署名値は IEEE P1363 形式（r‖s、64 バイト。.NET の ECDsa.SignData(data, HashAlgorithmName.SHA256) の既定）。
///   base64url: RFC 4648 §5、末尾の "=" なし。
///   ペイロード JSON:
///     {"v":1,                      形式の版（1 のみ受け付ける）
///      "licenseId":"…",            発行ごとの識別子（一括発行では "{接頭辞}-…" の通し番号）
///      "product":"PRO-LICENSE",    製品コード（申請コードの product をそのまま写す）
///      "device":"…" または null,   申請コードの device（端末ハッシュ）。null は端末を問わないシリアルキー（一括発行用）
///      "reason":"purchase",        発行理由
///      "issuedAt":"ISO-8601",
///      "expiresAt":"ISO-8601" または null}  期限なしは null
/// 検証側は、埋め込みの公開鍵で署名を確かめ、v=1、device が null かこの端末のハッシュと一致、期限内であることを求める。
/// 発行側（秘密鍵を持つ販売元の道具）は同じ形で作る。
/// </summary>
public sealed record LicenseTokenPayload(
    [property: JsonPropertyName("v")] int Version,
    [property: JsonPropertyName("licenseId")] string LicenseId,
    [property: JsonPropertyName("product")] string Product,
    [property: JsonPropertyName("device")] string? Device,
    [property: JsonPropertyName("reason")] string Reason,
    [property: JsonPropertyName("issuedAt")] DateTimeOffset IssuedAt,
    [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt);

/// <summary>端末の識別と、申請コード・トークンの符号化と署名検証。</summary>
public interface ILicenseService
{
    /// <summary>この端末の識別文字列（"マシン名|ユーザー名"）。</summary>
    string CurrentDeviceFingerprint();

    /// <summary>識別文字列の SHA-256（小文字 16 進）。</summary>
    string HashDevice(string deviceFingerprint);

    string EncodeRequest(LicenseRequestPayload request);

    /// <summary>署名が公開鍵で確かめられればペイロードを返す。そうでなければ null と理由。</summary>
    LicenseTokenPayload? VerifyToken(string token, ECDsa publicKey, out string failure);
}

/// <inheritdoc cref="ILicenseService"/>
public sealed class LicenseService : ILicenseService
{
    public const int FormatVersion = 1;

    public string CurrentDeviceFingerprint() => Environment.MachineName + "|" + Environment.UserName;

    public string HashDevice(string deviceFingerprint) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(deviceFingerprint)));

    public string EncodeRequest(LicenseRequestPayload request) =>
        Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(request));

    public LicenseTokenPayload? VerifyToken(string token, ECDsa publicKey, out string failure)
    {
        var parts = token.Trim().Split('.');
        if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
        {
            failure = "ライセンスキーの形式が正しくありません。";
            return null;
        }

        byte[] payloadBytes, signature;
        try
        {
            payloadBytes = Base64Url.DecodeFromChars(parts[0]);
            signature = Base64Url.DecodeFromChars(parts[1]);
        }
        catch (FormatException)
        {
            failure = "ライセンスキーの形式が正しくありません。";
            return null;
        }

        if (!publicKey.VerifyData(Encoding.ASCII.GetBytes(parts[0]), signature, HashAlgorithmName.SHA256))
        {
            failure = "ライセンスキーの署名を確認できません（この製品用のキーではありません）。";
            return null;
        }

        LicenseTokenPayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<LicenseTokenPayload>(payloadBytes);
        }
        catch (JsonException)
        {
            payload = null;
        }

        if (payload is null || payload.Version != FormatVersion)
        {
            failure = "ライセンスキーの内容を読み取れません。";
            return null;
        }

        failure = "";
        return payload;
    }
}
