// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Runtime.InteropServices;
using FortuneKit.Application.Operations;

namespace FortuneKit.Diagnostics;

/// <summary>この PC の状態の写し。</summary>
public sealed record EnvironmentSnapshot(
    string OsDescription,
    string FrameworkDescription,
    int ProcessorCount,
    long TotalMemoryBytes,
    string DataFolder,
    bool DataFolderWritable,
    string? DataFolderError,
    long? FreeDiskBytes,
    IReadOnlyList<string> JapaneseFonts);

/// <summary>この PC の状態を調べる。</summary>
public interface IEnvironmentProbe
{
    EnvironmentSnapshot Capture();
}

/// <summary>
/// 実際にこの PC を調べる: OS と .NET、CPU 数、使えるメモリ量、
/// データ置き場（ローカルアプリデータ\製品名）に書き込めるか、その空き容量、日本語フォントの有無。
/// </summary>
public sealed class SystemEnvironmentProbe(string productName) : IEnvironmentProbe
{
    // PDF の本文に使える明朝系・ゴシック系の日本語フォント（Windows と Linux の代表的なファイル名）。
    private static readonly string[] JapaneseFontFiles =
    [
        "yumin.ttf", "msmincho.ttc", "yugothr.ttc", "meiryo.ttc", "msgothic.ttc",
        "ipaexm.ttf", "ipaexg.ttf", "ipam.ttf", "NotoSerifCJK-Regular.ttc", "NotoSansCJK-Regular.ttc",
    ];

    public EnvironmentSnapshot Capture()
    {
        var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);
        string? error = null;
        try
        {
            Directory.CreateDirectory(dataFolder);
            var probe = Path.Combine(dataFolder, $".write-test-{Guid.NewGuid():N}");
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            error = ex.Message;
        }

        long? free = null;
        try
        {
            free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dataFolder))!).AvailableFreeSpace;
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
        }

        return new EnvironmentSnapshot(
            RuntimeInformation.OSDescription,
            RuntimeInformation.FrameworkDescription,
            Environment.ProcessorCount,
            GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
            dataFolder,
            error is null,
            error,
            free,
            FindJapaneseFonts());
    }

    private static IReadOnlyList<string> FindJapaneseFonts()
    {
        string[] roots =
        [
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts"),
            "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", "/System/Library/Fonts",
        ];
        var wanted = new HashSet<string>(JapaneseFontFiles, StringComparer.OrdinalIgnoreCase);
        var found = new List<string>();
        foreach (var root in roots.Where(r => !string.IsNullOrEmpty(r) && Directory.Exists(r)).Distinct())
        {
            try
            {
                found.AddRange(Directory.EnumerateFiles(root, "*.tt?", SearchOption.AllDirectories)
                    .Where(f => wanted.Contains(Path.GetFileName(f))));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        return found;
    }
}

/// <summary>診断の行（"OK"/"注意" で始まる）と、おすすめの AI 動作。</summary>
public sealed record DiagnosticsReport(IReadOnlyList<string> Lines, string RecommendedAiMode);

/// <summary>PC の状態を診断の行にまとめる。</summary>
public interface IDiagnosticsService
{
    DiagnosticsReport Run();
}

/// <inheritdoc cref="IDiagnosticsService"/>
public sealed class DiagnosticsService(IEnvironmentProbe probe) : IDiagnosticsService
{
    private const long GiB = 1024L * 1024 * 1024;

    public DiagnosticsReport Run()
    {
        var s = probe.Capture();
        var lines = new List<string>
        {
            $"OK　OS: {s.OsDescription}",
            $"OK　実行環境: {s.FrameworkDescription}",
            s.DataFolderWritable
                ? $"OK　データ保存先に書き込めます: {s.DataFolder}"
                : $"注意　データ保存先に書き込めません: {s.DataFolder}（{s.DataFolderError}）",
            s.FreeDiskBytes is not { } free
                ? "注意　ディスクの空き容量を確認できません。"
                : free >= GiB
                    ? $"OK　ディスクの空き容量: {free / (double)GiB:0.0} GB"
                    : $"注意　ディスクの空き容量が少なくなっています: {free / (double)(1024 * 1024):0} MB",
            s.JapaneseFonts.Count > 0
                ? $"OK　日本語フォント: {Path.GetFileName(s.JapaneseFonts[0])} ほか {s.JapaneseFonts.Count} 件"
                : "注意　日本語フォントが見つかりません（PDF の文字が表示されない場合があります）。",
            $"OK　CPU: {s.ProcessorCount} コア / メモリ: {s.TotalMemoryBytes / (double)GiB:0.0} GB",
        };

        var mode = s.TotalMemoryBytes >= 16 * GiB && s.ProcessorCount >= 8
            ? "標準（ローカルAI）"
            : s.TotalMemoryBytes >= 8 * GiB && s.ProcessorCount >= 4
                ? "軽量（ローカルAI・小型モデル）"
                : "オフライン（AIを使わない定型処理）";
        lines.Add($"OK　おすすめのAI動作: {mode}");
        return new DiagnosticsReport(lines, mode);
    }
}

/// <summary>初回起動の診断を行う。Complete で初回診断を済みにする。</summary>
public sealed class RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics, IAppStateStore appState)
{
    public DiagnosticsReport Execute() => diagnostics.Run();

    public void Complete()
    {
        if (!appState.Load().FirstRunDiagnosticsDone)
        {
            appState.Update(s => s with { FirstRunDiagnosticsDone = true });
        }
    }
}
