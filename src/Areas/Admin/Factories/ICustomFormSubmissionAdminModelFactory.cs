/*
 * Declares how the admin models for submissions are built: a search model, a list model built from
 * that search, and the model for one submission.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;

public interface ICustomFormSubmissionAdminModelFactory
{
    Task<CustomFormSubmissionSearchModel> PrepareCustomFormSubmissionSearchModelAsync(CustomFormSubmissionSearchModel searchModel);

    Task<CustomFormSubmissionListModel> PrepareCustomFormSubmissionListModelAsync(CustomFormSubmissionSearchModel searchModel);

    Task<CustomFormSubmissionModel> PrepareCustomFormSubmissionModelAsync(CustomFormSubmissionModel model, CustomFormSubmission submission);
}
