// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.LocalAi;

/// <summary>ローカル AI の設定（製品名、AI を止める環境変数名、使うモデルを選ぶ環境変数名）。</summary>
public sealed record LocalAiOptions(string ProductName, string DisableEnvName, string PreferredModelEnvName);

/// <summary>
/// ローカルのモデルサーバー（llama-server）の代わり。この環境にはサーバーもモデルも無いので、
/// 常に「利用できない」と答え、プロセスの起動・ダウンロード・通信は一切しない。
/// AI を使う各サービスは、これを見てアプリから渡されたオフラインの処理で答える。
/// </summary>
public sealed class LlamaServerHost
{
    public LlamaServerHost(LocalAiOptions options)
    {
    }

    public bool IsAvailable() => false;
}

/// <summary>整えた文と、AI を使ったかどうか。</summary>
public sealed record PolishOutcome(string Text, bool UsedAi);

/// <summary>鑑定文を整える。</summary>
public interface ILocalTextPolisher
{
    Task<PolishOutcome> PolishAsync(string text, CancellationToken cancellationToken = default);
}

/// <summary>アシスタントへの質問に答える。</summary>
public interface ILocalAiChat
{
    Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default);
}

/// <summary>投稿の材料（盤の要約、ハッシュタグの種、決して載せない語）。要約が null なら鑑定前。</summary>
public sealed record SocialPostInput(string? TopicSummary, IReadOnlyList<string> HashtagSeeds, IReadOnlyList<string> ForbiddenTerms);

/// <summary>投稿の下書きと、AI を使ったかどうか。</summary>
public sealed record SocialPostDraft(string Text, bool UsedAi);

/// <summary>SNS 投稿の下書きを作る。</summary>
public interface ISocialPostGenerator
{
    Task<SocialPostDraft> GenerateAsync(SocialPostInput input, CancellationToken cancellationToken = default);
}

/// <summary>モデルサーバーが使えれば AI で整え、使えなければオフラインの整形で返す。</summary>
public sealed class LlamaServerTextPolisher : ILocalTextPolisher
{
    private readonly OfflineTextPolisher _fallback;

    public LlamaServerTextPolisher(LlamaServerHost host, string systemPrompt, OfflineTextPolisher fallback)
    {
        _fallback = fallback;
    }

    // この置き換えのホストは常に利用不可（host.IsAvailable() は false）なので、AI の経路は無く、オフラインの整形が答える。
    public Task<PolishOutcome> PolishAsync(string text, CancellationToken cancellationToken = default) =>
        _fallback.PolishAsync(text, cancellationToken);
}

/// <summary>モデルサーバーが使えなければ、決まった案内文で答える。</summary>
public sealed class LocalAiChatService : ILocalAiChat
{
    private readonly string _unavailableReply;

    public LocalAiChatService(LlamaServerHost host, string unavailableReply)
    {
        _unavailableReply = unavailableReply;
    }

    // この置き換えのホストは常に利用不可なので、案内文が答えになる。
    public Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default) =>
        Task.FromResult(_unavailableReply);
}

/// <summary>モデルサーバーが使えなければ、オフラインの定型で下書きを作る。</summary>
public sealed class LlamaServerSocialPostGenerator : ISocialPostGenerator
{
    private readonly OfflineSocialPostComposer _fallback;

    public LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer fallback)
    {
        _fallback = fallback;
    }

    // この置き換えのホストは常に利用不可なので、オフラインの定型が答える。
    public Task<SocialPostDraft> GenerateAsync(SocialPostInput input, CancellationToken cancellationToken = default) =>
        _fallback.GenerateAsync(input, cancellationToken);
}
