// Stand-in for the cloud services (Google Workspace, Microsoft 365, an Exchange server, a Domino
// server), which can't be had here. A tenant is a folder:
//   users.json                               the user list: [{ "Email", "FirstName", "LastName" }]
//   <email>/<collection>/<id>.json           one folder or item: a TenantItem holding the service's
//                                            own object as JSON
//   <email>/<collection>/<id>.bin            the content of a document
//   settings.json                            optional settings of the tenant, e.g. { "MaxMessageSize": 36700160 }
// A collection is a name the provider chooses, e.g. "Messages" or "Labels".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tenant
{
    /// <summary>
    /// One user of the tenant.
    /// </summary>
    public class TenantUser
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// One stored folder or item: its ID, the ID of its parent, its date and the service's object.
    /// </summary>
    public class TenantItem
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public DateTime Date { get; set; }
        public JToken Item { get; set; }

        public T Get<T>()
        {
            // Read from the stored text, as the service does: strings stay as written, and dates
            // are read in DateTime members and untyped values.
            return Item == null ? default(T) : TenantStore.Serializer.Deserialize<T>(new JsonTextReader(new StringReader(Item.ToString())));
        }

        public static TenantItem Of(string ParentId, DateTime Date, object Item)
        {
            return new TenantItem { ParentId = ParentId, Date = Date, Item = Item == null ? null : JToken.FromObject(Item, TenantStore.Serializer) };
        }
    }

    /// <summary>
    /// A tenant folder: lists, reads and stores a user's folders and items, and their content.
    /// </summary>
    public class TenantStore
    {
        /// <summary>
        /// Keeps the concrete type of objects held in base-typed members.
        /// </summary>
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            NullValueHandling = NullValueHandling.Ignore
        });

        private static readonly object WriteLock = new object();

        public readonly string Folder;

        public TenantStore(string Folder)
        {
            this.Folder = Folder;
        }

        public List<TenantUser> ReadUsers()
        {
            string UsersFile = Path.Combine(Folder, "users.json");
            return File.Exists(UsersFile) ? JsonConvert.DeserializeObject<List<TenantUser>>(File.ReadAllText(UsersFile)) : new List<TenantUser>();
        }

        private string CollectionFolder(string User, string Collection)
        {
            return Path.Combine(Folder, User.ToLowerInvariant(), Collection);
        }

        /// <summary>
        /// A collection, ordered by date: the items under ParentId (all when null) dated From to To
        /// (inclusive, unbounded when null).
        /// </summary>
        public List<TenantItem> List(string User, string Collection, string ParentId, DateTime? From, DateTime? To)
        {
            string CollectionPath = CollectionFolder(User, Collection);
            return !Directory.Exists(CollectionPath) ? new List<TenantItem>()
                : Directory.GetFiles(CollectionPath, "*.json").Select(ReadFile)
                    .Where(I => (ParentId == null || I.ParentId == ParentId) && (From == null || I.Date >= From) && (To == null || I.Date <= To))
                    .OrderBy(I => I.Date).ThenBy(I => I.Id, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// The item with the ID, null when there is none.
        /// </summary>
        public TenantItem Read(string User, string Collection, string Id)
        {
            string FilePath = Path.Combine(CollectionFolder(User, Collection), Id + ".json");
            return File.Exists(FilePath) ? ReadFile(FilePath) : null;
        }

        /// <summary>
        /// Stores the item, under a new ID when it has none, and returns its ID.
        /// </summary>
        public string Write(string User, string Collection, TenantItem Item)
        {
            Item.Id = Item.Id ?? Guid.NewGuid().ToString("N");
            string CollectionPath = CollectionFolder(User, Collection);
            lock (WriteLock)
            {
                Directory.CreateDirectory(CollectionPath);
                File.WriteAllText(Path.Combine(CollectionPath, Item.Id + ".json"), JsonConvert.SerializeObject(Item, Formatting.Indented));
            }
            return Item.Id;
        }

        /// <summary>
        /// Up to Length bytes of the item's content from Offset; fewer at the end.
        /// </summary>
        public byte[] ReadContent(string User, string Collection, string Id, long Offset, int Length)
        {
            string FilePath = Path.Combine(CollectionFolder(User, Collection), Id + ".bin");
            if (!File.Exists(FilePath))
            {
                return new byte[0];
            }
            using (FileStream Stream = File.OpenRead(FilePath))
            {
                Stream.Seek(Offset, SeekOrigin.Begin);
                byte[] Buffer = new byte[Math.Max(0, Math.Min(Length, Stream.Length - Offset))];
                Stream.ReadExactly(Buffer, 0, Buffer.Length);
                return Buffer;
            }
        }

        /// <summary>
        /// The length of the item's content.
        /// </summary>
        public long ContentLength(string User, string Collection, string Id)
        {
            FileInfo Content = new FileInfo(Path.Combine(CollectionFolder(User, Collection), Id + ".bin"));
            return Content.Exists ? Content.Length : 0;
        }

        /// <summary>
        /// Appends to the item's content and returns its new length.
        /// </summary>
        public long AppendContent(string User, string Collection, string Id, byte[] Data)
        {
            string CollectionPath = CollectionFolder(User, Collection);
            lock (WriteLock)
            {
                Directory.CreateDirectory(CollectionPath);
                using (FileStream Stream = new FileStream(Path.Combine(CollectionPath, Id + ".bin"), FileMode.Append))
                {
                    Stream.Write(Data ?? new byte[0], 0, Data?.Length ?? 0);
                    return Stream.Length;
                }
            }
        }

        /// <summary>
        /// A number from the tenant's settings.json ({"Name": value, ...}); Default when unset.
        /// </summary>
        public long Setting(string Name, long Default)
        {
            string SettingsFile = Path.Combine(Folder, "settings.json");
            JToken Value = File.Exists(SettingsFile) ? JObject.Parse(File.ReadAllText(SettingsFile))[Name] : null;
            return Value == null ? Default : (long)Value;
        }

        private static TenantItem ReadFile(string FilePath)
        {
            TenantItem Item = JsonConvert.DeserializeObject<TenantItem>(File.ReadAllText(FilePath), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            Item.Id = Item.Id ?? Path.GetFileNameWithoutExtension(FilePath);
            return Item;
        }
    }
}
