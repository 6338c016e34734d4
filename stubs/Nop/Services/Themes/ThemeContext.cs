// Stand-in for the host's theme context: the host has one theme.
namespace Nop.Services.Themes;

public interface IThemeContext
{
    Task<string> GetWorkingThemeNameAsync();
}

public class ThemeContext : IThemeContext
{
    public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("Default");
}
