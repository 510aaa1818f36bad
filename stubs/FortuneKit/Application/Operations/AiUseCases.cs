// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

/// <summary>整えた鑑定文と、どの方法で整えたかを伝える一文。</summary>
public sealed record PolishedText(string Text, string Mode);

/// <summary>鑑定文を読みやすく整える。AIが使えないときは定型の整形で返す。</summary>
public sealed class PolishReadingTextUseCase(ILocalTextPolisher polisher)
{
    public async Task<PolishedText> ExecuteAsync(string source, CancellationToken cancellationToken = default)
    {
        var outcome = await polisher.PolishAsync(source, cancellationToken).ConfigureAwait(false);
        var mode = outcome.UsedAi
            ? "AIで鑑定文を整えました。内容をご確認ください。"
            : "AIを利用できないため、空白・句読点・文末を定型で整えました（内容は変えていません）。";
        return new PolishedText(outcome.Text, mode);
    }
}

/// <summary>アシスタントへの質問に答える。</summary>
public sealed class AskAiAssistantUseCase(ILocalAiChat chat)
{
    public Task<string> ExecuteAsync(string question, string systemPrompt, CancellationToken cancellationToken = default) =>
        chat.AskAsync(systemPrompt, question, cancellationToken);
}

/// <summary>SNS投稿の下書きを作る。</summary>
public sealed class GenerateSocialPostUseCase(ISocialPostGenerator generator)
{
    public Task<SocialPostDraft> ExecuteAsync(SocialPostInput input, CancellationToken cancellationToken = default) =>
        generator.GenerateAsync(input, cancellationToken);
}
