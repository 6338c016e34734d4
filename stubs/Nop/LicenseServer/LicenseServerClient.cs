// Stand-in for the vendor's licence server: no server is reachable here, so it confirms no serial number and extends no trial.
namespace LicenseServer;

public static class LicenseServerClient
{
    public static (bool Confirmed, string Reason) Register(string serialNumber, string storeUrl) =>
        (false, $"The licence server did not confirm the serial number '{serialNumber}' for {storeUrl}: no licence server is reachable from this build.");

    public static (bool Confirmed, string Reason) RenewTrial(string storeUrl) =>
        (false, $"The licence server did not extend the trial period for {storeUrl}: no licence server is reachable from this build.");
}
