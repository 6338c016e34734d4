/*
 * Validates the admin model for a custom form field. The name must not be empty, the query string
 * key may hold only ASCII letters, digits and underscores, and rules derived from the database
 * schema of the form field entity are added. Error messages come from localized resources.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Validators
{
    public class CustomFormFieldValidator : BaseNopValidator<CustomFormFieldModel>
    {
        #region Ctor

        public CustomFormFieldValidator(ILocalizationService localizationService)
        {
            RuleFor(field => field.Name)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomForms.Admin.Field.Name.Required"));

            // A null key passes, but an empty string fails because the pattern needs at least one
            // character.
            RuleFor(field => field.QueryStringKey)
                .Matches("^[a-zA-Z0-9_]+$")
                .WithMessageAwait(localizationService.GetResourceAsync(
                    "MelveVo.Plugin.Misc.CustomForms.Admin.Field.QueryStringKey.InvalidFormat"));

            SetDatabaseValidationRules<CustomFormField>();
        }

        #endregion
    }
}
