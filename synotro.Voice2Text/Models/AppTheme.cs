namespace synotro.Voice2Text.Models;

/// <summary>
/// The member names are used as converter parameters, so renaming one breaks the matching theme
/// binding.
/// </summary>
public enum AppTheme
{
    Default,
    Light,
    Dark
}
