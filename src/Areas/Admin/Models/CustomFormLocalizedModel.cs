/*
 * Holds one language's translations of a custom form's page texts and SEO fields, tied to that
 * language by LanguageId as ILocalizedLocaleModel requires.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models
{
    public class CustomFormLocalizedModel : ILocalizedLocaleModel
    {
        /// <summary>
        /// Ties every value below to a single language, so a form translated into several languages
        /// needs one instance per language.
        /// </summary>
        public int LanguageId { get; set; }

        /// <summary>
        /// Each NopResourceDisplayName key names the locale resource used as that field's label;
        /// every text property is nullable, so a field left untranslated can stay null.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.PageTitle")]
        public string? PageTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.Description")]
        public string? Description { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.ThankYouMessage")]
        public string? ThankYouMessage { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.SendButtonCaption")]
        public string? SendButtonCaption { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.SeName")]
        public string? SeName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.MetaKeywords")]
        public string? MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.MetaDescription")]
        public string? MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.MetaTitle")]
        public string? MetaTitle { get; set; }
    }
}
