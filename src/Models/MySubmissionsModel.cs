using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Models;

/// <summary>
/// Represents the My Submissions page model.
/// </summary>
public record MySubmissionsModel : BaseNopModel
{
    #region Ctor

    public MySubmissionsModel()
    {
        Submissions = [];
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets a list of customer submissions
    /// </summary>
    public IList<SubmissionInfoModel> Submissions { get; set; }
    
    #endregion

    #region Nested classes

    /// <summary>
    /// Represents a submission info model
    /// </summary>
    public record SubmissionInfoModel : BaseNopEntityModel
    {
        /// <summary>
        /// Gets or sets the form title
        /// </summary>
        public string FormTitle { get; set; }
        /// <summary>
        /// Gets or sets the submission status
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Gets or sets the creation date
        /// </summary>
        public DateTime CreatedOn { get; set; }
    }

    #endregion
}
