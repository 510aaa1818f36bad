/*
 * Code-behind for the AI assistant screen; it only loads its XAML.
 */
namespace KimonPro.Desktop.Views;

/// <summary>軽量AI利用支援の相談窓口。</summary>
public partial class AiAssistantView
{
    public AiAssistantView()
    {
        InitializeComponent();
    }
}
