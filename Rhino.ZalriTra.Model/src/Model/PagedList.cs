/*
 * A list holding one page of items; TotalCount is set separately by the caller and is not tied to
 * Count.
 */
using System.Collections.Generic;

namespace Rhino.ZalriTra.Model
{
    public class PagedList<T> : List<T>
    {
        public int TotalCount { get; set; }
    }
}
