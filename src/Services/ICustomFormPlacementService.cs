/*
 * Declares the service that supplies placement rules and picks those that match a widget zone and
 * page context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Services
{
    /// <summary>
    /// Represents the custom form placement service.
    /// </summary>
    public interface ICustomFormPlacementService
    {
        Task<IList<CustomFormPlacementRule>> LoadAllRulesAsync();

        Task<IList<CustomFormPlacementRule>> GetAllRulesAsync();

        Task<bool> IsRuleAvailableAsync(CustomFormPlacementRule rule);

        /// <summary>
        /// The result is a list, so several rules can match one zone and page.
        /// </summary>
        Task<IList<CustomFormPlacementRule>> GetMatchingRulesAsync(string widgetZone, CustomFormPageContext pageContext);
    }
}
