namespace MelveVo.Plugin.Misc.CustomForms.Domain
{
    #region Enums

    /// <summary>
    /// Represents the control type for a custom form field
    /// </summary>
    public enum CustomFormFieldControlType
    {
        /// <summary>
        /// Dropdown list
        /// </summary>
        DropdownList = 1,

        /// <summary>
        /// Radio list
        /// </summary>
        RadioList = 2,

        /// <summary>
        /// Checkboxes (multiple selection)
        /// </summary>
        Checkboxes = 3,

        /// <summary>
        /// Textbox
        /// </summary>
        TextBox = 4,

        /// <summary>
        /// Multiline textbox
        /// </summary>
        MultilineTextbox = 10,

        /// <summary>
        /// Datepicker
        /// </summary>
        Datepicker = 20,

        /// <summary>
        /// File upload
        /// </summary>
        FileUpload = 30,

        /// <summary>
        /// Color squares (single selection)
        /// </summary>
        ColorSquares = 40,

        /// <summary>
        /// Image squares (single selection)
        /// </summary>
        ImageSquares = 45,

        /// <summary>
        /// Readonly checkboxes (multiple selection, readonly)
        /// </summary>
        ReadonlyCheckboxes = 50,

        /// <summary>
        /// Color picker
        /// </summary>
        ColorPicker = 100
    }

    /// <summary>
    /// Represents the validation type for a custom form field
    /// </summary>
    public enum CustomFormFieldValidationType
    {
        /// <summary>
        /// No validation
        /// </summary>
        None = 0,

        /// <summary>
        /// URL validation
        /// </summary>
        Url = 1,

        /// <summary>
        /// Email validation
        /// </summary>
        Email = 2
    }

    public enum CustomFormPhoneFieldType
    {
    }

    public enum CustomFormFieldDescriptionPosition
    {
    }

    #endregion
}
