// Stand-in for the J# runtime (vjslib): java.io, java.util and java.util.zip, which no package
// registry serves. Only the members TheTvDbScraper calls; the work is handed on to
// System.IO.Compression.
using System.Collections.Generic;
using SysZip = System.IO.Compression;

namespace java.util
{
    public interface Enumeration
    {
        bool hasMoreElements();
        object nextElement();
    }
}

namespace java.io
{
    public class InputStream
    {
        private readonly System.IO.Stream mStream;

        public InputStream(System.IO.Stream stream)
        {
            mStream = stream;
        }

        /// <summary>Reads up to buffer.Length bytes; -1 at the end of the data, as Java does.</summary>
        public int read(sbyte[] buffer)
        {
            if (buffer.Length == 0) return 0;
            byte[] bytes = new byte[buffer.Length];
            int len = mStream.Read(bytes, 0, bytes.Length);
            if (len <= 0) return -1;
            System.Buffer.BlockCopy(bytes, 0, buffer, 0, len);
            return len;
        }

        public void close()
        {
            mStream.Dispose();
        }
    }

    public class FileOutputStream
    {
        private readonly System.IO.FileStream mStream;

        public FileOutputStream(string path)
        {
            mStream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
        }

        public void write(sbyte[] buffer, int offset, int len)
        {
            byte[] bytes = new byte[len];
            System.Buffer.BlockCopy(buffer, offset, bytes, 0, len);
            mStream.Write(bytes, 0, len);
        }

        public void close()
        {
            mStream.Dispose();
        }
    }
}

namespace java.util.zip
{
    public class ZipEntry
    {
        internal readonly SysZip.ZipArchiveEntry Entry;

        internal ZipEntry(SysZip.ZipArchiveEntry entry)
        {
            Entry = entry;
        }

        public string getName()
        {
            return Entry.FullName;
        }

        public bool isDirectory()
        {
            return Entry.FullName.EndsWith("/");
        }
    }

    public class ZipFile
    {
        private readonly SysZip.ZipArchive mArchive;

        public ZipFile(string path)
        {
            // The archive is read into memory, so the file is not held open after this.
            byte[] data = System.IO.File.ReadAllBytes(path);
            mArchive = new SysZip.ZipArchive(new System.IO.MemoryStream(data), SysZip.ZipArchiveMode.Read);
        }

        public Enumeration entries()
        {
            List<object> list = new List<object>();
            foreach (SysZip.ZipArchiveEntry e in mArchive.Entries) list.Add(new ZipEntry(e));
            return new ListEnumeration(list);
        }

        public java.io.InputStream getInputStream(ZipEntry entry)
        {
            return new java.io.InputStream(entry.Entry.Open());
        }

        public void close()
        {
            mArchive.Dispose();
        }

        private class ListEnumeration : Enumeration
        {
            private readonly List<object> mItems;
            private int mNext;

            public ListEnumeration(List<object> items)
            {
                mItems = items;
            }

            public bool hasMoreElements()
            {
                return mNext < mItems.Count;
            }

            public object nextElement()
            {
                // Past the last entry this throws the list's ArgumentOutOfRangeException, where
                // Java's Enumeration.nextElement throws NoSuchElementException.
                return mItems[mNext++];
            }
        }
    }
}
