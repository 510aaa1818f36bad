/*
 * Stand-in replacing the maker's unavailable WPF framework: the shared AI assistant screen. The
 * conversation (ChatMessages) fills the page; the question box and the send button
 * (SendChatCommand) sit below it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static FortuneKit.Wpf.Views.SharedViewLayout;

namespace FortuneKit.Wpf.Views;

public class AiAssistantView : UserControl
{
    public AiAssistantView()
    {
        var messages = new ListBox { Margin = new Thickness(0, 0, 0, 8) };
        ScrollViewer.SetHorizontalScrollBarVisibility(messages, ScrollBarVisibility.Disabled);
        messages.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ChatMessages"));
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
        text.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        messages.ItemTemplate = new DataTemplate { VisualTree = text };

        var send = Command("送信", "SendChatCommand");
        var input = Input("ChatInput");
        input.SetBinding(ToolTipProperty, new Binding("AssistantInputPlaceholder"));
        var inputRow = new DockPanel { Children = { send, input } };
        DockPanel.SetDock(send, Dock.Right);

        var intro = Label("AssistantIntroText");
        var page = new DockPanel { Margin = new Thickness(16), Children = { intro, inputRow, messages } };
        DockPanel.SetDock(intro, Dock.Top);
        DockPanel.SetDock(inputRow, Dock.Bottom);
        Content = page;
    }
}
