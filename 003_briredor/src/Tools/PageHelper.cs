using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace briredor.Tools
{
    /// <summary>
    /// Splits a list into pages of a fixed size and keeps the current page.
    /// </summary>
    public class PageHelper<T>
    {
        private readonly List<T> Source;

        public int PageSize { get; private set; }

        /// <summary>
        /// The index of the current page, from 0.
        /// </summary>
        public int Pageindex { get; private set; }

        /// <summary>
        /// The number of pages; 0 for an empty list.
        /// </summary>
        public int Pagecount => (Source.Count + PageSize - 1) / PageSize;

        /// <summary>
        /// The items of the current page.
        /// </summary>
        public ObservableCollection<T> CurrentDate => new ObservableCollection<T>(Page(Pageindex));

        public PageHelper(int pagesize, List<T> source, int pageindex)
        {
            PageSize = Math.Max(1, pagesize);
            Source = source ?? new List<T>();
            Pageindex = pageindex;
        }

        private List<T> Page(int index)
        {
            return Source.Skip(index * PageSize).Take(PageSize).ToList();
        }

        /// <summary>
        /// Makes page index current (kept within the pages) and returns its items.
        /// </summary>
        public List<T> PageGo(int index)
        {
            Pageindex = Math.Max(0, Math.Min(index, Pagecount - 1));
            return Page(Pageindex);
        }

        /// <summary>
        /// The page before the current one (the first page stays).
        /// </summary>
        public List<T> AgoPage()
        {
            return PageGo(Pageindex - 1);
        }

        /// <summary>
        /// The page after the current one (the last page stays).
        /// </summary>
        public List<T> NextPage()
        {
            return PageGo(Pageindex + 1);
        }
    }
}
