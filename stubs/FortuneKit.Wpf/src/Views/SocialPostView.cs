/*
 * Stand-in replacing the maker's unavailable WPF framework: the shared social post draft screen.
 * The button (GenerateSocialPostCommand) drafts a post from the current reading; the draft
 * (SocialPostText) stays editable for copying.
 */
using System.Windows;
using System.Windows.Controls;
using static FortuneKit.Wpf.Views.SharedViewLayout;

namespace FortuneKit.Wpf.Views;

public class SocialPostView : UserControl
{
    public SocialPostView()
    {
        var draft = Input("SocialPostText", multiLine: true);
        draft.MinHeight = 240;
        Content = new StackPanel
        {
            Margin = new Thickness(16),
            MaxWidth = 720,
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                new TextBlock { Text = "表示中の鑑定をもとに、SNS投稿の下書きを作ります。", Margin = new Thickness(0, 0, 0, 8) },
                Command("下書きを作成", "GenerateSocialPostCommand"),
                draft,
                Label("StatusMessage")
            }
        };
    }
}
