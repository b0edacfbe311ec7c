// Stand-in for Syncfusion.Compression.Base (commercial, not served): ZipArchive, a zip file built from streams.
// Handed on to System.IO.Compression: Save writes a real .zip with one entry per added item.
using System;
using System.Collections.Generic;
using System.IO;

namespace Syncfusion.Compression.Zip
{
    public class ZipArchive : IDisposable
    {
        private readonly List<(string Name, Stream Data, bool CloseStream)> items = new List<(string, Stream, bool)>();

        public CompressionLevel DefaultCompressionLevel { get; set; }

        /// <summary>
        /// Adds an entry whose content is read from <paramref name="data"/> (from its start) when the archive is saved.
        /// </summary>
        public void AddItem(string itemName, Stream data, bool closeStream, FileAttributes attributes)
        {
            items.Add((itemName, data, closeStream));
        }

        public void Save(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var zip = new System.IO.Compression.ZipArchive(file, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (var item in items)
                {
                    var entry = zip.CreateEntry(item.Name, System.IO.Compression.CompressionLevel.Optimal);
                    using (var target = entry.Open())
                    {
                        item.Data.Position = 0;
                        item.Data.CopyTo(target);
                    }
                }
            }
        }

        public void Close()
        {
            foreach (var item in items)
            {
                if (item.CloseStream)
                {
                    item.Data.Dispose();
                }
            }
            items.Clear();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
