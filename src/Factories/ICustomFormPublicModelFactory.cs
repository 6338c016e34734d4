/*
 * Declares the storefront model factory: one method fills a public form model for a page or widget
 * placement, optionally from field XML and query values; the others build the current visitor's
 * submission list and the details of one submission.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Factories
{
    /// <summary>
    /// Represents the storefront model factory
    /// </summary>
    public interface ICustomFormPublicModelFactory
    {
        /// <summary>
        /// Prepare custom form model
        /// </summary>
        Task<PublicCustomFormModel> PrepareCustomFormModelAsync(PublicCustomFormModel customFormModel,
            CustomForm customForm,
            bool isWidget,
            CustomFormPlacementRule placement,
            CustomFormPageContext pageContext,
            string fieldsXml = null,
            IDictionary<string, string> queryDictionary = null);

        /// <summary>
        /// Takes no arguments, so whose submissions are listed comes from the implementation's own
        /// context.
        /// </summary>
        Task<MySubmissionsModel> PrepareMySubmissionsModelAsync();

        Task<MySubmissionDetailsModel> PrepareMySubmissionDetailsModelAsync(CustomFormSubmission submission);
    }
}
