/*
 * Declares lookups for which forms are available, as a whole list or by id, and builds a form's SE
 * name and page URL.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Services
{
    /// <summary>
    /// Represents the custom form processing service.
    /// </summary>
    public interface ICustomFormProcessingService
    {
        Task<IList<CustomFormAvailability>> GetAllAvailableFormsAsync();

        Task<bool> IsFormAvailableAsync(int formId);

        Task<string> GetFormSeNameAsync(CustomForm form, int? languageId = null);

        /// <summary>
        /// A null protocol or language leaves the choice to the implementation.
        /// </summary>
        Task<string> GetFormPageUrlAsync(CustomForm form, string protocol = null, int? languageId = null);
    }
}
