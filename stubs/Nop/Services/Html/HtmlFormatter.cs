// Stand-in for the host's HTML formatter: plain text shown as encoded HTML with line breaks.
using System.Net;

namespace Nop.Services.Html;

public interface IHtmlFormatter
{
    string FormatText(string text);
}

public class HtmlFormatter : IHtmlFormatter
{
    public string FormatText(string text) =>
        string.IsNullOrEmpty(text) ? "" : WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br />");
}
