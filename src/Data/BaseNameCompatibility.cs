/*
 * Maps each of the plugin's six entity types to a prefixed database table name for the Nop data
 * layer, and overrides no column names.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class BaseNameCompatibility : INameCompatibility
{
    /// <summary>
    /// The expression-bodied getter builds a new dictionary on every read, so a caller that edits
    /// the result changes no other caller's mapping.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(CustomForm), "MelveVo_CustomForm" },
        { typeof(CustomFormField), "MelveVo_CustomFormField" },
        { typeof(CustomFormFieldValue), "MelveVo_CustomFormFieldValue" },
        { typeof(CustomFormPlacement), "MelveVo_CustomFormPlacement" },
        { typeof(CustomFormPlacementItem), "MelveVo_CustomFormPlacementItem" },
        { typeof(CustomFormSubmission), "MelveVo_CustomFormSubmission" }
    };

    /// <summary>
    /// Left empty, so no column name is overridden.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
