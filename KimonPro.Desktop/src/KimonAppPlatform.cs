/*
 * Holds the app's fixed locations and defaults: per-user files under the local application data
 * folder's KimonPro subfolder, note, layout and template stores that move to KIMON_PRO_DATA_DIR
 * when it is set, master CSVs in a resources folder next to the executable, and the encrypted
 * database options. Every path is a computed property, so each read rebuilds it from the current
 * environment and nothing is cached. The database key comes from KIMON_PRO_DB_KEY or, if that is
 * unset, is a random key kept for the user in the local application data folder.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;
using Microsoft.Data.Sqlite;

namespace KimonPro.Desktop;

/// <summary>
/// KimonPro.Desktop の起動構成。保存先パス・マスタ台帳の位置・各種既定値など、製品横断の不変条件を持つ。
/// </summary>
internal static class KimonAppPlatform
{
    /// <summary>製品名。</summary>
    public const string ProductName = "奇門遁甲プロプレミアム鑑定ソフト";

    /// <summary>ライセンス検証用の公開鍵。</summary>
    public const string LicensePublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEiRHRC2C0FgpXQD7NHI56O9lSQO+M\n" +
        "WSi0IihooZn74OyMqCmvGQNGcOLkDhD7I36E3jmGrYDaiYVUlGrwWk/VOg==\n" +
        "-----END PUBLIC KEY-----\n";

    /// <summary>
    /// Every per-user path below is built from this name. Renaming it points those paths at a new,
    /// empty folder, and files saved under the old name are no longer found.
    /// </summary>
    public const string AppDataFolderName = "KimonPro";

    /// <summary>データ置き場は %LOCALAPPDATA%\KimonPro 配下に置く。</summary>
    public static string LocalAppDataRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolderName);

    /// <summary>ライセンストークンの保存先。</summary>
    public static string LicenseTokenPath => Path.Combine(LocalAppDataRoot, "license-premium.token");

    /// <summary>
    /// Always under LocalAppDataRoot; KIMON_PRO_DATA_DIR does not move this file, unlike the note,
    /// layout and template stores.
    /// </summary>
    public static string AppStatePath => Path.Combine(LocalAppDataRoot, "app-state.json");

    /// <summary>
    /// Like the app state, the profile ignores KIMON_PRO_DATA_DIR.
    /// </summary>
    public static string PractitionerProfilePath => Path.Combine(LocalAppDataRoot, "practitioner-profile.json");

    /// <summary>コックピットの来場者カードメモ保存先（JSON・顧客IDキー）。</summary>
    public static string CockpitNoteStorePath => Path.Combine(DataRootOverrideOrDefault(), "cockpit-notes.json");

    /// <summary>鑑定書レイアウトの保存先。</summary>
    public static string ReportLayoutPath => Path.Combine(DataRootOverrideOrDefault(), "report-layout.json");

    /// <summary>運用メールテンプレートの保存先。</summary>
    public static string MailTemplatesPath => Path.Combine(DataRootOverrideOrDefault(), "mail-templates.json");

    /// <summary>
    /// Returns the trimmed KIMON_PRO_DATA_DIR value when it has any non-space text, else
    /// LocalAppDataRoot. For example, "  D:\Kimon  " gives "D:\Kimon", while an empty or all-space
    /// value falls back; nothing here creates the folder.
    /// </summary>
    private static string DataRootOverrideOrDefault()
    {
        var overrideRoot = Environment.GetEnvironmentVariable("KIMON_PRO_DATA_DIR");
        return string.IsNullOrWhiteSpace(overrideRoot) ? LocalAppDataRoot : overrideRoot.Trim();
    }

    /// <summary>マスタ台帳等の置き場（実行ファイルと同じ場所の resources フォルダ）。</summary>
    private static string ResourcesRoot => Path.Combine(AppContext.BaseDirectory, "resources");

    /// <summary>二十四節気のマスタ台帳（1900-2100 JST）。</summary>
    public static string SolarTerm24CsvPath => Path.Combine(ResourcesRoot, "masters", "solar_terms_24_jst_1900_2100.csv");

    /// <summary>72局の起局マスタ。</summary>
    public static string KyokusuCsvPath => Path.Combine(ResourcesRoot, "kimon", "m_kyokusu_72.csv");

    /// <summary>旬のマスタ。</summary>
    public static string XunCsvPath => Path.Combine(ResourcesRoot, "kimon", "m_jun.csv");

    /// <summary>十干剋応のマスタ。</summary>
    public static string JikkanKokuoCsvPath => Path.Combine(ResourcesRoot, "kimon", "m_jikkan_kokuo.csv");

    /// <summary>方位吉凶ポイントのマスタ。</summary>
    public static string HoiScoreCsvPath => Path.Combine(ResourcesRoot, "kimon", "m_hoi_score.csv");

    /// <summary>用神のマスタ。</summary>
    public static string YojinCsvPath => Path.Combine(ResourcesRoot, "kimon", "m_yojin.csv");

    /// <summary>格局のマスタ。</summary>
    public static string KakkyokuCsvPath => Path.Combine(ResourcesRoot, "kimon", "m_kakkyoku.csv");

    /// <summary>
    /// 暗号化データベースの接続オプション。鍵は環境変数から受け取り、無ければユーザーごとの乱数鍵を使う。
    /// </summary>
    public static SqliteDataOptions CreateDataOptions()
    {
        // Reads the same variable as DataRootOverrideOrDefault but with a different default. When
        // it is unset, the database goes into a Data subfolder of LocalAppDataRoot; when it is
        // set, the database sits directly in the override folder beside the JSON stores.
        var dataRoot = Environment.GetEnvironmentVariable("KIMON_PRO_DATA_DIR");
        var baseDir = string.IsNullOrWhiteSpace(dataRoot)
            ? Path.Combine(LocalAppDataRoot, "Data")
            : dataRoot.Trim();

        // The file name is fixed, so an existing database is found again only under this exact
        // name.
        var databasePath = Path.Combine(baseDir, "kimon-pro.db");
        // 鍵はコードに埋めず外部から渡す運用 — 未提供時はユーザーごとに作った乱数鍵を使う。
        var envKey = Environment.GetEnvironmentVariable("KIMON_PRO_DB_KEY");
        // A non-blank KIMON_PRO_DB_KEY, trimmed, takes priority. Otherwise the user's own key is
        // used, so a database written under one user gets a different key under another.
        var passphraseOrKey = string.IsNullOrWhiteSpace(envKey) ? LocalDatabaseKey(databasePath) : envKey.Trim();
        return new SqliteDataOptions(databasePath, passphraseOrKey);
    }

    /// <summary>
    /// Returns the user's database key as 64 uppercase hex characters: 32 random bytes made on first
    /// use and kept in LocalAppDataRoot, protected for the Windows user. A database still under the
    /// key derived from the user and machine names (written by an earlier version) is re-keyed to
    /// it; one under any other key fails that step and is left as it is.
    /// </summary>
    private static string LocalDatabaseKey(string databasePath)
    {
        var keyPath = Path.Combine(LocalAppDataRoot, "database.key");
        if (!File.Exists(keyPath))
        {
            var fresh = RandomNumberGenerator.GetBytes(32);
            Directory.CreateDirectory(LocalAppDataRoot);
            File.WriteAllBytes(keyPath, OperatingSystem.IsWindows() ? ProtectedData.Protect(fresh, null, DataProtectionScope.CurrentUser) : fresh);
        }

        var stored = File.ReadAllBytes(keyPath);
        var key = Convert.ToHexString(OperatingSystem.IsWindows() ? ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser) : stored);
        if (File.Exists(databasePath))
        {
            try
            {
                using var connection = new SqliteConnectionFactory(new SqliteDataOptions(databasePath, DeriveLocalDevelopmentKey())).OpenAsync().GetAwaiter().GetResult();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT quote($key);";
                command.Parameters.AddWithValue("$key", key);
                command.CommandText = "PRAGMA rekey = " + (string)command.ExecuteScalar()! + ";";
                command.ExecuteNonQuery();
            }
            catch (SqliteException)
            {
                // Not under the derived key: re-keyed already, or written under another key.
            }
        }

        return key;
    }

    /// <summary>
    /// Builds the seed "user|machine|KimonPro", hashes its UTF-8 bytes with SHA-256 and returns the
    /// 32-byte digest as 64 uppercase hex characters. The same names always give the same key, so
    /// it serves only to open a database written by an earlier version.
    /// </summary>
    private static string DeriveLocalDevelopmentKey()
    {
        var seed = $"{Environment.UserName}|{Environment.MachineName}|{nameof(KimonPro)}";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
    }

    /// <summary>ローカル AI の接続設定。</summary>
    public static LocalAiOptions LocalAi { get; }
        = new(
            ProductName: "KimonPro",
            DisableEnvName: "KIMON_PRO_DISABLE_LLM",
            PreferredModelEnvName: "KIMON_PRO_LLM_MODEL");

    /// <summary>鑑定者プロフィールの初期値。</summary>
    public static PractitionerProfile DefaultProfile { get; } = new(
        BusinessName: "奇門遁甲プロ鑑定",
        ProfessionalName: "",
        HeaderLine: "",
        Accent: "#1F2A30",
        MarkText: "遁",
        "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    /// <summary>バックアップ形式の固定語（鑑定記録の持ち出し／取り込み）。</summary>
    public static BackupFormatOptions BackupFormat { get; } = new(
        Magic: "KIMON_BACKUP_V1",
        ProductLabel: "KimonProBackup",
        RecordLabel: "kimon-pro");

    /// <summary>鑑定文を整える AI 向けの指示文。</summary>
    public const string PolisherSystemPrompt =
        "あなたは奇門遁甲の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。" +
        "局数・陽遁・陰遁・値符・値使・九星・八門・八神・十干剋応・格局・門迫・撃刑・入墓・空亡などの占い専門用語は意味を解釈し直さず、そのままの表記で残すこと。" +
        "新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。" +
        "セクション見出し【...】と文章の構成はそのまま保つこと。" +
        "出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。";

    /// <summary>AI を使わずに整えた鑑定文の末尾に付ける一文。</summary>
    public const string OfflinePolisherTrailer = "本鑑定は奇門遁甲上の傾向整理としてお読みください。";

    /// <summary>軽量AIが利用できないときの案内文言。</summary>
    public const string ChatUnavailableGuidance =
        "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、占いの用語は「流派-マスタ」→「用語辞典」をご覧ください。";
}
