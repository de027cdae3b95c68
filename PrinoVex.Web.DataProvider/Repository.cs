using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.DataProvider.Repositories;

namespace PrinoVex.Web.DataProvider
{
    /// <summary>
    /// The databases of one domain: the master database and one database per user.
    /// </summary>
    public interface IRepository
    {
        IMasterMigrationRepository MasterMigrationRepo { get; }

        /// <summary>
        /// The database of one user of a profile.
        /// </summary>
        IUserMigrationRepository GetUserRepository(string ProfileID, string Email);
    }

    /// <summary>
    /// The records of one type in one database.
    /// </summary>
    public interface IEntityRepository<T> where T : class
    {
        /// <summary>
        /// The records the predicate accepts; any expression, it is evaluated in memory.
        /// </summary>
        IEnumerable<T> Search(Expression<Func<T, bool>> Predicate);

        IEnumerable<T> GetAll();

        /// <summary>
        /// The record with the ID, null when there is none.
        /// </summary>
        T GetByID(long ID);

        long GetCount(Expression<Func<T, bool>> Predicate);

        bool GetExists(Expression<Func<T, bool>> Predicate);

        /// <summary>
        /// Inserts the record and sets its new ID on it.
        /// </summary>
        void Insert(T Entity);

        /// <summary>
        /// Inserts the records and sets their new IDs on them.
        /// </summary>
        void Insert(IEnumerable<T> Entities);

        /// <summary>
        /// Saves the record; one with ID 0 is inserted and gets a new ID.
        /// </summary>
        void Update(T Entity);

        /// <summary>
        /// Saves the records; those with ID 0 are inserted and get new IDs.
        /// </summary>
        void Update(IEnumerable<T> Entities);
    }
}

namespace PrinoVex.Web.DataProvider.Repositories
{
    /// <summary>
    /// The master database of a domain: profiles, profile jobs, users, groups and user jobs.
    /// </summary>
    public interface IMasterMigrationRepository
    {
        IEntityRepository<Profile> ProfileRepo { get; }
        IEntityRepository<ProfileJob> ProfileJobRepo { get; }
        IEntityRepository<User> UserRepo { get; }
        IEntityRepository<Group> GroupRepo { get; }
        IEntityRepository<UserJob> UserJobRepo { get; }
    }

    /// <summary>
    /// The database of one user: category jobs, processed items, folders and mail threads.
    /// </summary>
    public interface IUserMigrationRepository
    {
        IEntityRepository<CategoryJob> CategoryJobRepo { get; }
        IEntityRepository<ProcessedItem> ProcessedItemRepo { get; }
        IEntityRepository<Folder> FolderRepo { get; }
        IEntityRepository<Model.User.Thread> EmailThreadRepo { get; }
    }

    /// <summary>
    /// The LiteDB files under the data folder: &lt;data&gt;/&lt;domain&gt;/master.db and
    /// &lt;data&gt;/&lt;domain&gt;/&lt;profile&gt;/&lt;email&gt;.db. Each file is opened once per
    /// process and shared by every Repository and thread that asks for it.
    /// </summary>
    public class Repository : IRepository
    {
        private static readonly Dictionary<string, object> Opened = new Dictionary<string, object>();

        private readonly string DomainFolder;

        public IMasterMigrationRepository MasterMigrationRepo { get; private set; }

        /// <summary>
        /// Opens the master database of the domain.
        /// </summary>
        public Repository(string DomainName)
        {
            this.DomainFolder = Path.Combine(Helper.GetAppDataFolderPath(), SafeFileName(DomainName));
            this.MasterMigrationRepo = Open(Path.Combine(DomainFolder, "master.db"), Database => new MasterMigrationRepository(Database));
        }

        /// <summary>
        /// Opens the database of the user of the profile.
        /// </summary>
        public IUserMigrationRepository GetUserRepository(string ProfileID, string Email)
        {
            string FilePath = Path.Combine(DomainFolder, SafeFileName(ProfileID), SafeFileName(Email?.ToLowerInvariant()) + ".db");
            return Open(FilePath, Database => new UserMigrationRepository(Database));
        }

        private static TRepository Open<TRepository>(string FilePath, Func<LiteDatabase, TRepository> Create)
        {
            FilePath = Path.GetFullPath(FilePath);
            lock (Opened)
            {
                if (!Opened.TryGetValue(FilePath, out object Existing))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    ConnectionString Connection = new ConnectionString { Filename = FilePath, Connection = ConnectionType.Direct };
                    Existing = Create(new LiteDatabase(Connection, CreateMapper()));
                    Opened.Add(FilePath, Existing);
                }
                return (TRepository)Existing;
            }
        }

        private static BsonMapper CreateMapper()
        {
            // Fields are mapped for MigrationSummary; strings are kept as they are; enums are
            // stored by value, since aliased names share one; an Error keeps its code only.
            BsonMapper Mapper = new BsonMapper
            {
                IncludeFields = true,
                EnumAsInteger = true,
                TrimWhitespace = false,
                EmptyStringToNull = false,
            };
            Mapper.Entity<Error>().Ignore(E => E.ErrorException);
            // Dates keep their ticks and kind, so a stored item date equals the provider's.
            Mapper.RegisterType<DateTime>(D => new BsonValue(D.ToBinary()), B => DateTime.FromBinary(B.AsInt64));
            return Mapper;
        }

        private static string SafeFileName(string Name)
        {
            char[] Invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            string Safe = new string((Name ?? "").Select(C => Invalid.Contains(C) ? '_' : C).ToArray());
            return Safe.Trim('.').Length == 0 ? "_" + Safe : Safe;
        }
    }

    /// <summary>
    /// The master database's records.
    /// </summary>
    public class MasterMigrationRepository : IMasterMigrationRepository
    {
        public IEntityRepository<Profile> ProfileRepo { get; private set; }
        public IEntityRepository<ProfileJob> ProfileJobRepo { get; private set; }
        public IEntityRepository<User> UserRepo { get; private set; }
        public IEntityRepository<Group> GroupRepo { get; private set; }
        public IEntityRepository<UserJob> UserJobRepo { get; private set; }

        public MasterMigrationRepository(LiteDatabase Database)
        {
            this.ProfileRepo = new EntityRepository<Profile>(Database);
            this.ProfileJobRepo = new EntityRepository<ProfileJob>(Database);
            this.UserRepo = new EntityRepository<User>(Database);
            this.GroupRepo = new EntityRepository<Group>(Database);
            this.UserJobRepo = new EntityRepository<UserJob>(Database);
        }
    }

    /// <summary>
    /// One user's database records.
    /// </summary>
    public class UserMigrationRepository : IUserMigrationRepository
    {
        public IEntityRepository<CategoryJob> CategoryJobRepo { get; private set; }
        public IEntityRepository<ProcessedItem> ProcessedItemRepo { get; private set; }
        public IEntityRepository<Folder> FolderRepo { get; private set; }
        public IEntityRepository<Model.User.Thread> EmailThreadRepo { get; private set; }

        public UserMigrationRepository(LiteDatabase Database)
        {
            this.CategoryJobRepo = new EntityRepository<CategoryJob>(Database);
            this.ProcessedItemRepo = new EntityRepository<ProcessedItem>(Database);
            this.FolderRepo = new EntityRepository<Folder>(Database);
            this.EmailThreadRepo = new EntityRepository<Model.User.Thread>(Database);
        }
    }

    /// <summary>
    /// The records of one type as a LiteDB collection named after the type.
    /// </summary>
    public class EntityRepository<T> : IEntityRepository<T> where T : class
    {
        private readonly ILiteCollection<T> Collection;

        public EntityRepository(LiteDatabase Database)
        {
            this.Collection = Database.GetCollection<T>(typeof(T).Name);
        }

        public IEnumerable<T> Search(Expression<Func<T, bool>> Predicate)
        {
            return Collection.FindAll().Where(Predicate.Compile()).ToList();
        }

        public IEnumerable<T> GetAll()
        {
            return Collection.FindAll().ToList();
        }

        public T GetByID(long ID)
        {
            return Collection.FindById(ID);
        }

        public long GetCount(Expression<Func<T, bool>> Predicate)
        {
            return Collection.FindAll().LongCount(Predicate.Compile());
        }

        public bool GetExists(Expression<Func<T, bool>> Predicate)
        {
            return Collection.FindAll().Any(Predicate.Compile());
        }

        public void Insert(T Entity)
        {
            Collection.Insert(Entity);
        }

        public void Insert(IEnumerable<T> Entities)
        {
            Collection.Insert(Entities);
        }

        public void Update(T Entity)
        {
            Collection.Upsert(Entity);
        }

        public void Update(IEnumerable<T> Entities)
        {
            Collection.Upsert(Entities);
        }
    }
}
