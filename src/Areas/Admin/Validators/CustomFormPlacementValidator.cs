/*
 * Validates an admin placement model by checking the zone that GetEffectiveWidgetZone returns and
 * capping AdminComment at 400 characters. The three zone rules are ordered so that each bad value
 * gets exactly one message: empty, then malformed, then well-formed but not supported.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Services;
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Validators;

/// <summary>
/// Validator for placement model.
/// </summary>
public class CustomFormPlacementValidator : BaseNopValidator<CustomFormPlacementModel>
{
    public CustomFormPlacementValidator(ILocalizationService localizationService)
    {
        // Each rule targets a method call rather than a property, so OverridePropertyName attaches
        // its error to the WidgetZone field.
        RuleFor(x => x.GetEffectiveWidgetZone())
            .NotEmpty()
            .OverridePropertyName("WidgetZone")
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.FormPlacements.Fields.WidgetZone.Required"));

        RuleFor(x => x.GetEffectiveWidgetZone())
            .Must(zone => string.IsNullOrWhiteSpace(zone) || CustomFormWidgetZones.IsValidZoneName(zone))
            .OverridePropertyName("WidgetZone")
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.FormPlacements.Fields.WidgetZone.InvalidFormat"));

        // Empty and malformed zones pass here because the rules above already report them, so this
        // message appears only for a well-formed name that IsSupportedZone rejects.
        RuleFor(x => x.GetEffectiveWidgetZone())
            .Must(zone => string.IsNullOrWhiteSpace(zone) || !CustomFormWidgetZones.IsValidZoneName(zone) || CustomFormWidgetZones.IsSupportedZone(zone))
            .OverridePropertyName("WidgetZone")
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.CustomForms.FormPlacements.Fields.WidgetZone.UnknownSystemZone"));

        RuleFor(x => x.AdminComment)
            .Length(0, 400);
    }
}
