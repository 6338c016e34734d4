namespace MelveVo.Plugin.Misc.CustomForms.Domain
{
    /// <summary>
    /// Represents the type of content where the custom form appears.
    /// </summary>
    public enum CustomFormSourceType
    {
        /// <summary>
        /// The custom form is rendered on a regular page.
        /// </summary>
        Page = 0,

        /// <summary>
        /// The custom form is rendered inside a widget.
        /// </summary>
        Widget = 1
    }
}
