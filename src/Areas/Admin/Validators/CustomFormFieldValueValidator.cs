/*
 * Validates the admin model for one field value: the name is required, and further rules come from
 * the CustomFormFieldValue entity's database mapping.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using FluentValidation;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Validators;

/// <summary>
/// Validator for field value model.
/// </summary>
public class CustomFormFieldValueValidator : BaseNopValidator<CustomFormFieldValueModel>
{
    public CustomFormFieldValueValidator(ILocalizationService localizationService)
    {
        // NotEmpty rejects null, empty and whitespace-only names.
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.FormFields.Values.Fields.Name.Required"));

        SetDatabaseValidationRules<CustomFormFieldValue>();
    }
}
