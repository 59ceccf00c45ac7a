/*
 * Command-line run of the storage. It parses a document kind and a view type, wraps each XML file
 * given after them as an upload, and processes the uploads for a new DSL, printing each message.
 * It then opens that DSL's index and prints every listing row as one JSON object per line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DigitalStorage;
using DSLCommon;
using DSLCommon.Add;
using Indexer.Implement.Search;
using Indexer.Implement.Storage;
using Newtonsoft.Json;
using SaciEntities.Sessions.Etc;
using SaciReferences.ConfigurationServices;

namespace Example
{
    /// <summary>
    /// Uploads XML files into a new DSL, then lists what was indexed:
    /// Example &lt;MetadataType&gt; &lt;ViewType&gt; &lt;file.xml&gt;...
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // A missing argument or an unknown enum name throws here, before any file is read.
            MetadataType type = Enum.Parse<MetadataType>(args[0]);
            ViewType viewType = Enum.Parse<ViewType>(args[1]);
            // A new GuidDSL on each run, so the index path built below differs on every run.
            ControlTagSaci ct = new ControlTagSaci { GuidDSL = Guid.NewGuid(), timeZone = TimeZoneInfo.Local.Id };

            // Each file is read whole as text, and ToList forces all reads now, so one unreadable
            // file throws before anything is processed.
            List<UploadDocument> documents = args.Skip(2).Select(file => new UploadDocument
            {
                fileName = Path.GetFileName(file),
                type = type,
                guidDocument = Guid.NewGuid().ToString(),
                fileDecompressed = File.ReadAllText(file)
            }).ToList();
            foreach (string message in new ViewerProvider().ProcessDocuments(documents, ct))
            {
                Console.WriteLine(message);
            }

            // Same setting and folder layout as DigitalStorage, indexLocationPath/guidDSL. A
            // missing setting yields null and Path.Combine then throws ArgumentNullException,
            // while a non-text value fails the cast.
            string pathIndex = (string)new ConfigurationClient().GetValue("DigitalStorage", "AppSettings", "indexLocationPath");
            using (IndexStorage storage = new IndexStorage(Path.Combine(pathIndex, ct.GuidDSL.ToString())))
            {
                // GetAllDocuments returns an empty list when no index exists yet in that folder,
                // so nothing is printed.
                foreach (PVResult row in new ViewerProvider(viewType).GetHeaderFromDocuments(DocumentSearcher.GetAllDocuments(storage)))
                {
                    Console.WriteLine(JsonConvert.SerializeObject(row));
                }
            }
        }
    }
}
