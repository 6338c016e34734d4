/*
 * Validates the admin form model. Name, page title and send-button caption are required, the CSS
 * class may hold only letters, digits, hyphens, underscores and spaces, and the SEO name is
 * length-capped. The CustomForm entity's database mapping supplies further rules.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using FluentValidation;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Validators;

/// <summary>
/// Validator for form model.
/// </summary>
public class CustomFormValidator : BaseNopValidator<CustomFormModel>
{
    public CustomFormValidator(ILocalizationService localizationService)
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.Forms.Fields.Name.Required"));

        RuleFor(x => x.PageTitle)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.Forms.Fields.PageTitle.Required"));

        RuleFor(x => x.SendButtonCaption)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.Forms.Fields.SendButtonCaption.Required"));

        // The anchored pattern accepts empty text and space-separated class lists: "btn primary-2"
        // passes, while "btn.primary" fails on the dot.
        RuleFor(x => x.CssClass)
            .Matches(@"^[-_a-zA-Z0-9 ]*$")
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.Forms.Fields.CssClass.NotValid"));

        RuleFor(x => x.SeName)
            .Length(0, NopSeoDefaults.SearchEngineNameLength)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.SEO.SeName.MaxLengthValidation"), NopSeoDefaults.SearchEngineNameLength);

        SetDatabaseValidationRules<CustomForm>();
    }
}
