/*
 * Appends timestamped lines to a log file in App_Data under the content root, named after
 * CustomFormsDefaults.SystemName, and can delete the file or read it back. The enabled flag given
 * at construction affects only writing.
 */
using Microsoft.AspNetCore.Hosting;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.CustomForms.Logger;

/// <summary>
/// The plug-in's own log file (App_Data under the content root); callers write to it when debug info is on
/// </summary>
public class ZENDATRALogger(bool enabled)
{
    /// <summary>
    /// Static, so all instances share one gate and appends from this process happen one at a time.
    /// </summary>
    private static readonly SemaphoreSlim _lock = new(1, 1);

    public string GetLogFilePath() => Path.Combine(
        EngineContext.Current.Resolve<IWebHostEnvironment>().ContentRootPath, "App_Data", CustomFormsDefaults.SystemName + ".log");

    public async Task LogMessageAsync(string message)
    {
        if (!enabled)
            return;

        var path = GetLogFilePath();
        // Creates App_Data if needed before the first append; this succeeds when the folder
        // already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        await _lock.WaitAsync();
        try
        {
            // Each line starts with the UTC time in the "u" sortable format.
            await File.AppendAllTextAsync(path, $"{DateTime.UtcNow:u} {message}{Environment.NewLine}");
        }
        finally
        {
            _lock.Release();
        }
    }

    public void ClearLogFile()
    {
        var path = GetLogFilePath();
        if (File.Exists(path))
            File.Delete(path);
    }

    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();
        // Returns null, not an empty array, when no file exists yet.
        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }
}
