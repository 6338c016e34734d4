/*
 * Declares turning a form's stored field XML into one display string; by default the separator is
 * an HTML line break.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Services
{
    public interface ICustomFormFieldFormatter
    {
        Task<string> FormatFieldsAsync(CustomForm form,
            string fieldsXml,
            string separator = "<br />",
            bool htmlEncode = true,
            bool allowHyperlinks = true);
    }
}
