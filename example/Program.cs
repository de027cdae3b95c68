/*
 * Sets up a migration from the command line and starts it. The first four arguments name a source
 * kind and location and a destination kind and location, and each pair is turned into an
 * initialized facade. The remaining arguments are read as flag/value options. A repository then
 * receives a profile with all four categories marked, plus a queued job. A Handler is built over
 * both facades, fetches the source users, and is started with the users that were given a
 * destination address here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.MigrationHandler;
using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Example
{
    /// <summary>
    /// Does the host's part of a migration: a profile and a profile job, the two facades and the
    /// handler; fetches the source users, maps them to the destination and starts.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: <source kind> <source location> <destination kind> <destination location> [--to-domain D] [--password P] [--users a@x,b@x]\n"
            + "kinds: google, microsoft, exchange, lotusnotes, imap, filesystem; a location is a tenant or destination folder, or host:port for imap";

        public static int Main(string[] Args)
        {
            // With fewer than four arguments, the usage text is printed and the exit code is 2.
            if (Args.Length < 4)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Dictionary<string, string> Options = new Dictionary<string, string>();
            // Options are read as pairs from index 4. With seven arguments, only Args[4] and
            // Args[5] form a pair and Args[6] is dropped. A repeated flag keeps its last value.
            for (int i = 4; i + 1 < Args.Length; i += 2)
            {
                Options[Args[i]] = Args[i + 1];
            }
            // Both facades receive the same Options, but only the imap kind reads --password and
            // --users.
            IProviderFacade Source = CreateFacade(Args[0], Args[1], Options);
            IProviderFacade Destination = CreateFacade(Args[2], Args[3], Options);

            IRepository Repository = new Repository("example");
            Profile Profile = new Profile { SourceDomainName = "example", From = new DateTime(1990, 1, 1) };
            foreach (MigrationCategoryOption Option in new[] { Profile.MigrationOptions.Email, Profile.MigrationOptions.Document, Profile.MigrationOptions.Contact, Profile.MigrationOptions.Calendar })
            {
                Option.MarkedForMigration = true;
            }
            // The profile and job are inserted before Profile.ID and ProfileJob.ID are read below.
            Repository.MasterMigrationRepo.ProfileRepo.Insert(Profile);
            ProfileJob ProfileJob = new ProfileJob { ProfileID = (int)Profile.ID, Status = MigrationStatus.Queued, From = Profile.From, To = DateTime.Now };
            Repository.MasterMigrationRepo.ProfileJobRepo.Insert(ProfileJob);

            Handler Handler = new Handler(Profile.ID, Source, Destination, Repository);
            // When UserList is null, only the event name is printed.
            Handler.OnSourceUserFecth += EventData => Console.WriteLine($"{EventData.EventName} {string.Join(", ", EventData.UserList?.Select(U => U.SourceEmailID) ?? new string[0])}");
            Handler.OnProgressUpdate += EventData => Console.WriteLine($"{EventData.EventName} {EventData.User?.SourceEmailID ?? EventData.ProfileID}");
            Handler.Initialize();
            Handler.FetchSourceUsers();

            List<long> UserIDs = new List<long>();
            // Only users without a destination address are marked and mapped. Users that already
            // have one keep it and are left out of UserIDs.
            foreach (User User in Repository.MasterMigrationRepo.UserRepo.GetAll().Where(U => U.DestinationEmailID == null))
            {
                User.MarkedForMigrate = true;
                // With --to-domain D, "ann@x" becomes "ann@D", the part before the first '@' being
                // kept. Without it, the address is copied unchanged.
                User.DestinationEmailID = Options.TryGetValue("--to-domain", out string Domain) ? User.SourceEmailID.Split('@')[0] + "@" + Domain : User.SourceEmailID;
                Repository.MasterMigrationRepo.UserRepo.Update(User);
                UserIDs.Add(User.ID);
            }
            // Source and Destination get the kind arguments exactly as typed, without the
            // lowercasing CreateFacade applies.
            Handler.Start(new HandlerStartParams { ProfileID = Profile.ID, ProfileJobID = ProfileJob.ID, UserIDList = UserIDs.ToArray(), Source = Args[0], Destination = Args[2] });
            return 0;
        }

        /// <summary>
        /// The kind is matched case-insensitively. For every kind except imap, Location is used as
        /// the authenticator's folder.
        /// </summary>
        private static IProviderFacade CreateFacade(string Kind, string Location, Dictionary<string, string> Options)
        {
            Authenticator Authenticator = new Authenticator { Folder = Location };
            switch (Kind.ToLowerInvariant())
            {
                case "google":
                    return new GoogleFacade().Initialize(Authenticator);
                case "microsoft":
                    return new MicrosoftFacade().Initialize(Authenticator);
                case "exchange":
                    return new MicrosoftExchangeFacade().Initialize(Authenticator);
                case "lotusnotes":
                    return new LotusNotesFacade().Initialize(Authenticator);
                case "filesystem":
                    return new FileSystemFacade().Initialize(Authenticator);
                case "imap":
                    // "mail.local:993" gives server "mail.local" and port 993. Without a colon the
                    // port is 143, and a non-numeric port makes int.Parse throw.
                    string[] Server = Location.Split(':');
                    Authenticator.Folder = null;
                    Authenticator.Server = Server[0];
                    Authenticator.Port = Server.Length > 1 ? int.Parse(Server[1]) : 143;
                    Authenticator.Password = Options.TryGetValue("--password", out string Password) ? Password : null;
                    Authenticator.UserEmailIDs = Options.TryGetValue("--users", out string Users) ? Users.Split(',') : new string[0];
                    return new ImapFacade().Initialize(Authenticator);
                default:
                    // Main does not catch this exception, so an unknown kind ends the program.
                    throw new ArgumentException("unknown kind: " + Kind);
            }
        }
    }
}
