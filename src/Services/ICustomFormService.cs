using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomForms.Services
{
    /// <summary>
    /// Represents the custom form service.
    /// </summary>
    public interface ICustomFormService
    {
        /// <summary>
        /// Get all custom forms
        /// </summary>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Custom forms</returns>
        Task<IPagedList<CustomForm>> GetAllFormsAsync(bool showHidden = false,
            int pageIndex = 0,
            int pageSize = int.MaxValue - 1);

        /// <summary>
        /// Get custom form by its name
        /// </summary>
        /// <param name="name">Custom form name</param>
        /// <returns>Custom form</returns>
        Task<CustomForm> GetFormByNameAsync(string name);

        /// <summary>
        /// Get custom form by id
        /// </summary>
        /// <param name="formId">Custom form id</param>
        /// <returns>Custom form</returns>
        Task<CustomForm> GetFormByIdAsync(int formId);

        /// <summary>
        /// Insert custom form
        /// </summary>
        /// <param name="form">Custom form</param>
        Task InsertFormAsync(CustomForm form);

        /// <summary>
        /// Update custom form
        /// </summary>
        /// <param name="form">Custom form</param>
        Task UpdateFormAsync(CustomForm form);

        /// <summary>
        /// Delete custom form
        /// </summary>
        /// <param name="form">Custom form</param>
        Task DeleteFormAsync(CustomForm form);

        /// <summary>
        /// Get custom form fields by custom form id
        /// </summary>
        /// <param name="formId">Custom form id</param>
        /// <returns>Custom form fields</returns>
        Task<IList<CustomFormField>> GetFieldsByFormIdAsync(int formId);

        /// <summary>
        /// Gets a field
        /// </summary>
        /// <param name="fieldId">Field identifier</param>
        /// <returns>Field</returns>
        Task<CustomFormField> GetFieldByIdAsync(int fieldId);

        /// <summary>
        /// Inserts a field
        /// </summary>
        /// <param name="field">Field</param>
        Task InsertFieldAsync(CustomFormField field);

        /// <summary>
        /// Updates a field
        /// </summary>
        /// <param name="field">Field</param>
        Task UpdateFieldAsync(CustomFormField field);

        /// <summary>
        /// Deletes a field
        /// </summary>
        /// <param name="field">Field</param>
        Task DeleteFieldAsync(CustomFormField field);

        /// <summary>
        /// Gets field values
        /// </summary>
        /// <param name="fieldId">Field identifier</param>
        /// <returns>Field values</returns>
        Task<IList<CustomFormFieldValue>> GetFieldValuesAsync(int fieldId);

        /// <summary>
        /// Gets a field value
        /// </summary>
        /// <param name="valueId">Field value identifier</param>
        /// <returns>Field value</returns>
        Task<CustomFormFieldValue> GetFieldValueByIdAsync(int valueId);

        /// <summary>
        /// Inserts a field value
        /// </summary>
        /// <param name="value">Field value</param>
        Task InsertFieldValueAsync(CustomFormFieldValue value);

        /// <summary>
        /// Updates a field value
        /// </summary>
        /// <param name="value">Field value</param>
        Task UpdateFieldValueAsync(CustomFormFieldValue value);

        /// <summary>
        /// Deletes a field value
        /// </summary>
        /// <param name="value">Field value</param>
        Task DeleteFieldValueAsync(CustomFormFieldValue value);

        /// <summary>
        /// Gets placements by form id
        /// </summary>
        /// <param name="formId">Form identifier</param>
        /// <returns>Placements</returns>
        Task<IList<CustomFormPlacement>> GetPlacementsByFormIdAsync(int formId);

        /// <summary>
        /// Gets all publish-enabled placements
        /// </summary>
        /// <returns>Placements</returns>
        Task<IList<CustomFormPlacement>> GetAllPublishedPlacementsAsync();

        /// <summary>
        /// Gets a placement
        /// </summary>
        /// <param name="placementId">Placement identifier</param>
        /// <returns>Placement</returns>
        Task<CustomFormPlacement> GetPlacementByIdAsync(int placementId);

        /// <summary>
        /// Inserts a placement
        /// </summary>
        /// <param name="placement">Placement</param>
        Task InsertPlacementAsync(CustomFormPlacement placement);

        /// <summary>
        /// Updates a placement
        /// </summary>
        /// <param name="placement">Placement</param>
        Task UpdatePlacementAsync(CustomFormPlacement placement);

        /// <summary>
        /// Deletes a placement and its items
        /// </summary>
        /// <param name="placement">Placement</param>
        Task DeletePlacementAsync(CustomFormPlacement placement);

        /// <summary>
        /// Gets placement count by form id
        /// </summary>
        /// <param name="formId">Form identifier</param>
        /// <returns>Count</returns>
        Task<int> GetPlacementCountByFormIdAsync(int formId);

        /// <summary>
        /// Gets placement items by placement id
        /// </summary>
        /// <param name="placementId">Placement identifier</param>
        /// <param name="entityType">Entity type</param>
        /// <returns>Items</returns>
        Task<IList<CustomFormPlacementItem>> GetPlacementItemsAsync(int placementId,
            CustomFormPlacementItemType? entityType = null);

        /// <summary>
        /// Gets placement items by placement ids
        /// </summary>
        /// <param name="placementIds">Placement identifiers</param>
        /// <returns>Items</returns>
        Task<IList<CustomFormPlacementItem>> GetPlacementItemsByPlacementIdsAsync(IList<int> placementIds);

        /// <summary>
        /// Gets a placement item
        /// </summary>
        /// <param name="itemId">Placement item identifier</param>
        /// <returns>Placement item</returns>
        Task<CustomFormPlacementItem> GetPlacementItemByIdAsync(int itemId);

        /// <summary>
        /// Inserts a placement item
        /// </summary>
        /// <param name="item">Placement item</param>
        Task InsertPlacementItemAsync(CustomFormPlacementItem item);

        /// <summary>
        /// Deletes a placement item
        /// </summary>
        /// <param name="item">Placement item</param>
        Task DeletePlacementItemAsync(CustomFormPlacementItem item);

        /// <summary>
        /// Gets all custom form submissions
        /// </summary>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="formId">Custom form identifier</param>
        /// <param name="createdFromUtc">Created date from (UTC); null to load all records</param>
        /// <param name="createdToUtc">Created date to (UTC); null to load all records</param>
        /// <param name="statusIds">Status identifiers; null to load all records</param>
        /// <param name="customerEmail">Search email</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Custom form submissions</returns>
        Task<IPagedList<CustomFormSubmission>> SearchSubmissionsAsync(int storeId = 0,
            int customerId = 0,
            int formId = 0,
            DateTime? createdFromUtc = null,
            DateTime? createdToUtc = null,
            IList<int> statusIds = null,
            string customerEmail = null,
            int pageIndex = 0,
            int pageSize = int.MaxValue);

        /// <summary>
        /// Gets a custom form submission
        /// </summary>
        /// <param name="submissionId">Custom form submission identifier</param>
        /// <returns>Custom form submission</returns>
        Task<CustomFormSubmission> GetSubmissionByIdAsync(int submissionId);

        /// <summary>
        /// Inserts a custom form submission
        /// </summary>
        /// <param name="submission">Custom form submission</param>
        Task InsertSubmissionAsync(CustomFormSubmission submission);

        /// <summary>
        /// Updates a custom form submission
        /// </summary>
        /// <param name="submission">Custom form submission</param>
        Task UpdateSubmissionAsync(CustomFormSubmission submission);

        /// <summary>
        /// Deletes a custom form submission
        /// </summary>
        /// <param name="submission">Custom form submission</param>
        Task DeleteSubmissionAsync(CustomFormSubmission submission);

        /// <summary>
        /// Mark uploaded files as sent.
        /// </summary>
        /// <param name="submission">Custom form submission</param>
        Task MarkUploadedFilesAsSentAsync(CustomFormSubmission submission);

        /// <summary>
        /// Deletes custom form submissions by customer id
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        Task DeleteSubmissionsByCustomerIdAsync(int customerId);

        /// <summary>
        /// Gets a count by submission for the specified ip-address
        /// </summary>
        /// <param name="customerIp">Customer ip-address</param>
        /// <param name="createdFromUtc">Created Date from (UTC)</param>
        /// <returns>Count</returns>
        Task<int> GetSubmissionCountByIpAsync(string customerIp, DateTime createdFromUtc);

        /// <summary>
        /// Gets a count by submission for the specified form id
        /// </summary>
        /// <param name="formId">Custom form id</param>
        /// <returns>Count</returns>
        Task<int> GetSubmissionCountByFormIdAsync(int formId);

        /// <summary>
        /// Check whether having any submissions at all
        /// </summary>
        /// <param name="customerId">Customer id</param>
        /// <param name="storeId">Store id</param>
        /// <returns>Custom form submissions</returns>
        Task<bool> HasSubmissionsAsync(int customerId, int storeId);

        /// <summary>
        /// Gets uploaded file GUIDs from values xml
        /// </summary>
        /// <param name="valuesXml">Values XML</param>
        /// <returns>File GUIDs</returns>
        IList<Guid> GetUploadedFileGuids(string valuesXml);
    }
}
