/*
 * Declares operations on a field-value XML string: reading fields, values or one field's values
 * back out, adding or removing a field to get a new string, building it from posted form data, and
 * checking it for warnings or conditions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Microsoft.AspNetCore.Http;

namespace MelveVo.Plugin.Misc.CustomForms.Services
{
    public interface ICustomFormFieldParser
    {
        Task<IList<CustomFormField>> ParseFieldsAsync(string fieldsXml);
        Task<IList<CustomFormFieldValue>> ParseFieldValuesAsync(string fieldsXml);
        Task<IList<string>> ParseValuesAsync(string fieldsXml, int fieldId);
        Task<string> AddFieldAsync(string fieldsXml, CustomFormField field, string value);
        Task<string> RemoveFieldAsync(string fieldsXml, CustomFormField field);
        Task<string> ParsePostedFieldsAsync(CustomForm form, IFormCollection formValues);
        Task<IList<CustomFormFieldError>> GetFieldWarningsAsync(string fieldsXml, int formId);
        /// <summary>
        /// The nullable result allows a third answer beyond met or not met.
        /// </summary>
        Task<bool?> IsConditionMetAsync(CustomFormField field, string selectedFieldsXml);
    }
}
