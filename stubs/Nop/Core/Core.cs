// Stand-in for the host's core types: base entity, paged list, contexts, helpers.
using System.Net.Mail;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core;

public abstract class BaseEntity { public int Id { get; set; } }

public interface IPagedList<T> : IList<T> { int TotalCount { get; } }

/// <summary>
/// Carries only TotalCount, unlike nopCommerce's PagedList, which also exposes page index, page
/// size and page counts.
/// </summary>
public class PagedList<T> : List<T>, IPagedList<T>
{
    public PagedList(IList<T> source, int pageIndex, int pageSize)
    {
        TotalCount = source.Count;
        AddRange(source.Skip((int)Math.Min((long)pageIndex * Math.Max(pageSize, 1), int.MaxValue)).Take(pageSize));
    }
    public int TotalCount { get; }
}

public interface IStoreContext { Task<Store> GetCurrentStoreAsync(); }

public interface IWorkContext
{
    Task<Customer> GetCurrentCustomerAsync();
    Task<Language> GetWorkingLanguageAsync();
}

public static class CommonHelper
{
    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email)) return false;
        try { return new MailAddress(email.Trim()).Address == email.Trim(); } catch (FormatException) { return false; }
    }
}
