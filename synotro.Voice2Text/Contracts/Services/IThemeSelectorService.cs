using synotro.Voice2Text.Models;

namespace synotro.Voice2Text.Contracts.Services;

/// <summary>
/// InitializeTheme runs once at startup, in CreateShell.
/// </summary>
public interface IThemeSelectorService
{
    void InitializeTheme();

    void SetTheme(AppTheme theme);

    AppTheme GetCurrentTheme();
}
