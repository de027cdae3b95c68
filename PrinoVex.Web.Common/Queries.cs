using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Selects the items of a listing: a date range, an optional parent folder and the page size.
    /// </summary>
    public class ProviderQuery
    {
        public int PageSize { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string ParentID { get; set; }
    }

    /// <summary>
    /// Selects one item by its ID, optionally within its parent folder.
    /// </summary>
    public class ProviderSelect
    {
        public string ID { get; private set; }
        public string ParentID { get; set; }

        public ProviderSelect(string ID)
        {
            this.ID = ID;
        }
    }

    /// <summary>
    /// Pages of a listing: GetPageData gives the current page, HasNextPage tells whether another
    /// follows.
    /// </summary>
    public interface IPageIterator<T>
    {
        List<T> GetPageData();
        bool HasNextPage();
    }

    /// <summary>
    /// Iterates pages that a reader gives by page token; the reader returns the page and the token
    /// of the next page, null after the last.
    /// </summary>
    public class PageIterator<T> : IPageIterator<T>
    {
        public delegate List<T> ReadPage(string PageToken, out string NextPageToken);

        private readonly ReadPage Reader;
        private string PageToken;
        private bool Started;

        public PageIterator(ReadPage Reader)
        {
            this.Reader = Reader;
        }

        public List<T> GetPageData()
        {
            Started = true;
            return Reader(PageToken, out PageToken);
        }

        public bool HasNextPage()
        {
            return !Started || PageToken != null;
        }

        /// <summary>
        /// The items that ReadAll gives, read when the first page is asked for, in pages of
        /// PageSize (all in one page when PageSize is not positive).
        /// </summary>
        public static IPageIterator<T> Of(Func<IEnumerable<T>> ReadAll, int PageSize)
        {
            List<T> Items = null;
            return new PageIterator<T>((string PageToken, out string NextPageToken) =>
            {
                Items = Items ?? ReadAll().ToList();
                int Start = PageToken == null ? 0 : int.Parse(PageToken);
                int Size = PageSize > 0 ? PageSize : Items.Count;
                NextPageToken = Start + Size < Items.Count ? (Start + Size).ToString() : null;
                return Items.Skip(Start).Take(Size).ToList();
            });
        }
    }

    /// <summary>
    /// One chunk of a document's content; offsets are inclusive.
    /// </summary>
    public class ChunkData
    {
        public long ChunkIndex { get; set; }
        public int ChuckSize { get; private set; }
        public long StartOffset { get; set; }
        public long EndOffset { get; set; }
        public long FileSize { get; set; }
        public byte[] FileData { get; set; }
        public bool IsEOF { get; set; }

        public ChunkData(int ChunkSize, long FileSize)
        {
            this.ChuckSize = ChunkSize;
            this.FileSize = FileSize;
        }
    }
}
