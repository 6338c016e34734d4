/*
 * Admin MVC controller for listing, opening, editing and deleting custom form submissions, with
 * each action guarded by a CheckPermission attribute naming the plugin's submission permission and
 * the settings permission. The GET List renders the plugin's grid view and the POST List returns
 * JSON rows, both built by the model factory. A second POST routed as List jumps to one submission
 * by its number. The edit POST changes only the status, admin note and update time, then saves,
 * writes an activity log entry and shows a notification. Delete follows the same order: remove,
 * log, notify.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Logging;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Controllers;

/// <summary>
/// Represents the admin controller for custom form submissions
/// </summary>
public class CustomFormSubmissionAdminController : BaseAdminController
{
    #region Fields

    private readonly ICustomFormSubmissionAdminModelFactory _customFormSubmissionAdminModelFactory;
    private readonly ICustomFormService _customFormService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ICustomerActivityService _customerActivityService;
    /// <summary>
    /// Passed to ActivityLogTypeCustom.InstallAsync before each log entry, so the plugin's own
    /// activity types can be registered.
    /// </summary>
    private readonly IRepository<ActivityLogType> _activityLogTypeRepository;
    /// <summary>
    /// Used here only to fetch the licence message shown on the list page.
    /// </summary>
    private readonly TestDataPlugin _testDataPlugin;

    #endregion
    
    #region Ctor

    public CustomFormSubmissionAdminController(
        ICustomFormSubmissionAdminModelFactory customFormSubmissionAdminModelFactory,
        ICustomFormService customFormService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        ICustomerActivityService customerActivityService,
        IRepository<ActivityLogType> activityLogTypeRepository,
        TestDataPlugin testDataPlugin)
    {
        _customFormSubmissionAdminModelFactory = customFormSubmissionAdminModelFactory;
        _customFormService = customFormService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _customerActivityService = customerActivityService;
        _activityLogTypeRepository = activityLogTypeRepository;
        _testDataPlugin = testDataPlugin;
    }

    #endregion

    #region Utility methods

    /// <summary>
    /// Returns the path to the plugin's razor view
    /// </summary>
    /// <param name="viewName">Name of view</param>
    /// <returns>Path to the plugin's razor view</returns>
    private static string ViewsPath(string viewName)
        => $"~/Plugins/{CustomFormsDefaults.SystemName}/Areas/Admin/Views/{viewName}";

    /// <summary>
    /// Shows the licence message, if there is one
    /// </summary>
    /// <returns>Task</returns>
    private async Task NotifyAboutLicenseAsync()
    {
        // A null or empty message means there is nothing to show; otherwise it is raised as an
        // error notification each time the list page opens.
        var messageAboutLicense = await _testDataPlugin.GetMessageAboutLicenceAsync();

        if (!string.IsNullOrEmpty(messageAboutLicense))
            _notificationService.ErrorNotification(messageAboutLicense);
    }

    /// <summary>
    /// Record admin activity
    /// </summary>
    /// <param name="systemKeyword">The system keyword</param>
    /// <param name="comment">The activity comment</param>
    /// <param name="entity">The entity to use with activity log activity (optional)</param>
    /// <returns>Task</returns>
    private async Task LogActivityAsync(string systemKeyword, string comment, BaseEntity entity)
    {
        // Runs on every call, before the insert, so the keyword passed next has a matching
        // activity log type.
        await ActivityLogTypeCustom.InstallAsync(_customerActivityService, _activityLogTypeRepository);
        await _customerActivityService.InsertActivityAsync(systemKeyword, comment, entity);
    }

    #endregion

    #region Methods

    /// <summary>
    /// The query value is copied into SearchFormId, so List?formId=5 opens the grid with 5 preset;
    /// with no query value it is 0.
    /// </summary>
    [CheckPermission(new[] { "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions", "Configuration.ManageSettings" })]
    public virtual async Task<IActionResult> List(int formId = 0)
    {
        var model = await _customFormSubmissionAdminModelFactory.PrepareCustomFormSubmissionSearchModelAsync(
            new CustomFormSubmissionSearchModel { SearchFormId = formId });

        await NotifyAboutLicenseAsync();

        return View(ViewsPath("CustomFormSubmissionAdmin/List.cshtml"), model);
    }

    /// <summary>
    /// Serves the grid's own POST requests, returning data as JSON instead of a view.
    /// </summary>
    [HttpPost]
    [CheckPermission(new[] { "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions", "Configuration.ManageSettings" })]
    public virtual async Task<IActionResult> List(CustomFormSubmissionSearchModel searchModel)
    {
        var model = await _customFormSubmissionAdminModelFactory.PrepareCustomFormSubmissionListModelAsync(searchModel);

        return Json(model);
    }

    /// <summary>
    /// Shares the action name List with the method above; FormValueRequired selects this one only
    /// when the posted form contains a "go-to-submission-by-number" field.
    /// </summary>
    [HttpPost, ActionName("List")]
    [FormValueRequired("go-to-submission-by-number")]
    [CheckPermission(new[] { "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions", "Configuration.ManageSettings" })]
    public virtual async Task<IActionResult> GoToSubmissionId(CustomFormSubmissionSearchModel model)
    {
        // GoDirectlyToNumber is looked up as the submission id.
        var submission = await _customFormService.GetSubmissionByIdAsync(model.GoDirectlyToNumber);
        // If found, the user goes to its edit page; otherwise they are returned to the list with a
        // warning.
        if (submission != null)
        {
            return RedirectToAction("Edit", "CustomFormSubmissionAdmin", new { id = submission.Id });
        }

        _notificationService.WarningNotification(await _localizationService.GetResourceAsync(
            "MelveVo.Plugin.Misc.CustomForms.Admin.CFS.Edit.SubmissionNotFound"));

        return RedirectToAction("List");
    }

    [CheckPermission(new[] { "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions", "Configuration.ManageSettings" })]
    public virtual async Task<IActionResult> Edit(int id)
    {
        var submission = await _customFormService.GetSubmissionByIdAsync(id);
        // An unknown id goes back to the list with no notification.
        if (submission == null)
            return RedirectToAction("List");

        var model = await _customFormSubmissionAdminModelFactory.PrepareCustomFormSubmissionModelAsync(null, submission);

        return View(ViewsPath("CustomFormSubmissionAdmin/Edit.cshtml"), model);
    }

    /// <summary>
    /// ParameterBasedOnFormName sets continueEditing to true when the "save-continue" button was
    /// posted, and FormValueRequired limits this action to the two save buttons.
    /// </summary>
    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue")]
    [CheckPermission(new[] { "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions", "Configuration.ManageSettings" })]
    public virtual async Task<IActionResult> Edit(CustomFormSubmissionModel model, bool continueEditing)
    {
        var submission = await _customFormService.GetSubmissionByIdAsync(model.Id);
        if (submission == null)
            return RedirectToAction("List");

        // An undefined status such as 99 is ignored, so the stored status stays unchanged while
        // the note and timestamp below are still saved.
        if (Enum.IsDefined(typeof(CustomFormSubmissionStatus), model.StatusId))
            submission.StatusId = model.StatusId;

        submission.AdminNote = model.AdminNote;
        // Set on every save, even when neither field changed.
        submission.UpdatedOnUtc = DateTime.UtcNow;

        await _customFormService.UpdateSubmissionAsync(submission);

        // Logged only after the update returns, with the submission id placed into the localized
        // message's format item.
        await LogActivityAsync(ActivityLogTypeCustom.EditSubmission,
            string.Format(await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomForms.Admin.CFS.ActivityLog.Edited"), submission.Id),
            submission);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomForms.Admin.CFS.Edit.Updated"));

        // Save-and-continue reloads the same edit page; plain save returns to the list.
        return continueEditing ? RedirectToAction("Edit", new { id = submission.Id }) : RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission(new[] { "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions", "Configuration.ManageSettings" })]
    public virtual async Task<IActionResult> Delete(int id)
    {
        var submission = await _customFormService.GetSubmissionByIdAsync(id);
        // An unknown id returns to the list with no notification and nothing logged.
        if (submission == null)
            return RedirectToAction("List");

        await _customFormService.DeleteSubmissionAsync(submission);

        // Runs after the delete, using the in-memory entity, which still holds the Id used in the
        // message.
        await LogActivityAsync(ActivityLogTypeCustom.DeleteSubmission,
            string.Format(await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomForms.Admin.CFS.ActivityLog.Deleted"), submission.Id),
            submission);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomForms.Admin.CFS.Deleted"));

        return RedirectToAction("List");
    }

    #endregion
}
