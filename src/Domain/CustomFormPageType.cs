namespace MelveVo.Plugin.Misc.CustomForms.Domain
{
    /// <summary>
    /// Represents the type of page where the custom form is placed.
    /// </summary>
    public enum CustomFormPageType
    {
        /// <summary>
        /// Any page that doesn't match below criteria.
        /// </summary>
        Other = 0,

        /// <summary>
        /// Home page.
        /// </summary>
        Home = 1,

        /// <summary>
        /// Product page.
        /// </summary>
        Product = 2,

        /// <summary>
        /// Category page.
        /// </summary>
        Category = 3,

        /// <summary>
        /// Manufacturer page.
        /// </summary>
        Manufacturer = 4,

        /// <summary>
        /// Topic/Information page.
        /// </summary>
        Topic = 5
    }
}
