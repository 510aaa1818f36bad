/*
 * Builds a detached WPF element tree for one social card at the requested pixel size and returns
 * it for rendering. Build makes a two-row grid: a Viewbox holding the title, headline,
 * subheadline, key/value rows, body and footnote, and an auto-height brand footer below it. Most
 * font sizes and margins are fractions of the width or height, so the same content scales between
 * square and tall cards. ThemeColors supplies the brushes that every part uses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FortuneKit.Application.Operations;
using KimonPro.Application.Operations;

namespace KimonPro.Desktop.Rendering;

public static class SnsCardElementBuilder
{
    public static FrameworkElement Build(SnsCardContent content, SnsCardTemplateKind template, SnsCardColorThemeKind theme, PractitionerProfile profile, double width, double height)
    {
        var (bg, fg, muted, accent) = ThemeColors(theme, profile);
        var pad = width * 0.07;
        var root = new Grid { Width = width, Height = height, Background = bg, ClipToBounds = true };
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Padding is 7% of the width, so a 1080-wide card gets 75.6 units on each side and a 928.8-wide
        // stack. Fixing the stack width makes text wrap within the content area before the Viewbox scales
        // it.
        var contentWidth = width - pad * 2;
        var stack = new StackPanel { Width = contentWidth, VerticalAlignment = VerticalAlignment.Center };
        // Only TodayHoi in its week form, with exactly seven rows and a title starting with the fixed
        // prefix, counts as the seven-day layout, which gets a smaller headline.
        bool isWeeklySevenDays = template == SnsCardTemplateKind.TodayHoi && content.Rows.Count == 7 && content.Title.StartsWith("今週", StringComparison.Ordinal);
        stack.Children.Add(Text(content.Title, width * 0.044, muted, TextAlignment.Center, bold: true));
        // At width 1080 the headline size is 81 for the seven-day layout, 135 when it is longer than three
        // characters, and about 205 otherwise.
        stack.Children.Add(Text(content.Headline, width * (isWeeklySevenDays ? 0.075 : content.Headline.Length > 3 ? 0.125 : 0.19), fg, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        stack.Children.Add(Text(content.SubHeadline, width * 0.040, accent, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.012, 0, height * 0.03)));
        stack.Children.Add(BuildRows(content, fg, muted, accent, width, height));
        if (!string.IsNullOrWhiteSpace(content.Body)) stack.Children.Add(Text(content.Body, width * 0.034, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        if (!string.IsNullOrWhiteSpace(content.Footnote)) stack.Children.Add(Text(content.Footnote, width * 0.026, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        // DownOnly shrinks overflowing content uniformly to fit above the footer but never enlarges sparse
        // content. The bottom margin is reduced because the footer adds its own spacing.
        var viewbox = new Viewbox { Child = stack, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Margin = new Thickness(pad, pad, pad, pad * 0.4) };
        Grid.SetRow(viewbox, 0);
        root.Children.Add(viewbox);
        var footer = BuildFooter(profile, fg, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);
        return root;
    }

    /// <summary>
    /// Keys and values go in two columns at a 1 : 1.5 ratio, and values wrap and align right.
    /// </summary>
    private static FrameworkElement BuildRows(SnsCardContent content, Brush fg, Brush muted, Brush accent, double width, double height)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
        for (int i = 0; i < content.Rows.Count; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var (key, value) = content.Rows[i];
            var keyText = Text(key, width * 0.036, muted, TextAlignment.Left, margin: new Thickness(0, height * 0.008, 0, height * 0.008));
            var valText = Text(value, width * 0.040, fg, TextAlignment.Right, bold: true, wrap: true, margin: new Thickness(0, height * 0.008, 0, height * 0.008));
            Grid.SetRow(keyText, i); Grid.SetColumn(keyText, 0);
            Grid.SetRow(valText, i); Grid.SetColumn(valText, 1);
            grid.Children.Add(keyText); grid.Children.Add(valText);
            // Every row except the last gets a faint bottom rule across both columns in its own cell.
            if (i < content.Rows.Count - 1)
            {
                var border = new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 0, 0, 1), Opacity = 0.35 };
                Grid.SetRow(border, i); Grid.SetColumnSpan(border, 2);
                grid.Children.Add(border);
            }
        }
        return grid;
    }

    /// <summary>
    /// Ink uses the profile's accent colour as the background, while the other themes use fixed
    /// colours.
    /// </summary>
    private static (Brush bg, Brush fg, Brush muted, Brush accent) ThemeColors(SnsCardColorThemeKind theme, PractitionerProfile profile)
    {
        return theme switch
        {
            SnsCardColorThemeKind.Ink => (Brush(profile.Accent, 31, 42, 48), Brushes.White, Brush(185, 194, 202), Brush(227, 201, 138)),
            SnsCardColorThemeKind.Kinari => (Brush(243, 235, 221), Brush(31, 36, 48), Brush(124, 115, 99), Brush(138, 90, 30)),
            _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128), Brush(31, 78, 92))
        };
    }

    private static SolidColorBrush Brush(byte r, byte g, byte b) => new(Color.FromRgb(r, g, b));

    /// <summary>
    /// Any exception from parsing the hex text, or from casting a null result, falls back to the given
    /// RGB colour.
    /// </summary>
    private static SolidColorBrush Brush(string hex, byte fr, byte fg, byte fb)
    {
        try
        {
            return new((Color)ColorConverter.ConvertFromString(hex)!);
        }
        catch
        {
            return Brush(fr, fg, fb);
        }
    }

    /// <summary>
    /// The footer shows only the brand when the practitioner name is blank, otherwise the brand and
    /// name joined by a full-width space, at a fixed size of 28.
    /// </summary>
    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var stack = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        stack.Children.Add(new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 1, 0, 0), Opacity = .4, Margin = new Thickness(0, 0, 0, 10) });
        string line = string.IsNullOrWhiteSpace(profile.ProfessionalName) ? profile.BusinessName : profile.BusinessName + "　" + profile.ProfessionalName;
        stack.Children.Add(Text(line, 28, fg, TextAlignment.Center, bold: true));
        return stack;
    }

    /// <summary>
    /// Font size is floored at 10.
    /// </summary>
    private static TextBlock Text(string text, double fontSize, Brush foreground, TextAlignment alignment, bool bold = false, bool wrap = false, Thickness? margin = null) => new()
    {
        Text = text,
        FontSize = Math.Max(10, fontSize),
        Foreground = foreground,
        TextAlignment = alignment,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
        TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        Margin = margin ?? new Thickness(0)
    };
}
