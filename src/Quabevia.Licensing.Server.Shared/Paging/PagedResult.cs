/*
 * Wraps one page of items with its index; Items keeps the sequence passed in without copying it,
 * and Empty is one shared page 0 with no items.
 */
using System.Collections.Generic;

namespace Quabevia.Licensing.Server.Shared.Paging
{
    /// <summary>
    /// Provides a collection of paged result
    /// </summary>
    public class PagedResult<T>
    {
        public static PagedResult<T> Empty { get; } = new PagedResult<T>(0, System.Array.Empty<T>());

        public PagedResult(int pageIndex, IEnumerable<T> items)
        {
            PageIndex = pageIndex;
            Items = items;
        }

        public int PageIndex { get; }

        public IEnumerable<T> Items { get; }
    }
}
