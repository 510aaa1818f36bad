/*
 * Turns a completed reading into an email draft and a combined PDF, while holding editable
 * greeting, closing and disclaimer templates. SetDocument takes the reading and records who it is
 * for. GenerateDraft condenses the reading's narrative through MailDraftBuilder to the chosen
 * category and length. ExportPdf fills the templates and passes them, with the draft, to the PDF
 * exporter. The expected order is SetDocument, then GenerateDraft, then ExportPdf. Every command
 * first checks for the premium edition, and the templates are read once in the constructor and
 * written back only by SaveTemplates.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Presentation.Navigation;
using FortuneKit.Application.Operations;

namespace KimonPro.Presentation.ViewModels;

/// <summary>メール鑑定パック: 鑑定結果を「届けられる文章」化し、定型文でパッケージ化して、
/// 統合された見栄えのPDFに出す。定型文はここでいつでも編集可能。</summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    private readonly IMailTemplateStore _templateStore;
    private readonly IMailReadingPdfExporter _pdfExporter;
    private readonly IPractitionerProfileStore _profileStore;
    /// <summary>
    /// Null when no reading has been set, or when the edition is not premium; HasChart and every
    /// command depend on it.
    /// </summary>
    private KimonReadingDocument? _document;

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;
    /// <summary>
    /// The selectable draft lengths; the default of 1600 for TargetChars is one of them.
    /// </summary>
    public IReadOnlyList<int> TargetCharOptions { get; } = new[] { 800, 1200, 1600, 2000, 2500, 3000 };

    [ObservableProperty]
    private string _selectedCategoryId = MailDraftBuilder.Categories[0].Id;
    [ObservableProperty]
    private int _targetChars = 1600;
    [ObservableProperty]
    private string _addressee = "";
    [ObservableProperty]
    private string _draftText = "";
    [ObservableProperty]
    private int _charCount;
    [ObservableProperty]
    private string _status = "対象者を選び、鑑定を実行してから「ドラフトを生成」を押してください。";

    // 定型文（設定に保存・いつでも編集可能）
    [ObservableProperty]
    private string _greetingTemplate;
    [ObservableProperty]
    private string _closingTemplate;
    [ObservableProperty]
    private string _disclaimerTemplate;
    [ObservableProperty]
    private string _templateStatus;

    public bool HasChart => _document is not null;

    public MailReadingPackViewModel(IMailTemplateStore templateStore, IMailReadingPdfExporter pdfExporter, IPractitionerProfileStore profileStore)
    {
        _templateStore = templateStore;
        _pdfExporter = pdfExporter;
        _profileStore = profileStore;
        // Templates are read only here, so edits made in the bound fields last only until
        // SaveTemplates persists them.
        var templates = _templateStore.Load();
        _greetingTemplate = templates.Greeting;
        _closingTemplate = templates.Closing;
        _disclaimerTemplate = templates.Disclaimer;
    }

    public void SetDocument(KimonReadingDocument? document)
    {
        // メール鑑定パックはプロプレミアム版ならではの機能であり、他の版では文書を受け取らない。
        _document = AppEdition.IsPremium ? document : null;
        // HasChart is computed from _document, so the change must be raised by hand for bindings
        // to refresh.
        OnPropertyChanged(nameof(HasChart));

        // 対象者（顧客ID＋氏名）が変わったら前のドラフトを必ず消し、別の人宛の文面が残ったまま
        // 出力されるのを防ぐ。
        var identity = _document is null ? "" : (_document.Subject.CustomerId ?? "-") + "|" + _document.Subject.DisplayName;
        if (!string.Equals(_subjectIdentity, identity, System.StringComparison.Ordinal))
        {
            // On the first load, with no earlier subject and no draft, nothing is cleared, so the
            // initial guidance status is kept.
            if (_subjectIdentity.Length > 0 || DraftText.Length > 0)
            {
                DraftText = "";
                CharCount = 0;
                Status = "対象者が切り替わりました。「ドラフトを生成」を押してから出力してください。";
            }
            _subjectIdentity = identity;
        }

        if (_document is null)
        {
            return;
        }
        // The addressee is replaced only if it is blank or still holds the last auto-filled name.
        // For example, auto-filled "A", then edited by the user to "B", stays "B" when the subject
        // changes to "C".
        if (string.IsNullOrWhiteSpace(Addressee) || Addressee == _autoFilledAddressee)
        {
            Addressee = _document.Subject.DisplayName;
            _autoFilledAddressee = _document.Subject.DisplayName;
        }
    }

    // 宛名の自動補完を上書きしたかどうかを判定するための、直近の自動入力値
    private string? _autoFilledAddressee;
    // 対象者（顧客ID＋氏名）。切り替わったら残ったドラフトを破棄するための判定キー。
    private string _subjectIdentity = "";

    [RelayCommand]
    private void GenerateDraft()
    {
        if (!AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        if (_document is null)
        {
            Status = "鑑定実行後にドラフトを生成できます。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        try
        {
            // The full narrative is built from the document and then condensed to TargetChars;
            // WithinBounds selects which status wording is shown.
            var narrative = ShellViewModel.BuildReadingNarrative(_document);
            var result = MailDraftBuilder.Build(narrative, category.Id, TargetChars);
            DraftText = result.Text;
            CharCount = result.CharCount;
            Status = $"「{category.Label}」のドラフトを生成しました（本文 {result.CharCount}字・目標 {TargetChars}字の{(result.WithinBounds ? "±15%の範囲内" : "範囲外（元の鑑定文が短いため）")}・見出し {result.UsedHeadings.Count}件）。";
        }
        catch (System.Exception ex)
        {
            // A failure leaves the previous DraftText and CharCount unchanged.
            Status = $"ドラフトの生成に失敗しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void SaveTemplates()
    {
        if (!AppEdition.IsPremium)
        {
            TemplateStatus = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        _templateStore.Save(new MailTemplateSet(GreetingTemplate, ClosingTemplate, DisclaimerTemplate));
        TemplateStatus = "定型文テンプレートを保存しました。次回以降のドラフト生成から使えます。";
    }

    /// <summary>統合PDFを書き出す。定型文内のプレースホルダは対象者名・カテゴリ名で差し込んでから渡す。</summary>
    [RelayCommand]
    private void ExportPdf()
    {
        if (!AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(DraftText))
        {
            Status = "先に「ドラフトを生成」してください。";
            return;
        }
        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        // A blank addressee falls back to the subject's name, or to "お客様" when there is no
        // document; otherwise it is trimmed.
        var addressee = string.IsNullOrWhiteSpace(Addressee) ? _document?.Subject.DisplayName ?? "お客様" : Addressee.Trim();
        // Replaces every placeholder; a null template becomes empty. For example,
        // "{customerName}様" with addressee "山田" gives "山田様".
        string Fill(string? t) => (t ?? "").Replace("{customerName}", addressee).Replace("{category}", category.Label);

        try
        {
            // 出力先はドキュメントフォルダ配下の KimonPro\Exports\メール鑑定パック。
            var exportFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "KimonPro", "Exports", "メール鑑定パック");
            // The profile is reloaded on each export, so the latest saved profile always goes into
            // the PDF.
            var practitioner = _profileStore.Load();
            var result = _pdfExporter.Export(new MailReadingPdfRequest(
                CustomerName: addressee,
                CategoryLabel: category.Label,
                TargetChars: TargetChars,
                DraftBody: DraftText,
                Greeting: Fill(GreetingTemplate),
                Closing: Fill(ClosingTemplate),
                Disclaimer: Fill(DisclaimerTemplate),
                OutputDirectory: exportFolder,
                Profile: practitioner));
            // When there is no output path, only the exporter's message is shown; otherwise the
            // path follows on a second line.
            Status = string.IsNullOrEmpty(result.OutputPath) ? result.Message : $"{result.Message}\n{result.OutputPath}";
        }
        catch (System.Exception ex)
        {
            Status = $"PDF作成でエラーが発生しました: {ex.Message}";
        }
    }
}
