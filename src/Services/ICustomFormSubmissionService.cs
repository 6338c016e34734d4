/*
 * Declares a single entry point that turns a submit request into a result.
 */
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomForms.Services
{
    public interface ICustomFormSubmissionService
    {
        Task<CustomFormSubmitResult> SubmitAsync(CustomFormSubmitRequest request);
    }
}
