/*
 * Sorts field control types into groups: those that take a list of predefined values, those that
 * can drive a condition, and those that allow only one choice.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Extensions;

public static class CustomFormFieldExtensions
{
    public static bool ShouldHaveValues(this CustomFormFieldControlType controlType)
    {
        // Free-input types return false; any other member, or an int with no matching member,
        // returns true.
        return controlType switch
        {
            CustomFormFieldControlType.TextBox
                or CustomFormFieldControlType.MultilineTextbox
                or CustomFormFieldControlType.Datepicker
                or CustomFormFieldControlType.FileUpload
                or CustomFormFieldControlType.ColorPicker => false,
            _ => true
        };
    }

    public static bool ShouldHaveValues(this CustomFormField field)
    {
        // A null field returns false instead of throwing.
        return field is not null && field.ControlType.ShouldHaveValues();
    }

    public static bool CanBeUsedAsCondition(this CustomFormField field)
    {
        if (field is null)
        {
            return false;
        }

        // ReadonlyCheckboxes has values but is excluded, so it can never serve as a condition.
        return field.ControlType.ShouldHaveValues() &&
               field.ControlType != CustomFormFieldControlType.ReadonlyCheckboxes;
    }

    public static bool IsSingleChoice(this CustomFormFieldControlType controlType)
    {
        // For example, RadioList gives true, and CheckboxList or TextBox gives false because
        // neither is listed here.
        return controlType
            is CustomFormFieldControlType.DropdownList
            or CustomFormFieldControlType.RadioList
            or CustomFormFieldControlType.ColorSquares
            or CustomFormFieldControlType.ImageSquares;
    }
}
