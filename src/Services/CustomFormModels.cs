/*
 * Plain data carriers for a form submission: the request bundles the form, posted values, page
 * context, captcha outcome, source type and placement, and the result returns success, the saved
 * submission, field errors, the fields XML and captured customer and location details.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

using Microsoft.AspNetCore.Http;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

public class CustomFormFieldError
{
    public string Key { get; set; } = string.Empty;

    public CustomFormFieldError()
    {
    }

    public CustomFormFieldError(string? key, string message)
    {
        // A null key becomes an empty string, so Key is never null after this constructor runs.
        Key = key ?? string.Empty;
        Message = message;
    }

    public string? Message { get; set; }
}

public class CustomFormSubmitRequest
{
    public CustomForm? Form { get; set; }

    public IFormCollection? FormValues { get; set; }

    public CustomFormPageContext PageContext { get; set; } = new();

    public bool CaptchaValid { get; set; }

    public CustomFormSourceType SourceType { get; set; }

    public CustomFormPlacement? Placement { get; set; }
}

public class CustomFormSubmitResult
{
    public bool Success { get; set; }

    public CustomFormSubmission? Submission { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so callers can add errors or test Count without a
    /// null check.
    /// </summary>
    public IList<CustomFormFieldError> Errors { get; set; } = new List<CustomFormFieldError>();

    public string? ThankYouMessage { get; set; }

    public string? FieldsXml { get; set; }

    public string? CustomerName { get; set; }

    public string? CustomerEmail { get; set; }

    public string? CustomerPhone { get; set; }

    public int CountryId { get; set; }

    public int StateProvinceId { get; set; }
}
