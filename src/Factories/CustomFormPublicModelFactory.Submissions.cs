/*
 * Builds the storefront view models that let the current customer list their own form submissions
 * and open one of them. Stored submission records become display values: a title that falls back
 * to the form name, a localized status label, and a creation time converted from UTC to the user's
 * time zone.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Factories;

public partial class CustomFormPublicModelFactory
{
    #region Submitter model

    /// <summary>Prepares the submitter tracking view model for the current customer.</summary>
    /// <returns>The prepared submitter tracking model.</returns>
    public virtual async Task<MySubmissionsModel> PrepareMySubmissionsModelAsync()
    {
        var model = new MySubmissionsModel();

        // The search is limited to the current store and the current customer, and capped at
        // CustomFormsDefaults.MySubmissionsMaxCount, so submissions past that count are not
        // listed.
        var submissions = await _customFormService.SearchSubmissionsAsync(
            (await _storeContext.GetCurrentStoreAsync()).Id,
            (await _workContext.GetCurrentCustomerAsync()).Id,
            0, null, null, null, null, 0, CustomFormsDefaults.MySubmissionsMaxCount);

        foreach (var submission in submissions)
        {
            model.Submissions.Add(new MySubmissionsModel.SubmissionInfoModel
            {
                Id = submission.Id,
                FormTitle = string.IsNullOrEmpty(submission.FormTitle) ? submission.FormName : submission.FormTitle,
                Status = await _localizationService.GetLocalizedEnumAsync(submission.Status),
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(submission.CreatedOnUtc, DateTimeKind.Utc)
            });
        }

        return model;
    }

    /// <summary>Prepares the submitter details view model for a submission.</summary>
    /// <param name="submission">The submission.</param>
    /// <returns>The prepared submitter details model.</returns>
    public virtual async Task<MySubmissionDetailsModel> PrepareMySubmissionDetailsModelAsync(CustomFormSubmission submission)
    {
        ArgumentNullException.ThrowIfNull(submission);

        return new MySubmissionDetailsModel
        {
            Id = submission.Id,
            FormTitle = string.IsNullOrEmpty(submission.FormTitle) ? submission.FormName : submission.FormTitle,
            Status = await _localizationService.GetLocalizedEnumAsync(submission.Status),
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(submission.CreatedOnUtc, DateTimeKind.Utc),
            DetailsHtml = submission.DetailsHtml
        };
    }

    #endregion Submitter model
}
