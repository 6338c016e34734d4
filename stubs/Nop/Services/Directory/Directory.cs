// Stand-in for the host's countries and states/provinces.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

public interface ICountryService
{
    Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);
    Task<Country> GetCountryByIdAsync(int countryId);
}

public class CountryService(IRepository<Country> countries) : ICountryService
{
    /// <summary>
    /// languageId is ignored; the host then sorts by localized name.
    /// </summary>
    public Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false) =>
        Task.FromResult<IList<Country>>(countries.Table.Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name).ToList());

    public Task<Country> GetCountryByIdAsync(int countryId) => Task.FromResult(countries.Table.FirstOrDefault(c => c.Id == countryId));
}

public interface IStateProvinceService
{
    Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
    Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId);
}

public class StateProvinceService(IRepository<StateProvince> states) : IStateProvinceService
{
    /// <summary>
    /// Name order only; the host orders by display order first and localizes by languageId.
    /// </summary>
    public Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
        Task.FromResult<IList<StateProvince>>(states.Table.Where(s => s.CountryId == countryId && (showHidden || s.Published)).OrderBy(s => s.Name).ToList());

    public Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId) => Task.FromResult(states.Table.FirstOrDefault(s => s.Id == stateProvinceId));
}
