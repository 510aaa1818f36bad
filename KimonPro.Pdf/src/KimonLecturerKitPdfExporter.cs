/*
 * Builds one PDF from a single request, in two halves: a student worksheet followed by a lecturer
 * answer edition. Export checks the request, builds one rendering context and passes it with the
 * request to each private Add method. Each Add method appends its own page to the same document
 * container, so the page order in the PDF follows the call order inside Document.Create.
 * BizPdf.Save writes the file and returns its path, byte count and page count, and these go into
 * the returned result and its message.
 */
using FortuneKit.Pdf;
using KimonPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace KimonPro.Pdf;

/// <summary>奇門遁甲の講師キットを PDF 化する。受講生用ワークシートと講師用解答編を同一PDF内で完結させる。</summary>
public sealed class KimonLecturerKitPdfExporter : ILecturerKitPdfExporter
{
    /// <summary>
    /// Printed in a muted colour at the bottom of both cover pages.
    /// </summary>
    private const string UsageNote = "※ 本教材は受講生への配布可。教材そのものの転売はご遠慮ください。";

    /// <summary>
    /// Throws ArgumentException when the output directory is blank or there are no steps. Empty Faq
    /// or Quiz lists are allowed; their pages are just left out.
    /// </summary>
    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.Steps.Count == 0)
        {
            throw new ArgumentException("Steps are required.", nameof(request));
        }

        var ctx = KimonToolPdf.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        // Any level other than Intermediate, Beginner included, gets 初級. The same label appears in
        // the file name, on the cover and in the result message.
        var levelLabel = request.Level == LecturerKitLevel.Intermediate ? "中級" : "初級";
        // This is the number of blanks students must fill, for example 4 when 4 of 10 steps are
        // masked. It is computed once and reused on both covers and in the result.
        var maskedCount = request.Steps.Count(s => s.IsMasked);

        var document = Document.Create(container =>
        {
            // 前半: 受講生用ワークシート
            AddCover(container, ctx, request, levelLabel, maskedCount, isAnswerHalf: false);
            AddSteps(container, ctx, request, reveal: false);
            AddQuiz(container, ctx, request, reveal: false);
            // 後半: 講師用解答編
            AddCover(container, ctx, request, levelLabel, maskedCount, isAnswerHalf: true);
            AddSteps(container, ctx, request, reveal: true);
            // The glossary Q&A goes only into the answer half, between the revealed steps and the
            // quiz answers.
            AddFaq(container, ctx, request);
            AddQuiz(container, ctx, request, reveal: true);
        });

        // The file name joins the material label, the chart moment to the minute (yyyyMMdd_HHmm),
        // the level label and BizPdf.Stamp.
        var (path, bytes, pages) = BizPdf.Save(
            document,
            request.OutputDirectory,
            $"{request.MaterialLabel}_{request.Moment:yyyyMMdd_HHmm}_{levelLabel}_{BizPdf.Stamp}_講師キット.pdf");
        return new LecturerKitPdfResult(
            path,
            bytes,
            pages,
            maskedCount,
            DateTimeOffset.Now,
            $"講師キットPDF（{levelLabel}・穴埋め{maskedCount}箇所・{pages}頁）を作成しました。");
    }

    /// <summary>
    /// Adds one cover page. isAnswerHalf switches the subtitle, removes the student name and date
    /// lines, and swaps the instruction note.
    /// </summary>
    private static void AddCover(
        IDocumentContainer container, PdfReportContext ctx, LecturerKitPdfRequest request,
        string levelLabel, int maskedCount, bool isAnswerHalf)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "奇門遁甲　講師キット", isAnswerHalf ? "解答編（講師用）" : "ワークシート（受講生用）");
                column.Item().PaddingTop(20).Element(e => BizPdf.KeyValueTable(e, ctx,
                [
                    ("教材ラベル", request.MaterialLabel),
                    ("題材の盤", $"{request.Moment:yyyy年M月d日 H時mm分}"),
                    ("穴埋めレベル", levelLabel + (request.Level == LecturerKitLevel.Beginner
                        ? "（局数・値符・値使・直符の起点を伏せる）" : "（全手順の結論を伏せる）")),
                    ("穴埋め箇所数", $"{maskedCount}箇所"),
                    ("作成日", $"{DateTime.Now:yyyy年M月d日}")
                ]));
                // Students write in the name and attendance-date blanks, so these appear only on
                // the worksheet cover.
                if (!isAnswerHalf)
                {
                    column.Item().PaddingTop(28).Text("氏名　＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿").FontSize(11);
                    column.Item().PaddingTop(10).Text("受講日　　　　年　　月　　日").FontSize(11);
                }

                column.Item().PaddingTop(30).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Text(isAnswerHalf
                        ? "この解答編は講師の採点用です。受講生にお渡しの際は、答え合わせの段階でご利用ください。"
                        : "各手順の「結論」の空欄（＿）を、根拠・導出のヒントを参考に埋めてください。空欄以外の内容は手がかりとしてそのまま使えます。")
                    .FontSize(9.6f).LineHeight(1.6f);
                column.Item().PaddingTop(16).Text(UsageNote).FontSize(8.6f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Each call opens one page container; QuestPDF flows the steps onto more pages as needed.
    /// ShowEntire keeps each step block whole by moving it to the next page when it does not fit.
    /// </summary>
    private static void AddSteps(IDocumentContainer container, PdfReportContext ctx, LecturerKitPdfRequest request, bool reveal)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "作盤の根拠　穴埋めワークシート",
                    (reveal ? "解答つき。" : "") + "手順ごとに、根拠（なぜ）・導出（実際の手順）を確認し、結論の空欄を埋めてください");
                foreach (var step in request.Steps)
                {
                    // Only masked steps are blanked, and only in the worksheet half. Unmasked
                    // results always print, so students can use them as clues.
                    var showBlank = step.IsMasked && !reveal;
                    column.Item().PaddingTop(10).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"手順{step.No}．{step.Title}").FontSize(11.2f).SemiBold().FontColor(p.Navy);
                        block.Item().PaddingTop(3).Text($"根拠　{step.Rule}").FontSize(9.2f).LineHeight(1.5f).FontColor(p.SubInk);
                        block.Item().PaddingTop(3).Background(p.Washi).Padding(6).Text($"導出　{step.Derivation}")
                            .FontSize(9).LineHeight(1.45f).FontColor(p.Ink);
                        block.Item().PaddingTop(3).Text($"結論　{(showBlank ? "　＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿　" : step.Result)}")
                            .FontSize(9.4f).LineHeight(1.5f).SemiBold().FontColor(step.IsMasked && reveal ? p.Enji : p.Ink);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Adds no page when Faq is empty. Export calls this only for the answer half.
    /// </summary>
    private static void AddFaq(IDocumentContainer container, PdfReportContext ctx, LecturerKitPdfRequest request)
    {
        if (request.Faq.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "用語Q&A（参考資料）", $"{request.Faq.Count}問　受講生からの質問対応にそのままご活用いただけます");
                foreach (var faq in request.Faq)
                {
                    column.Item().PaddingTop(9).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"Q．{faq.Question}").FontSize(10.2f).SemiBold().FontColor(p.Navy);
                        block.Item().PaddingTop(3).Text($"A．{faq.Answer}").FontSize(9.2f).LineHeight(1.5f).FontColor(p.Ink);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Export calls this for both halves. With an empty quiz, neither half gets a quiz page.
    /// </summary>
    private static void AddQuiz(IDocumentContainer container, PdfReportContext ctx, LecturerKitPdfRequest request, bool reveal)
    {
        if (request.Quiz.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, reveal ? "練習問題　解答" : "練習問題", $"{request.Quiz.Count}問　4択形式");
                foreach (var q in request.Quiz)
                {
                    column.Item().PaddingTop(11).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"問{q.No}．{q.Question}").FontSize(10.4f).SemiBold().FontColor(p.Navy);
                        foreach (var choice in q.Choices)
                        {
                            // In the worksheet every choice looks the same. Only the answer half
                            // marks the correct choice with an arrow and Enji colour.
                            var correct = reveal && choice.IsCorrect;
                            block.Item().PaddingTop(2).PaddingLeft(10).Text($"{choice.Label}　{choice.Text}{(correct ? "　←正解" : "")}")
                                .FontSize(9.4f).FontColor(correct ? p.Enji : p.Ink);
                        }

                        // Explanations would give away the answers, so they print only in the
                        // answer half.
                        if (reveal)
                        {
                            block.Item().PaddingTop(4).Text($"解説　{q.Explanation}").FontSize(8.8f).LineHeight(1.5f).FontColor(p.SubInk);
                        }
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
