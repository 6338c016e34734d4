/*
 * Serves the public side of custom forms. It covers a standalone form page (GET and POST), AJAX
 * submission of forms embedded through placements, live enabling and disabling of conditional
 * fields, uploads for file fields, and a registered customer's list and detail views of their own
 * submissions. Form-facing actions first resolve the form through GetCustomFormByIdAsync and turn
 * a null into a 404 or a failure JSON. Page and widget posts each build a CustomFormPageContext
 * and pass the posted values to the submission service, whose result decides between an error
 * re-render and a success model. Views come from CustomFormsDefaults paths passed through
 * ResolveViewPathHelper.GetThemesPathAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Factories;
using MelveVo.Plugin.Misc.CustomForms.Helpers;
using MelveVo.Plugin.Misc.CustomForms.Logger;
using MelveVo.Plugin.Misc.CustomForms.Models;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Security;
using Nop.Core.Http.Extensions;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.CustomForms.Controllers
{
    /// <summary>
    /// The anti-forgery token is checked on every unsafe request to this controller, except
    /// FieldChange and UploadFile, which opt out with IgnoreAntiforgeryToken.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    public class CustomFormController : BasePublicController
    {
        private readonly ICustomFormPublicModelFactory _customFormPublicModelFactory;
        private readonly ICustomFormService _customFormService;
        private readonly ICustomFormProcessingService _customFormProcessingService;
        private readonly ICustomFormPlacementService _customFormPlacementService;
        private readonly ICustomFormSubmissionService _customFormSubmissionService;
        private readonly ICustomFormFieldParser _customFormFieldParser;
        private readonly ICustomerService _customerService;
        private readonly IDownloadService _downloadService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IWebHelper _webHelper;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// Supplies the honeypot input name and the honeypot logging flag; the plugin's own
        /// HoneypotEnabled switch is checked alongside it.
        /// </summary>
        private readonly SecuritySettings _securitySettings;
        /// <summary>
        /// Plugin switches read throughout: Enabled, HoneypotEnabled, showDebugInfo and
        /// MaxUploadsPerIpPerHour.
        /// </summary>
        private readonly CustomFormsSettings _customFormsSettings;
        private readonly ZENDATRALogger _zendatraLogger;

        public CustomFormController(
            ICustomFormPublicModelFactory customFormPublicModelFactory,
            ICustomFormService customFormService,
            ICustomFormProcessingService customFormProcessingService,
            ICustomFormPlacementService customFormPlacementService,
            ICustomFormSubmissionService customFormSubmissionService,
            ICustomFormFieldParser customFormFieldParser,
            ICustomerService customerService,
            IDownloadService downloadService,
            ILocalizationService localizationService,
            ILogger logger,
            IStaticCacheManager staticCacheManager,
            IWebHelper webHelper,
            IWorkContext workContext,
            IStoreContext storeContext,
            SecuritySettings securitySettings,
            CustomFormsSettings customFormsSettings,
            ZENDATRALogger zendatraLogger)
        {
            _customFormPublicModelFactory = customFormPublicModelFactory;
            _customFormService = customFormService;
            _customFormProcessingService = customFormProcessingService;
            _customFormPlacementService = customFormPlacementService;
            _customFormSubmissionService = customFormSubmissionService;
            _customFormFieldParser = customFormFieldParser;
            _customerService = customerService;
            _downloadService = downloadService;
            _localizationService = localizationService;
            _logger = logger;
            _staticCacheManager = staticCacheManager;
            _webHelper = webHelper;
            _workContext = workContext;
            _storeContext = storeContext;
            _securitySettings = securitySettings;
            _customFormsSettings = customFormsSettings;
            _zendatraLogger = zendatraLogger;
        }

        /// <summary>
        /// Debug output goes to ZENDATRALogger only while showDebugInfo is on; when it is off the
        /// message is silently dropped.
        /// </summary>
        private async Task LogMessageAsync(string message)
        {
            if (_customFormsSettings.showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// True only when the route values carry a non-empty SeName, that is, when the request came
        /// in through the slug route. The GET uses this to redirect to the form's URL, and the POST
        /// uses it to reject posts that come in any other way.
        /// </summary>
        private bool IsSeoRoute()
        {
            return RouteData?.Values.TryGetValue(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.SeName, out var seNameValue) == true &&
                !string.IsNullOrEmpty(seNameValue?.ToString());
        }

        /// <summary>
        /// Lookups on the result ignore case. A key that repeats in the query collapses into one
        /// comma-joined value through StringValues.ToString, so ?tag=a&amp;tag=b becomes tag →
        /// "a,b".
        /// </summary>
        private IDictionary<string, string> GetCurrentQueryDictionary()
        {
            var queryDictionary = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var queryParameter in Request.Query)
                queryDictionary[queryParameter.Key] = queryParameter.Value.ToString();

            return queryDictionary;
        }

        /// <summary>
        /// Returns null in four cases: the plugin is disabled, the id is zero or negative, no form
        /// has that id, or the processing service reports the form as unavailable. Callers treat
        /// every null the same way.
        /// </summary>
        private async Task<CustomForm> GetCustomFormByIdAsync(int formId)
        {
            if (!_customFormsSettings.Enabled || formId <= 0)
                return null;

            var customForm = await _customFormService.GetFormByIdAsync(formId);
            if (customForm == null || !await _customFormProcessingService.IsFormAvailableAsync(customForm.Id))
                return null;

            return customForm;
        }

        /// <summary>
        /// Returns true only when all three hold: the plugin's honeypot is enabled, a honeypot
        /// input name is configured, and the posted value under that name is non-empty. In that
        /// case a warning with no customer is logged when LogHoneypotDetection is set, and a debug
        /// message carrying the client IP is always attempted.
        /// </summary>
        private async Task<bool> IsHoneypotFilledAsync(IFormCollection form)
        {
            if (!_customFormsSettings.HoneypotEnabled || string.IsNullOrEmpty(_securitySettings.HoneypotInputName))
                return false;

            if (StringValues.IsNullOrEmpty(form[_securitySettings.HoneypotInputName]))
                return false;

            // Honeypot field has content - likely spam
            if (_securitySettings.LogHoneypotDetection)
            {
                await _logger.WarningAsync(
                    await _localizationService.GetResourceAsync("MelveVo.CustomForms.HoneypotDetected"),
                    customer: null);
            }

            await LogMessageAsync($"Honeypot detection for IP {_webHelper.GetCurrentIpAddress()}");

            return true;
        }

        /// <summary>
        /// Copies the visitor's contact fields and the per-field errors from a failed result into a
        /// fresh model, so the re-rendered form shows what was entered along with each error's key
        /// and message.
        /// </summary>
        private static PublicCustomFormModel GetPublicCustomFormModelFromResult(CustomFormSubmitResult result)
        {
            return new PublicCustomFormModel
            {
                Name = result.CustomerName,
                EmailAddress = result.CustomerEmail,
                Phone = result.CustomerPhone,
                CountryId = result.CountryId,
                StateProvinceId = result.StateProvinceId,
                Errors = result.Errors
                    .Select(error => new PublicCustomFormModel.ErrorModel { Key = error.Key, Message = error.Message })
                    .ToList()
            };
        }

        /// <summary>
        /// Returns 0 when the key is missing, not an integer, or zero or negative. For example "12"
        /// gives 12, while "abc" and "-5" both give 0. Callers treat 0 as "not supplied".
        /// </summary>
        private static int GetIntFromForm(IFormCollection form, string key)
        {
            if (!int.TryParse(form[key].ToString(), out var value) || value <= 0)
                return 0;

            return value;
        }

        [HttpsRequirement]
        public async Task<IActionResult> CustomFormPage(int formId = 0)
        {
            var customForm = await GetCustomFormByIdAsync(formId);
            if (customForm == null)
                return InvokeHttp404();

            // A request that reaches the action without the slug gets a permanent redirect to the
            // form's own URL. The raw query string, including its leading '?', is appended
            // unchanged. Methods other than GET and HEAD, or an empty URL, get a 404 instead.
            if (!IsSeoRoute())
            {
                var redirectUrl = await _customFormProcessingService.GetFormPageUrlAsync(
                    customForm,
                    null,
                    null);

                if (string.IsNullOrEmpty(redirectUrl) || (!HttpMethods.IsGet(Request.Method) && !HttpMethods.IsHead(Request.Method)))
                    return InvokeHttp404();

                return RedirectPermanent($"{redirectUrl}{Request.QueryString.Value}");
            }

            // Marks the request as the form's own standalone page and not a host page carrying a
            // widget.
            var pageContext = new CustomFormPageContext
            {
                PageType = CustomFormPageType.Other,
                IsFormPage = true,
                FormPageId = customForm.Id
            };

            // A null customFormModel and fieldsXml ask the factory for a fresh, unfilled form. The
            // current query values are passed along only on this GET path.
            var model = await _customFormPublicModelFactory.PrepareCustomFormModelAsync(
                customFormModel: null,
                placement: null,
                customForm: customForm,
                isWidget: false,
                fieldsXml: null,
                pageContext: pageContext,
                queryDictionary: GetCurrentQueryDictionary());

            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync(CustomFormsDefaults.PublicCustomFormViewPath);
            return View(viewPath, model);
        }

        /// <summary>
        /// ActionName shares the GET's URL. FormValueRequired makes this overload match only posts
        /// that contain a "send-form" key. The captcha filter supplies the captchaValid argument.
        /// </summary>
        [HttpPost, ActionName("CustomFormPage")]
        [FormValueRequired("send-form")]
        [ValidateCaptcha]
        [ValidateHoneypot]
        public async Task<IActionResult> CustomFormPagePost(
            int formId,
            bool captchaValid,
            IFormCollection form)
        {
            // Unlike the GET, a post through the non-slug route is never redirected; it simply
            // gets a 404.
            if (!IsSeoRoute())
                return InvokeHttp404();

            var customForm = await GetCustomFormByIdAsync(formId);
            if (customForm == null)
                return InvokeHttp404();

            // A filled honeypot redirects back to the current URL (query included) without saving
            // anything and without showing an error.
            if (await IsHoneypotFilledAsync(form))
                return Redirect(_webHelper.GetThisPageUrl(true));

            var pageContext = new CustomFormPageContext
            {
                PageType = CustomFormPageType.Other,
                IsFormPage = true,
                FormPageId = customForm.Id
            };

            // The captcha outcome is passed through unchecked, so the submission service decides
            // what an invalid captcha means. SourceType Page separates these posts from widget
            // posts.
            var result = await _customFormSubmissionService.SubmitAsync(new CustomFormSubmitRequest
            {
                Form = customForm,
                FormValues = form,
                CaptchaValid = captchaValid,
                SourceType = CustomFormSourceType.Page,
                PageContext = pageContext
            });

            // On failure the same view is re-rendered with the visitor's values and errors. The
            // result's FieldsXml, or an empty string when it is null, is passed so the factory can
            // refill the posted field values. No query dictionary is passed here.
            if (!result.Success)
            {
                var errorModel = await _customFormPublicModelFactory.PrepareCustomFormModelAsync(
                    customFormModel: GetPublicCustomFormModelFromResult(result),
                    customForm: customForm,
                    isWidget: false,
                    placement: null,
                    pageContext: pageContext,
                    fieldsXml: result.FieldsXml ?? string.Empty,
                    queryDictionary: null);

                var errorViewPath = await ResolveViewPathHelper.GetThemesPathAsync(CustomFormsDefaults.PublicCustomFormViewPath);
                return View(errorViewPath, errorModel);
            }

            // The success model is built directly instead of through the factory. Its canonical
            // URL is recomputed with the current request protocol.
            var successModel = new PublicCustomFormModel
            {
                Id = customForm.Id,
                PageTitle = await _localizationService.GetLocalizedAsync(customForm, x => x.PageTitle),
                ThankYouMessage = result.ThankYouMessage,
                SuccessfullySent = true,
                SubmissionId = result.Submission.Id,
                Result = await _localizationService.GetResourceAsync("MelveVo.CustomForms.SuccessfullySent"),
                CanonicalUrl = await _customFormProcessingService.GetFormPageUrlAsync(
                    customForm,
                    _webHelper.GetCurrentRequestProtocol(),
                    null)
            };

            var successViewPath = await ResolveViewPathHelper.GetThemesPathAsync(CustomFormsDefaults.PublicCustomFormViewPath);
            return View(successViewPath, successModel);
        }

        /// <summary>
        /// Answers AJAX posts from embedded forms with JSON only. The placement, not a form id,
        /// identifies what is submitted, and the form is reached through placement.CustomFormId.
        /// </summary>
        [HttpPost]
        [ValidateCaptcha]
        [ValidateHoneypot]
        public async Task<IActionResult> WidgetSubmit(
            bool captchaValid,
            IFormCollection form)
        {
            // One generic error message covers a missing placement, an unavailable form and an
            // unpublished or unavailable placement, so the client cannot tell these apart.
            var errorResult = await _localizationService.GetResourceAsync("MelveVo.CustomForms.SubmissionError");
            var placementId = GetIntFromForm(form, CustomFormNames.PlacementId);
            var placement = await _customFormService.GetPlacementByIdAsync(placementId);
            if (placement == null)
                return Json(new { success = false, message = errorResult });

            var customForm = await GetCustomFormByIdAsync(placement.CustomFormId);
            if (customForm == null)
                return Json(new { success = false, message = errorResult });

            // All rules are loaded and the first one for this placement is taken. When no rule
            // targets the placement, placementRule is null and is passed to IsRuleAvailableAsync
            // as it is.
            var placementRule = (await _customFormPlacementService.GetAllRulesAsync())
                .FirstOrDefault(rule => rule.PlacementId == placement.Id);
            if (!placement.Published || !await _customFormPlacementService.IsRuleAvailableAsync(placementRule))
                return Json(new { success = false, message = errorResult });

            // In the widget path a filled honeypot gets a failure response with a server-error
            // text, instead of the page path's silent redirect.
            if (await IsHoneypotFilledAsync(form))
            {
                var serverError = await _localizationService.GetResourceAsync("MelveVo.CustomForms.WidgetSubmitServerError");
                return Json(new { success = false, message = serverError });
            }

            // The host page's URL and entity ids come from posted form fields named by
            // CustomFormNames. Missing or invalid ids become 0 through GetIntFromForm.
            var pageContext = new CustomFormPageContext
            {
                PageUrl = form[CustomFormNames.PageUrl].ToString(),
                ProductId = GetIntFromForm(form, CustomFormNames.ProductId),
                CategoryId = GetIntFromForm(form, CustomFormNames.CategoryId),
                ManufacturerId = GetIntFromForm(form, CustomFormNames.ManufacturerId)
            };

            // Product wins over category, and category wins over manufacturer. For example
            // ProductId 0, CategoryId 7 and ManufacturerId 3 give Category, and all zeros give
            // Other.
            pageContext.PageType = pageContext.ProductId > 0
                ? CustomFormPageType.Product
                : pageContext.CategoryId > 0
                    ? CustomFormPageType.Category
                    : pageContext.ManufacturerId > 0
                        ? CustomFormPageType.Manufacturer
                        : CustomFormPageType.Other;

            var result = await _customFormSubmissionService.SubmitAsync(new CustomFormSubmitRequest
            {
                Form = customForm,
                FormValues = form,
                CaptchaValid = captchaValid,
                SourceType = CustomFormSourceType.Widget,
                Placement = placement,
                PageContext = pageContext
            });

            // Validation failures return an errors array of key and message pairs with no
            // top-level message. The earlier failures return a single message, so the client must
            // handle both shapes.
            if (!result.Success)
            {
                return Json(new
                {
                    success = false,
                    errors = result.Errors.Select(error => new { key = error.Key, message = error.Message }).ToList()
                });
            }

            // The thank-you state is rendered through the widget partial view into an HTML string,
            // and the client receives it in the JSON together with the submission id.
            var model = new PublicCustomFormModel
            {
                Id = customForm.Id,
                PageTitle = await _localizationService.GetLocalizedAsync(customForm, x => x.PageTitle),
                IsWidget = true,
                PlacementId = placement.Id,
                ThankYouMessage = result.ThankYouMessage,
                SuccessfullySent = true,
                SubmissionId = result.Submission.Id,
                Result = await _localizationService.GetResourceAsync("MelveVo.CustomForms.SuccessfullySent")
            };

            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync(CustomFormsDefaults.PublicCustomFormWidgetViewPath);
            var html = await RenderPartialViewToStringAsync(viewPath, model);

            return Json(new
            {
                success = true,
                submissionId = result.Submission.Id,
                html
            });
        }

        /// <summary>
        /// Works out which fields should be enabled and which disabled, given the values posted so
        /// far. An unknown or unavailable form gets two empty arrays, not an error.
        /// </summary>
        [HttpPost]
        [IgnoreAntiforgeryToken]
        public virtual async Task<IActionResult> FieldChange(int formId, IFormCollection form)
        {
            var customForm = await GetCustomFormByIdAsync(formId);
            if (customForm == null)
                return Json(new { enabledfieldids = new int[0], disabledfieldids = new int[0] });

            // The posted values are turned into the same fields XML that IsConditionMetAsync reads
            // for every field of the form.
            var fieldsXml = await _customFormFieldParser.ParsePostedFieldsAsync(customForm, form);

            var enabledFieldIds = new List<int>();
            var disabledFieldIds = new List<int>();

            foreach (var field in await _customFormService.GetFieldsByFormIdAsync(customForm.Id))
            {
                var conditionMet = await _customFormFieldParser.IsConditionMetAsync(field, fieldsXml);
                // A null result puts the field in neither list. Only a definite true or false is
                // reported back.
                if (!conditionMet.HasValue)
                    continue;

                if (conditionMet.Value)
                    enabledFieldIds.Add(field.Id);
                else
                    disabledFieldIds.Add(field.Id);
            }

            return Json(new
            {
                enabledfieldids = enabledFieldIds.ToArray(),
                disabledfieldids = disabledFieldIds.ToArray()
            });
        }

        /// <summary>
        /// Guests and other unregistered customers get a Challenge instead of the list.
        /// </summary>
        [HttpsRequirement]
        public async Task<IActionResult> MySubmissions()
        {
            if (!await _customerService.IsRegisteredAsync(await _workContext.GetCurrentCustomerAsync()))
                return Challenge();

            var model = await _customFormPublicModelFactory.PrepareMySubmissionsModelAsync();

            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync(CustomFormsDefaults.MySubmissionsViewPath);
            return View(viewPath, model);
        }

        [HttpsRequirement]
        public async Task<IActionResult> SubmissionDetails(int submissionId)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var submission = await _customFormService.GetSubmissionByIdAsync(submissionId);
            // Four checks must all pass: the submission exists, it belongs to the current
            // customer, it was made in the current store, and the customer is registered. Any
            // failure gives the same Challenge, so a missing id looks the same as someone else's
            // submission.
            if (submission == null || submission.CustomerId != customer.Id || submission.StoreId != (await _storeContext.GetCurrentStoreAsync()).Id || !await _customerService.IsRegisteredAsync(customer))
                return Challenge();

            var model = await _customFormPublicModelFactory.PrepareMySubmissionDetailsModelAsync(submission);

            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync(CustomFormsDefaults.MySubmissionDetailsViewPath);
            return View(viewPath, model);
        }

        /// <summary>
        /// Validates and stores a single file for a FileUpload field as a new Download. It returns
        /// the download's GUID and URL, or a failure JSON with Guid.Empty.
        /// </summary>
        [HttpPost]
        [IgnoreAntiforgeryToken]
        public virtual async Task<IActionResult> UploadFile(int fieldId)
        {
            var field = await _customFormService.GetFieldByIdAsync(fieldId);
            // Fails when the plugin is off, the field is missing, the field is not a FileUpload
            // field, or its form is unavailable. This failure carries no message, only success
            // false and an empty GUID.
            if (!_customFormsSettings.Enabled || field == null || field.ControlType != CustomFormFieldControlType.FileUpload ||
                !await _customFormProcessingService.IsFormAvailableAsync(field.CustomFormId))
                return Json(new { success = false, downloadGuid = System.Guid.Empty });

            // Per-IP rate limiting runs only when MaxUploadsPerIpPerHour is positive. The counter
            // lives in the static cache under a key built from the client IP; an unknown IP
            // becomes an empty string, so all such requests share one counter.
            CacheKey uploadsCacheKey = null;
            var uploadsCount = 0;
            if (_customFormsSettings.MaxUploadsPerIpPerHour > 0)
            {
                uploadsCacheKey = _staticCacheManager.PrepareKey(CustomFormsDefaults.UploadsPerIpCacheKey, _webHelper.GetCurrentIpAddress() ?? string.Empty);
                uploadsCacheKey.CacheTime = CustomFormsDefaults.UploadsPerIpCacheMinutes;

                uploadsCount = await _staticCacheManager.GetAsync(uploadsCacheKey, () => 0);
                // With a limit of 10, a stored count of 10 is rejected. A count of 9 is let
                // through and stored as 10 once the upload succeeds.
                if (uploadsCount >= _customFormsSettings.MaxUploadsPerIpPerHour)
                {
                    await LogMessageAsync($"Custom forms file upload limit reached for IP {_webHelper.GetCurrentIpAddress()}: {uploadsCount}");

                    var limitResult = await _localizationService.GetResourceAsync("MelveVo.CustomForms.FileTooManyUploads");
                    return Json(new { success = false, message = limitResult, downloadGuid = System.Guid.Empty });
                }
            }

            // Only the first file in the request is used.
            var httpPostedFile = await Request.GetFirstOrDefaultFileAsync();
            if (httpPostedFile == null)
            {
                var emptyResult = await _localizationService.GetResourceAsync("MelveVo.CustomForms.FileNotReceived");
                return Json(new { success = false, message = emptyResult, downloadGuid = System.Guid.Empty });
            }

            // The bytes are read before the name and extension checks, and the size check later
            // runs on these bytes.
            var downloadBinary = await _downloadService.GetDownloadBitsAsync(httpPostedFile);
            var fileName = httpPostedFile.FileName;
            // When the uploaded part has no file name, the posted "name" form value is used if
            // present. Otherwise the name stays empty and the extension is empty too.
            if (string.IsNullOrEmpty(fileName))
            {
                var formValues = await Request.TryGetFormValueAsync("name");
                if (formValues.Item1)
                {
                    fileName = formValues.Item2.ToString();
                }

            }
            // Any directory part is stripped and the extension is lower-cased. For example
            // "docs/Report.PDF" gives the name "Report.PDF" and the extension ".pdf".
            fileName = System.IO.Path.GetFileName(fileName);
            var contentType = httpPostedFile.ContentType;
            var fileExtension = System.IO.Path.GetExtension(fileName);
            if (!string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = fileExtension.ToLowerInvariant();
            }

            if (!string.IsNullOrWhiteSpace(field.ValidationFileAllowedExtensions))
            {
                // The field's comma list is normalised, so ".PDF, jpg" becomes pdf and jpg. The
                // file's extension is compared without its dot, so a file without an extension
                // fails whenever a list is set.
                var allowedFileExtensions = field.ValidationFileAllowedExtensions.Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().TrimStart('.').ToLowerInvariant()).ToList();
                if (!allowedFileExtensions.Contains((fileExtension ?? string.Empty).TrimStart('.')))
                {
                    string allowedExtensionsMessage = await _localizationService.GetResourceAsync("MelveVo.CustomForms.FileAllowedExtension");
                    var invalidExtensionResult = string.Format(allowedExtensionsMessage, string.Join(", ", allowedFileExtensions));
                    return Json(new { success = false, message = invalidExtensionResult, downloadGuid = System.Guid.Empty });
                }
            }

            // A missing or non-positive field limit falls back to the default. The limit is in
            // kilobytes and is multiplied in long arithmetic, so 2048 KB allows up to 2,097,152
            // bytes. A file of exactly that size passes because the comparison is strictly
            // greater-than.
            var maxFileSizeKBytes = !field.ValidationFileMaximumSize.HasValue || field.ValidationFileMaximumSize.Value <= 0
                ? CustomFormsDefaults.DefaultMaxFileSizeKBytes
                : field.ValidationFileMaximumSize.Value;

            if (downloadBinary.Length > maxFileSizeKBytes * 1024L)
            {
                string maxSizeMessage = await _localizationService.GetResourceAsync("MelveVo.CustomForms.FileLargerThanSize");
                var fileTooLargeResult = string.Format(maxSizeMessage, maxFileSizeKBytes);
                return Json(new { success = false, message = fileTooLargeResult, downloadGuid = System.Guid.Empty });
            }

            // The name is stored without its extension, and the extension is stored separately
            // with its dot. DownloadUrl holds the pending-upload marker for this field while
            // UseDownloadUrl stays false, which tags the row with the field it was uploaded for.
            var download = new Download
            {
                DownloadGuid = System.Guid.NewGuid(),
                UseDownloadUrl = false,
                DownloadUrl = CustomFormsDefaults.GetPendingUploadMarker(field.Id),
                DownloadBinary = downloadBinary,
                ContentType = contentType,
                Filename = System.IO.Path.GetFileNameWithoutExtension(fileName),
                Extension = fileExtension,
                IsNew = true
            };

            await _downloadService.InsertDownloadAsync(download);

            // The per-IP counter goes up only after the insert, so uploads that were rejected or
            // failed do not count toward the limit.
            if (uploadsCacheKey != null)
                await _staticCacheManager.SetAsync(uploadsCacheKey, uploadsCount + 1);

            // The download URL comes from the plugin's GUID-based route, so the client addresses
            // the file by its new GUID and not by a numeric id.
            var successResult = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomForms./Product/UploadFileSuccessMessage");

            //return json
            return Json(new
            {
                success = true,
                message = successResult,
                downloadUrl = Url.RouteUrl(CustomFormsDefaults.DownloadGuidRouteName, new { downloadId = download.DownloadGuid }),
                downloadGuid = download.DownloadGuid
            });
        }
    }
}
