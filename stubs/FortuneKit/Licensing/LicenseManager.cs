// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Security.Cryptography;

namespace FortuneKit.Licensing;

/// <summary>ライセンスの状態と、利用者に見せる説明。</summary>
public sealed record LicenseStatus(bool IsActivated, string Detail);

/// <summary>販売元へ送る申請コード。</summary>
public sealed record ManualActivationRequest(string RequestCode);

/// <summary>認証の結果と、利用者に見せる説明。</summary>
public sealed record ActivationResult(bool IsActivated, string Detail);

/// <summary>認証状態の管理（トークンの検証と保存、申請コードの作成）。</summary>
public interface ILicenseManager
{
    LicenseStatus GetStatus();

    ActivationResult Activate(string keyOrToken);

    ManualActivationRequest CreateRequest(string productCode, string deviceFingerprint);
}

/// <summary>
/// 埋め込みの ECDSA P-256 公開鍵でトークンを検証し、受け入れたトークンを tokenPath に保存する。
/// 形式は <see cref="LicenseTokenPayload"/> の説明のとおり。保存済みトークンが無い・無効なときは未認証（体験版）として扱い、例外にはしない。
/// </summary>
public sealed class LicenseManager : ILicenseManager, IDisposable
{
    private readonly ILicenseService _service;
    private readonly ECDsa _publicKey;
    private readonly string _tokenPath;

    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath)
    {
        _service = service;
        _tokenPath = tokenPath;
        _publicKey = ECDsa.Create();
        _publicKey.ImportFromPem(publicKeyPem);
        if (_publicKey.KeySize != 256)
        {
            throw new ArgumentException("ライセンス検証鍵は ECDSA P-256 の公開鍵である必要があります。", nameof(publicKeyPem));
        }
    }

    public LicenseStatus GetStatus()
    {
        string token;
        try
        {
            if (!File.Exists(_tokenPath))
            {
                return new LicenseStatus(false, "ライセンス未認証（体験版）です。");
            }

            token = File.ReadAllText(_tokenPath).Trim();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new LicenseStatus(false, "ライセンス情報を読み込めません: " + ex.Message);
        }

        var payload = Check(token, out var failure);
        return payload is null
            ? new LicenseStatus(false, "保存されたライセンスは無効です: " + failure)
            : new LicenseStatus(true, $"ライセンス認証済みです（ID: {payload.LicenseId}）。");
    }

    public ActivationResult Activate(string keyOrToken)
    {
        var text = (keyOrToken ?? "").Trim();
        if (text.Length > 0 && File.Exists(text))
        {
            text = File.ReadAllText(text).Trim();
        }

        if (text.Length == 0)
        {
            return new ActivationResult(false, "ライセンスキーを入力してください。");
        }

        var payload = Check(text, out var failure);
        if (payload is null)
        {
            return new ActivationResult(false, failure);
        }

        var directory = Path.GetDirectoryName(Path.GetFullPath(_tokenPath));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(_tokenPath, text);
        return new ActivationResult(true, $"ライセンスを認証しました（ID: {payload.LicenseId}）。");
    }

    public ManualActivationRequest CreateRequest(string productCode, string deviceFingerprint) =>
        new(_service.EncodeRequest(new LicenseRequestPayload(
            LicenseService.FormatVersion, productCode, _service.HashDevice(deviceFingerprint), DateTimeOffset.UtcNow)));

    public void Dispose() => _publicKey.Dispose();

    /// <summary>署名・端末・期限を確かめる。通らなければ null と理由。</summary>
    private LicenseTokenPayload? Check(string token, out string failure)
    {
        var payload = _service.VerifyToken(token, _publicKey, out failure);
        if (payload is null)
        {
            return null;
        }

        var device = _service.HashDevice(_service.CurrentDeviceFingerprint());
        if (payload.Device is not null && !string.Equals(payload.Device, device, StringComparison.OrdinalIgnoreCase))
        {
            failure = "このライセンスキーは別の端末向けに発行されています。";
            return null;
        }

        if (payload.ExpiresAt is { } expiresAt && expiresAt <= DateTimeOffset.UtcNow)
        {
            failure = $"ライセンスの有効期限（{expiresAt.ToLocalTime():yyyy/MM/dd}）が過ぎています。";
            return null;
        }

        failure = "";
        return payload;
    }
}

/// <summary>手動認証の申請コードを作る。</summary>
public sealed class CreateManualActivationRequestUseCase(ILicenseManager manager)
{
    public ManualActivationRequest Execute(string productCode, string deviceFingerprint) =>
        manager.CreateRequest(productCode, deviceFingerprint);
}

/// <summary>ライセンスキー（トークン本文、またはそれを書いたファイルのパス）で認証する。</summary>
public sealed class ActivateLicenseUseCase(ILicenseManager manager)
{
    public ActivationResult Execute(string keyOrToken) => manager.Activate(keyOrToken);
}

/// <summary>保存済みのライセンスから現在の認証状態を読む。</summary>
public sealed class GetLicenseStatusUseCase(ILicenseManager manager)
{
    public LicenseStatus Execute() => manager.GetStatus();
}
