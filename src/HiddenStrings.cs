namespace MelveVo.Plugin.Misc.CustomForms;

// Hidden strings stay hidden: these stand-ins decode nothing and return the text unchanged.
public static class a
{
    public static string dav(string text, ulong key) => text;
}

public static class StringVault
{
    public static string Get(string text, ulong key) => text;
}
