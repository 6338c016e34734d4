// Stand-in for the host's async LINQ helpers over the in-memory tables.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data
{
    public static class AsyncQueryableExtensions
    {
        /// <summary>
        /// Each query runs synchronously on the in-memory source; the tasks only wrap finished
        /// results.
        /// </summary>
        public static async Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => source.ToList();
        public static async Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            predicate == null ? source.FirstOrDefault() : source.FirstOrDefault(predicate);
        public static async Task<int> CountAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            predicate == null ? source.Count() : source.Count(predicate);
        public static async Task<bool> AnyAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            predicate == null ? source.Any() : source.Any(predicate);
        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize) =>
            new PagedList<T>(source.ToList(), pageIndex, pageSize);
    }
}

namespace System.Linq
{
    public static class AwaitEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<T, TResult>(this IEnumerable<T> source, Func<T, Task<TResult>> selector)
        {
            foreach (var item in source) yield return await selector(item);
        }
    }
}
