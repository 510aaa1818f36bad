/*
 * Shows one screen at a time in PageHost, following ShellViewModel.SelectedScreen. A view is taken
 * first from a type named after the screen in KimonPro.Desktop.Views, then from a few shared
 * FortuneKit views, and last from a generated placeholder. Each result is cached per screen, so a
 * view is built once and keeps its state when the user returns.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Views;
using KimonPro.Desktop.Views;
using KimonPro.Presentation.Navigation;
using KimonPro.Presentation.ViewModels;

namespace KimonPro.Desktop;

public partial class MainWindow
{
    private const string ViewsNamespace = "KimonPro.Desktop.Views";
    private readonly ShellViewModel _viewModel;
    /// <summary>
    /// Holds one instance per screen for the window's lifetime. Entries are never removed,
    /// placeholders included, so reflection runs at most once per screen.
    /// </summary>
    private readonly Dictionary<AppScreen, FrameworkElement> _views = new();

    public MainWindow(ShellViewModel viewModel)
    {
        // Must run first, because PageHost, used by ShowScreen below, exists only after the XAML
        // is loaded.
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        // The starting screen is shown directly, since no change event is raised for the value the
        // view model already holds.
        ShowScreen(viewModel.SelectedScreen);
        ShellWindowHelpers.SizeToWorkArea(this);
    }

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a screen switch swaps the content; other property changes are ignored.
        if (e.PropertyName == nameof(ShellViewModel.SelectedScreen))
        {
            ShowScreen(_viewModel.SelectedScreen);
        }
    }

    private void ShowScreen(AppScreen screen) =>
        PageHost.Content = ResolveView(screen);

    private FrameworkElement ResolveView(AppScreen screen)
    {
        if (_views.TryGetValue(screen, out var cached))
        {
            return cached;
        }

        // Order matters: an app view wins over a shared one. A screen such as AiAssistant that has
        // a view in this namespace uses that view, and falls to the FortuneKit one only when
        // reflection returns null.
        var view = TryCreateAppView(screen) ?? TryCreateSharedFortuneKitView(screen) ?? CreatePlaceholder(screen);
        _views[screen] = view;
        return view;
    }

    /// <summary>Views\&lt;画面名&gt;View.xaml（名前空間 KimonPro.Desktop.Views の UserControl）を反射で生成する。無ければ null。</summary>
    private static FrameworkElement? TryCreateAppView(AppScreen screen)
    {
        // Enum names map straight to type names; for example, AppScreen.Dashboard becomes
        // KimonPro.Desktop.Views.DashboardView.
        var typeName = $"{ViewsNamespace}.{screen}View";
        return Instantiate(typeof(MainWindow).Assembly.GetType(typeName, throwOnError: false));
    }

    /// <summary>FortuneKit.Wpf の汎用ビューを兼ねる画面をここで束ねる。</summary>
    private static FrameworkElement? TryCreateSharedFortuneKitView(AppScreen screen) => screen switch
    {
        AppScreen.ManualActivation => new FortuneKit.Wpf.Views.ActivationView(),
        AppScreen.AiAssistant => new FortuneKit.Wpf.Views.AiAssistantView(),
        AppScreen.SocialPost => new FortuneKit.Wpf.Views.SocialPostView(),
        _ => null
    };

    private static FrameworkElement? Instantiate(Type? type)
    {
        // Returns null for a missing type or for a matching name that is not a FrameworkElement.
        if (type is null || !typeof(FrameworkElement).IsAssignableFrom(type))
        {
            return null;
        }

        // CreateInstance needs a public parameterless constructor. Any exception, including one
        // thrown while the view loads its XAML, becomes null, so the caller moves on and may end
        // at the placeholder.
        try
        {
            return (FrameworkElement?)Activator.CreateInstance(type);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>View がまだ無い画面には準備中の案内を表示する。</summary>
    private static FrameworkElement CreatePlaceholder(AppScreen screen) => new Border
    {
        Padding = new Thickness(32),
        Child = new StackPanel
        {
            Children =
            {
                new TextBlock
                {
                    Text = $"画面「{screen}」は準備中です。",
                    FontSize = 18,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 0, 8)
                },
                new TextBlock
                {
                    Text = $"Views\\{screen}View.xaml（名前空間 {ViewsNamespace}）が追加され次第、自動的にこの画面へ切り替わります。",
                    FontSize = 12.5,
                    Foreground = System.Windows.Media.Brushes.Gray,
                    TextWrapping = TextWrapping.Wrap
                }
            }
        }
    };

    /// <summary>ウィンドウの表示内容を PNG に出力する。</summary>
    public void RenderToPng(string outputPath, double height = 920) =>
        ShellWindowHelpers.RenderToPng(this, outputPath, 1600, height);

    /// <summary>表示中の画面が PracticeView ならそのタブを切り替える。</summary>
    public void SelectTab(int index)
    {
        // Only a PracticeView reacts; on any other screen the call does nothing, and the index is
        // passed on unchanged.
        if (PageHost.Content is PracticeView practice)
        {
            practice.SelectTab(index);
        }
    }
}
