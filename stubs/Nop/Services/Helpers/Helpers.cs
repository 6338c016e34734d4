// Stand-in for the host's web helper contract and date-time helper (user time is the server's local time).
namespace Nop.Services.Helpers;

public interface IWebHelper
{
    string GetStoreLocation();
    string GetThisPageUrl(bool includeQueryString);
    string GetCurrentIpAddress();
    string GetCurrentRequestProtocol();
}

public interface IDateTimeHelper
{
    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
}

public class DateTimeHelper : IDateTimeHelper
{
    public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Local);

    public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
        Task.FromResult(sourceDateTimeKind == DateTimeKind.Utc ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dt, DateTimeKind.Utc), TimeZoneInfo.Local) : dt);

    public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
}
