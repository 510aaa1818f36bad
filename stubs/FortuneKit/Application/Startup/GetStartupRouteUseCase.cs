// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using FortuneKit.Application.Operations;

namespace FortuneKit.Application.Startup;

/// <summary>起動直後に開く画面。</summary>
public enum StartupRoute
{
    Diagnostics,
    Activation,
    Main,
}

/// <summary>初回診断の済否と認証状態から、最初の画面を決める。</summary>
public sealed class GetStartupRouteUseCase(IAppStateStore appState)
{
    public StartupRoute Execute(bool isActivated, bool allowTrialUsage)
    {
        if (!appState.Load().FirstRunDiagnosticsDone)
        {
            return StartupRoute.Diagnostics;
        }

        return !isActivated && !allowTrialUsage ? StartupRoute.Activation : StartupRoute.Main;
    }
}
