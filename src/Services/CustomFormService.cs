/*
 * Stores and reads a forms plugin's data: forms, their fields and field values, placements with
 * their items, and submissions, each through its own repository. Storefront form listing is
 * narrowed by the published flag, ACL and store mapping unless hidden records are asked for. Field
 * and field-value lists are cached per form and per field in the static cache, and the deletes
 * here clear cache entries by key prefix. Deleting a form first gathers its field and value ids so
 * dependent pictures, URL records, localized properties, store mappings and ACL records can be
 * removed. Submissions keep their answers as XML, from which uploaded-file GUIDs are read to tag
 * or delete the linked downloads through a per-submission marker kept in the download's URL.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Data;
using Nop.Services.Seo;
using Nop.Services.Stores;
using System.Xml;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

public class CustomFormService : ICustomFormService
{
    #region Fields

    private readonly IRepository<CustomForm> _formRepository;
    private readonly IRepository<CustomFormField> _fieldRepository;
    private readonly IRepository<CustomFormFieldValue> _fieldValueRepository;
    private readonly IRepository<CustomFormPlacement> _placementRepository;
    private readonly IRepository<CustomFormPlacementItem> _placementItemRepository;
    private readonly IRepository<CustomFormSubmission> _submissionRepository;
    private readonly IRepository<UrlRecord> _urlRecordRepository;
    private readonly IRepository<Nop.Core.Domain.Localization.LocalizedProperty> _localizedPropertyRepository;
    private readonly IRepository<Nop.Core.Domain.Stores.StoreMapping> _storeMappingRepository;
    private readonly IRepository<Nop.Core.Domain.Security.AclRecord> _aclRecordRepository;
    /// <summary>
    /// Used only by MarkUploadedFilesAsSentAsync, which updates downloads straight through the
    /// repository rather than through the download service.
    /// </summary>
    private readonly IRepository<Nop.Core.Domain.Media.Download> _downloadRepository;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IPictureService _pictureService;
    private readonly IDownloadService _downloadService;
    /// <summary>
    /// Holds the cached field and field-value lists and is cleared by prefix on form, field and
    /// placement deletion.
    /// </summary>
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IAclService _aclService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly CatalogSettings _catalogSettings;

    #endregion

    #region Ctor

    public CustomFormService(
        IRepository<CustomForm> formRepository,
        IRepository<CustomFormField> fieldRepository,
        IRepository<CustomFormFieldValue> fieldValueRepository,
        IRepository<CustomFormPlacement> placementRepository,
        IRepository<CustomFormPlacementItem> placementItemRepository,
        IRepository<CustomFormSubmission> submissionRepository,
        IRepository<UrlRecord> urlRecordRepository,
        IRepository<Nop.Core.Domain.Localization.LocalizedProperty> localizedPropertyRepository,
        IRepository<Nop.Core.Domain.Stores.StoreMapping> storeMappingRepository,
        IRepository<Nop.Core.Domain.Security.AclRecord> aclRecordRepository,
        IRepository<Nop.Core.Domain.Media.Download> downloadRepository,
        IUrlRecordService urlRecordService,
        IPictureService pictureService,
        IDownloadService downloadService,
        IStaticCacheManager staticCacheManager,
        IAclService aclService,
        IStoreMappingService storeMappingService,
        IStoreContext storeContext,
        IWorkContext workContext,
        CatalogSettings catalogSettings)
    {
        _formRepository = formRepository;
        _fieldRepository = fieldRepository;
        _fieldValueRepository = fieldValueRepository;
        _placementRepository = placementRepository;
        _placementItemRepository = placementItemRepository;
        _submissionRepository = submissionRepository;
        _urlRecordRepository = urlRecordRepository;
        _localizedPropertyRepository = localizedPropertyRepository;
        _storeMappingRepository = storeMappingRepository;
        _aclRecordRepository = aclRecordRepository;
        _downloadRepository = downloadRepository;
        _urlRecordService = urlRecordService;
        _pictureService = pictureService;
        _downloadService = downloadService;
        _staticCacheManager = staticCacheManager;
        _aclService = aclService;
        _storeMappingService = storeMappingService;
        _storeContext = storeContext;
        _workContext = workContext;
        _catalogSettings = catalogSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Caps a string at maxLength characters; null and empty strings come back unchanged. For
    /// example, "abcdef" with a limit of 4 becomes "abcd", and a 3-character value is returned as
    /// is.
    /// </summary>
    private static string Truncate(string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            return value;

        return value[..maxLength];
    }

    /// <summary>
    /// Deletes the picture referenced by a Field Value
    /// </summary>
    /// <param name="value">CustomFormFieldValue</param>
    private async Task DeleteValuePictureAsync(CustomFormFieldValue value)
    {
        // The property pattern also rejects a null value, so callers can pass any value without
        // their own null or zero check.
        if (value is not { PictureId: > 0 })
            return;

        // The picture may already be gone, so a missing record is skipped rather than treated as
        // an error.
        var picture = await _pictureService.GetPictureByIdAsync(value.PictureId);
        if (picture != null)
            await _pictureService.DeletePictureAsync(picture);
    }

    #endregion

    #region Custom Forms

    /// <inheritdoc />
    public virtual async Task<IPagedList<CustomForm>> GetAllFormsAsync(bool showHidden = false, int pageIndex = 0, int pageSize = int.MaxValue - 1)
    {
        // A caller passing int.MaxValue explicitly is given the same page size as the default,
        // int.MaxValue - 1.
        if (pageSize == int.MaxValue)
            pageSize = int.MaxValue - 1;

        var query = _formRepository.Table;

        // With showHidden set, every form is returned with no published, ACL or store filtering,
        // which suits the admin side.
        if (!showHidden)
        {
            query = query.Where(f => f.Published);

            if (!_catalogSettings.IgnoreAcl)
            {
                var customer = await _workContext.GetCurrentCustomerAsync();
                // Narrows the query to forms whose ACL records allow the current customer's roles.
                query = await _aclService.ApplyAcl(query, customer);
            }

            if (!_catalogSettings.IgnoreStoreLimitations)
            {
                var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
                // The store mapping filter is applied only when the current store has a real id.
                if (storeId > 0)
                    query = await _storeMappingService.ApplyStoreMapping(query, storeId);
            }
        }

        // Id breaks ties between equal display orders, so paging stays stable across requests.
        query = query.OrderBy(f => f.DisplayOrder).ThenBy(f => f.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <inheritdoc />
    public virtual async Task<CustomForm> GetFormByNameAsync(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        // Names are matched after trimming, so " contact " looks up "contact"; a blank or
        // whitespace name returns null without a query.
        name = name.Trim();

        return await _formRepository.Table.FirstOrDefaultAsync(f => f.Name == name);
    }

    /// <inheritdoc />
    public virtual async Task<CustomForm> GetFormByIdAsync(int formId)
    {
        // An id of 0 never names a stored record, so it returns null without reaching the
        // repository.
        if (formId == 0)
            return null;

        // The key factory returns default, leaving the choice of cache key to the repository;
        // placement items and submissions pass null here instead.
        return await _formRepository.GetByIdAsync(formId, cache => default);
    }

    /// <inheritdoc />
    public virtual async Task InsertFormAsync(CustomForm form)
    {
        ArgumentNullException.ThrowIfNull(form);
        await _formRepository.InsertAsync(form);
    }

    /// <inheritdoc />
    public virtual async Task UpdateFormAsync(CustomForm form)
    {
        ArgumentNullException.ThrowIfNull(form);
        await _formRepository.UpdateAsync(form);
    }

    /// <inheritdoc />
    public virtual async Task DeleteFormAsync(CustomForm form)
    {
        ArgumentNullException.ThrowIfNull(form);

        // Field and value ids are read before anything is deleted, because the localized-property
        // cleanup below needs them.
        var fields = await _fieldRepository.Table
            .Where(f => f.CustomFormId == form.Id)
            .ToListAsync();
        var fieldIds = fields.Select(f => f.Id).ToList();

        // When the form has no fields, the value query is skipped and an empty list is used.
        var values = fieldIds.Count > 0
            ? await _fieldValueRepository.Table
                .Where(v => fieldIds.Contains(v.CustomFormFieldId))
                .ToListAsync()
            : [];
        var valueIds = values.Select(v => v.Id).ToList();

        // Each value's picture is removed one at a time through the picture service.
        foreach (var value in values)
            await DeleteValuePictureAsync(value);

        // URL records are matched by entity name and form id and removed through the URL record
        // service, and only when some exist.
        var urlRecords = await _urlRecordRepository.GetAllAsync(query =>
            query.Where(u => u.EntityName == "CustomForm" && u.EntityId == form.Id), null);
        if (urlRecords.Any())
            await _urlRecordService.DeleteUrlRecordsAsync(urlRecords);

        await _localizedPropertyRepository.DeleteAsync(lp =>
            lp.LocaleKeyGroup == "CustomForm" && lp.EntityId == form.Id);

        // Field and value localized properties are deleted only when there are ids, so no query is
        // built with an empty id list.
        if (fieldIds.Count > 0)
            await _localizedPropertyRepository.DeleteAsync(lp =>
                lp.LocaleKeyGroup == "CustomFormField" && fieldIds.Contains(lp.EntityId));

        if (valueIds.Count > 0)
            await _localizedPropertyRepository.DeleteAsync(lp =>
                lp.LocaleKeyGroup == "CustomFormFieldValue" && valueIds.Contains(lp.EntityId));

        await _storeMappingRepository.DeleteAsync(sm =>
            sm.EntityName == "CustomForm" && sm.EntityId == form.Id);

        await _aclRecordRepository.DeleteAsync(acl =>
            acl.EntityName == "CustomForm" && acl.EntityId == form.Id);

        // The form row is removed only after all records that point to it have been handled.
        await _formRepository.DeleteAsync(form);

        // Cached form data is cleared by prefix after the delete, so later reads do not see the
        // removed form.
        await _staticCacheManager.RemoveByPrefixAsync(CustomFormsDefaults.FormsPrefix);
    }

    #endregion

    #region Fields

    /// <inheritdoc />
    public virtual async Task<IList<CustomFormField>> GetFieldsByFormIdAsync(int formId)
    {
        // Form id 0 gives an empty list and nothing is cached for it.
        if (formId == 0)
            return [];

        // The cache key is built from the form id, so each form's ordered field list is cached on
        // its own.
        var key = _staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.FieldsCacheKey, formId);
        return await _staticCacheManager.GetAsync(key, async () =>
            await _fieldRepository.Table
                .Where(f => f.CustomFormId == formId)
                .OrderBy(f => f.DisplayOrder).ThenBy(f => f.Id)
                .ToListAsync());
    }

    /// <inheritdoc />
    public virtual async Task<CustomFormField> GetFieldByIdAsync(int fieldId)
    {
        if (fieldId == 0)
            return null;

        return await _fieldRepository.GetByIdAsync(fieldId, cache => default);
    }

    /// <inheritdoc />
    public virtual async Task InsertFieldAsync(CustomFormField field)
    {
        ArgumentNullException.ThrowIfNull(field);
        await _fieldRepository.InsertAsync(field);
    }

    /// <inheritdoc />
    public virtual async Task UpdateFieldAsync(CustomFormField field)
    {
        ArgumentNullException.ThrowIfNull(field);
        await _fieldRepository.UpdateAsync(field);
    }

    /// <inheritdoc />
    public virtual async Task DeleteFieldAsync(CustomFormField field)
    {
        // Each value's picture is removed before the field row, while the values can still be
        // found by field id.
        ArgumentNullException.ThrowIfNull(field);

        // remove picture attachments of the field's values
        var values = await _fieldValueRepository.Table
            .Where(v => v.CustomFormFieldId == field.Id)
            .ToListAsync();
        foreach (var value in values)
            await DeleteValuePictureAsync(value);

        await _fieldRepository.DeleteAsync(field);

        // Clears every cached per-form field list, not just this form's.
        await _staticCacheManager.RemoveByPrefixAsync(CustomFormsDefaults.FieldsByFormPrefix);
    }

    #endregion

    #region Field values

    /// <inheritdoc />
    public virtual async Task<IList<CustomFormFieldValue>> GetFieldValuesAsync(int fieldId)
    {
        // Field id 0 gives an empty list and nothing is cached for it.
        if (fieldId == 0)
            return [];

        // Values are cached per field id, ordered by display order and then id.
        var key = _staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.FieldValuesCacheKey, fieldId);
        return await _staticCacheManager.GetAsync(key, async () =>
            await _fieldValueRepository.Table
                .Where(v => v.CustomFormFieldId == fieldId)
                .OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id)
                .ToListAsync());
    }

    /// <inheritdoc />
    public virtual async Task<CustomFormFieldValue> GetFieldValueByIdAsync(int valueId)
    {
        if (valueId == 0)
            return null;

        return await _fieldValueRepository.GetByIdAsync(valueId, cache => default);
    }

    /// <inheritdoc />
    public virtual async Task InsertFieldValueAsync(CustomFormFieldValue value)
    {
        ArgumentNullException.ThrowIfNull(value);
        await _fieldValueRepository.InsertAsync(value);
    }

    /// <inheritdoc />
    public virtual async Task UpdateFieldValueAsync(CustomFormFieldValue value)
    {
        ArgumentNullException.ThrowIfNull(value);
        await _fieldValueRepository.UpdateAsync(value);
    }

    /// <inheritdoc />
    public virtual async Task DeleteFieldValueAsync(CustomFormFieldValue value)
    {
        ArgumentNullException.ThrowIfNull(value);

        // The picture goes first, while the value still holds its PictureId.
        await DeleteValuePictureAsync(value);
        await _fieldValueRepository.DeleteAsync(value);
    }

    #endregion

    #region Placements

    /// <inheritdoc />
    public virtual async Task<IList<CustomFormPlacement>> GetPlacementsByFormIdAsync(int formId)
    {
        if (formId == 0)
            return [];

        return await _placementRepository.Table
            .Where(p => p.CustomFormId == formId)
            .OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
            .ToListAsync();
    }

    /// <inheritdoc />
    public virtual async Task<IList<CustomFormPlacement>> GetAllPublishedPlacementsAsync()
    {
        // Returns published placements of every form, ordered by display order and then id.
        return await _placementRepository.Table
            .Where(p => p.Published)
            .OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
            .ToListAsync();
    }

    /// <inheritdoc />
    public virtual async Task<CustomFormPlacement> GetPlacementByIdAsync(int placementId)
    {
        if (placementId == 0)
            return null;

        return await _placementRepository.GetByIdAsync(placementId, cache => default);
    }

    /// <inheritdoc />
    public virtual async Task InsertPlacementAsync(CustomFormPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);

        // The widget zone is cut to 100 characters before saving, on both insert and update.
        placement.WidgetZone = Truncate(placement.WidgetZone, 100);

        await _placementRepository.InsertAsync(placement);
    }

    /// <inheritdoc />
    public virtual async Task UpdatePlacementAsync(CustomFormPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);

        placement.WidgetZone = Truncate(placement.WidgetZone, 100);

        await _placementRepository.UpdateAsync(placement);
    }

    /// <inheritdoc />
    public virtual async Task DeletePlacementAsync(CustomFormPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(placement);

        await _placementRepository.DeleteAsync(placement);
        // Clears every cached entry under the widget-by-zone prefix once the placement row is
        // gone.
        await _staticCacheManager.RemoveByPrefixAsync(CustomFormsDefaults.WidgetByZonePrefix);
    }

    /// <inheritdoc />
    public virtual async Task<int> GetPlacementCountByFormIdAsync(int formId)
    {
        if (formId == 0)
            return 0;

        // Counts all placements of the form, published or not.
        return await _placementRepository.Table.CountAsync(p => p.CustomFormId == formId);
    }

    /// <inheritdoc />
    public virtual async Task<IList<CustomFormPlacementItem>> GetPlacementItemsAsync(int placementId, CustomFormPlacementItemType? entityType = null)
    {
        if (placementId == 0)
            return [];

        // All items of the placement, optionally narrowed to one entity type.
        var query = _placementItemRepository.Table.Where(i => i.CustomFormPlacementId == placementId);

        if (entityType.HasValue)
        {
            // The enum is turned into its integer before the query, so the filter compares against
            // the stored EntityTypeId column.
            var entityTypeId = (int)entityType.Value;
            query = query.Where(i => i.EntityTypeId == entityTypeId);
        }

        return await query.OrderBy(i => i.Id).ToListAsync();
    }

    /// <inheritdoc />
    public virtual async Task<IList<CustomFormPlacementItem>> GetPlacementItemsByPlacementIdsAsync(IList<int> placementIds)
    {
        // A null or empty id list returns an empty list without a query.
        if (placementIds is not { Count: > 0 })
            return [];

        // Duplicate ids are dropped before building the Contains filter; the items come back in no
        // set order.
        var ids = placementIds.Distinct().ToList();

        return await _placementItemRepository.Table
            .Where(i => ids.Contains(i.CustomFormPlacementId))
            .ToListAsync();
    }

    /// <inheritdoc />
    public virtual async Task<CustomFormPlacementItem> GetPlacementItemByIdAsync(int itemId)
    {
        if (itemId == 0)
            return null;

        return await _placementItemRepository.GetByIdAsync(itemId, null);
    }

    /// <inheritdoc />
    public virtual async Task InsertPlacementItemAsync(CustomFormPlacementItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        await _placementItemRepository.InsertAsync(item);
    }

    /// <inheritdoc />
    public virtual async Task DeletePlacementItemAsync(CustomFormPlacementItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        await _placementItemRepository.DeleteAsync(item);
    }

    #endregion

    #region Submissions

    /// <inheritdoc />
    public virtual async Task<IPagedList<CustomFormSubmission>> SearchSubmissionsAsync(int storeId = 0, int customerId = 0,
        int formId = 0, DateTime? createdFromUtc = null, DateTime? createdToUtc = null, IList<int> statusIds = null,
        string customerEmail = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        // Each filter below is applied only when its argument is set; zero ids, null dates, an
        // empty status list and a blank email leave the query unfiltered on that field.
        var query = _submissionRepository.Table;

        if (storeId > 0)
            query = query.Where(s => s.StoreId == storeId);

        if (customerId > 0)
            query = query.Where(s => s.CustomerId == customerId);

        if (formId > 0)
            query = query.Where(s => s.CustomFormId == formId);

        // Both date bounds are inclusive, so a submission created exactly at createdFromUtc or
        // createdToUtc is included.
        if (createdFromUtc.HasValue)
            query = query.Where(s => createdFromUtc.Value <= s.CreatedOnUtc);

        if (createdToUtc.HasValue)
            query = query.Where(s => createdToUtc.Value >= s.CreatedOnUtc);

        if (statusIds is { Count: > 0 })
            query = query.Where(s => statusIds.Contains(s.StatusId));

        if (!string.IsNullOrWhiteSpace(customerEmail))
        {
            customerEmail = customerEmail.Trim();
            // The trimmed email is matched as a substring, so "example" finds any stored email
            // that contains it.
            query = query.Where(s => s.CustomerEmail != null && s.CustomerEmail.Contains(customerEmail));
        }

        // Newest submissions come first, with the higher id first when creation times are equal.
        query = query.OrderByDescending(s => s.CreatedOnUtc).ThenByDescending(s => s.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <inheritdoc />
    public virtual async Task<CustomFormSubmission> GetSubmissionByIdAsync(int submissionId)
    {
        if (submissionId == 0)
            return null;

        return await _submissionRepository.GetByIdAsync(submissionId, null);
    }

    /// <inheritdoc />
    public virtual async Task InsertSubmissionAsync(CustomFormSubmission submission)
    {
        ArgumentNullException.ThrowIfNull(submission);

        // Each text value is cut to its limit before insert; for example a 300-character customer
        // name is stored as its first 200 characters. The 45-character IP limit fits the longest
        // textual IPv6 address.
        submission.FormName = Truncate(submission.FormName, 200);
        submission.FormTitle = Truncate(submission.FormTitle, 400);
        submission.CustomerName = Truncate(submission.CustomerName, 200);
        submission.CustomerEmail = Truncate(submission.CustomerEmail, 255);
        submission.CustomerPhone = Truncate(submission.CustomerPhone, 100);
        submission.CustomerIp = Truncate(submission.CustomerIp, 45);
        submission.WidgetZone = Truncate(submission.WidgetZone, 100);
        submission.PageUrl = Truncate(submission.PageUrl, CustomFormsDefaults.MaxPageUrlLength);

        await _submissionRepository.InsertAsync(submission);
    }

    /// <inheritdoc />
    public virtual async Task UpdateSubmissionAsync(CustomFormSubmission submission)
    {
        ArgumentNullException.ThrowIfNull(submission);

        await _submissionRepository.UpdateAsync(submission);
    }

    /// <inheritdoc />
    public virtual async Task DeleteSubmissionAsync(CustomFormSubmission submission)
    {
        ArgumentNullException.ThrowIfNull(submission);

        // The marker depends on the submission id, so it can only be matched once the submission
        // has been saved and tagged.
        var marker = CustomFormsDefaults.GetSubmissionUploadMarker(submission.Id);

        foreach (var guid in GetUploadedFileGuids(submission.ValuesXml))
        {
            var download = await _downloadService.GetDownloadByGuidAsync(guid);
            // A download is deleted only if it is stored locally and its DownloadUrl equals
            // exactly this submission's marker; downloads with any other marker are left in place.
            if (download != null && !download.UseDownloadUrl && string.Equals(download.DownloadUrl, marker, StringComparison.Ordinal))
                await _downloadService.DeleteDownloadAsync(download);
        }

        // The submission row is removed after its tagged downloads, while ValuesXml is still at
        // hand.
        await _submissionRepository.DeleteAsync(submission);
    }

    /// <inheritdoc />
    public virtual async Task MarkUploadedFilesAsSentAsync(CustomFormSubmission submission)
    {
        ArgumentNullException.ThrowIfNull(submission);

        // Must run after the submission is inserted, since the marker is built from submission.Id.
        var marker = CustomFormsDefaults.GetSubmissionUploadMarker(submission.Id);

        foreach (var guid in GetUploadedFileGuids(submission.ValuesXml))
        {
            var download = await _downloadService.GetDownloadByGuidAsync(guid);
            // Only locally stored downloads whose DownloadUrl starts with the shared marker prefix
            // are retagged; missing downloads, URL-based ones and those with any other DownloadUrl
            // are skipped.
            if (download == null || download.UseDownloadUrl || download.DownloadUrl?.StartsWith(CustomFormsDefaults.DownloadMarkerPrefix, StringComparison.Ordinal) != true)
                continue;

            // Writing the per-submission marker into DownloadUrl is what lets
            // DeleteSubmissionAsync later find and remove these files.
            download.DownloadUrl = marker;
            // The second argument turns off the entity-updated event for this write.
            await _downloadRepository.UpdateAsync(download, false);
        }
    }

    /// <inheritdoc />
    public virtual async Task DeleteSubmissionsByCustomerIdAsync(int customerId)
    {
        if (customerId == 0)
            return;

        // Submissions are loaded and deleted one by one, so each goes through
        // DeleteSubmissionAsync and its download cleanup.
        var submissions = await _submissionRepository.Table
            .Where(s => s.CustomerId == customerId)
            .ToListAsync();

        foreach (var submission in submissions)
            await DeleteSubmissionAsync(submission);
    }

    /// <inheritdoc />
    public virtual async Task<int> GetSubmissionCountByIpAsync(string customerIp, DateTime createdFromUtc)
    {
        // A null or empty IP returns 0 without a query.
        if (string.IsNullOrEmpty(customerIp))
            return 0;

        // Counts submissions from this IP created at or after createdFromUtc; for example, passing
        // one hour ago counts the last hour's submissions.
        return await _submissionRepository.Table
            .CountAsync(s => s.CustomerIp == customerIp && s.CreatedOnUtc >= createdFromUtc);
    }

    #endregion

    #region Submission counts

    /// <inheritdoc />
    public virtual async Task<int> GetSubmissionCountByFormIdAsync(int formId)
    {
        if (formId == 0)
            return 0;

        // Counts every submission of the form across all stores.
        return await _submissionRepository.Table.CountAsync(s => s.CustomFormId == formId);
    }

    /// <inheritdoc />
    public virtual async Task<bool> HasSubmissionsAsync(int customerId, int storeId)
    {
        if (customerId == 0)
            return false;

        // A storeId of 0 means any store; otherwise only submissions from that store count.
        return await _submissionRepository.Table.AnyAsync(s => s.CustomerId == customerId && (storeId == 0 || s.StoreId == storeId));
    }

    #endregion

    #region Utilities

    /// <inheritdoc />
    public virtual IList<Guid> GetUploadedFileGuids(string valuesXml)
    {
        // Always returns a list, empty when the XML is null, empty or fails to parse.
        var guids = new List<Guid>();

        if (string.IsNullOrEmpty(valuesXml))
            return guids;

        try
        {
            var document = new XmlDocument();
            document.LoadXml(valuesXml);

            // The type attribute holds the control type as its integer text, so the enum is turned
            // into the same string form for comparison.
            var fileFieldType = ((int)CustomFormFieldControlType.FileUpload).ToString();

            // Field elements are found at any depth in the document.
            foreach (XmlNode fieldNode in document.SelectNodes("//CustomFormField"))
            {
                // Fields without attributes or a type attribute, or of any other control type, are
                // skipped; the attribute text is trimmed before comparison.
                if (fieldNode.Attributes?[CustomFormNames.Xml.TYPE_ATTRIBUTE_NAME]?.InnerText.Trim() != fileFieldType)
                    continue;

                // Each value element's trimmed text is parsed as a GUID; unparsable text and
                // Guid.Empty are skipped, and repeated GUIDs are kept once, so two value nodes
                // with the same GUID give one entry.
                foreach (XmlNode item in fieldNode.SelectNodes("CustomFormFieldValue"))
                    if (Guid.TryParse(item.InnerText.Trim(), out var guid) && guid != Guid.Empty && !guids.Contains(guid))
                        guids.Add(guid);
            }
        }
        catch
        {
            // ignore malformed xml
        }

        // If LoadXml throws, the exception is swallowed and the list comes back empty.
        return guids;
    }

    #endregion
}
