namespace MelveVo.Plugin.Misc.CustomForms.Domain
{
    /// <summary>
    /// Represents the type of item linked to a custom form placement.
    /// </summary>
    public enum CustomFormPlacementItemType
    {
        /// <summary>
        /// Product item.
        /// </summary>
        Product = 1,

        /// <summary>
        /// Category item.
        /// </summary>
        Category = 2,

        /// <summary>
        /// Manufacturer item.
        /// </summary>
        Manufacturer = 3,

        /// <summary>
        /// Topic/Information item.
        /// </summary>
        Topic = 4
    }
}
