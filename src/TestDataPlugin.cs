/*
 * Asks a licence server whether the serial number stored in CustomFormsSettings is registered for
 * the current store's URL, and reports the answer as a LicenseStatus or a message. Each register
 * or trial-renewal call clears the error list, records the server's reason when it refuses, and
 * sets a debug line. GetErrors, HasErrors and GetDebug therefore reflect only the latest call on
 * the same instance.
 */
using LicenseServer;
using Nop.Core;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.CustomForms;

public enum LicenseStatus
{
    Registered,
    Expired,
    TrialExpired
}

/// <summary>
/// The plug-in's licence service: only the licence server confirms a serial number or a trial period
/// </summary>
public class TestDataPlugin(ISettingService settingService, IStoreContext storeContext)
{
    private readonly List<string> _errors = [];
    private string _debug = string.Empty;

    private async Task<bool> RegisterAsync()
    {
        _errors.Clear();
        var serialNumber = (await settingService.LoadSettingAsync<CustomFormsSettings>()).SerialNumber;
        // A blank serial number returns false before the server is asked, leaving the errors empty
        // and the debug line as it was.
        if (string.IsNullOrWhiteSpace(serialNumber))
            return false;

        var storeUrl = await GetStoreUrlAsync();
        var (confirmed, reason) = LicenseServerClient.Register(serialNumber, storeUrl);
        _debug = $"Licence server, register {storeUrl}: {(confirmed ? "confirmed" : reason)}";
        if (!confirmed)
            _errors.Add(reason);

        return confirmed;
    }

    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        // Any failure to register, a blank serial included, yields TrialExpired; Expired is never
        // returned here.
        if (await RegisterAsync())
            return LicenseStatus.Registered;

        //only the licence server confirms a trial period; without its confirmation no trial runs
        return LicenseStatus.TrialExpired;
    }

    public async Task<string> GetMessageAboutLicenceAsync()
    {
        var status = await GetLicenseStatusAsync();
        if (status == LicenseStatus.Registered)
            return string.Empty;

        var message = "Custom forms: unregistered copy, the licence server has confirmed no serial number or trial period.";

        // The fixed sentence comes first, then each reason from the server, all joined by single
        // spaces. With a blank serial number only the sentence remains.
        return string.Join(" ", _errors.Prepend(message));
    }

    public async Task<string> GetStoreUrlAsync() => (await storeContext.GetCurrentStoreAsync()).Url;

    public string GetTrialPeriodEnd() => string.Empty;

    public async Task RefreshRegisterAsync() => await RegisterAsync();

    public async Task<bool> RenewTrialPeriodAsync()
    {
        _errors.Clear();
        var storeUrl = await GetStoreUrlAsync();
        var (renewed, reason) = LicenseServerClient.RenewTrial(storeUrl);
        _debug = $"Licence server, renew trial {storeUrl}: {(renewed ? "renewed" : reason)}";
        if (!renewed)
            _errors.Add(reason);

        return renewed;
    }

    public string GetDebug() => _debug;

    public bool HasErrors() => _errors.Any();

    public IList<string> GetErrors() => _errors;
}
