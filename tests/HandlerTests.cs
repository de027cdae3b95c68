/*
 * Checks that the handler loads its profile, that it handles a user who is not yet activated, and
 * that it refuses Stop. Each test uses a fresh MigrationSetup with one user on a Google source
 * tenant and one on a Google destination tenant.
 */
using System;
using System.Linq;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.MigrationHandler;
using PrinoVex.Web.ProviderFacade;
using Xunit;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// The handler's own surface, through Handler as the host creates it.
    /// </summary>
    public class HandlerTests : IDisposable
    {
        private readonly MigrationSetup Setup = new MigrationSetup();

        public void Dispose()
        {
            Setup.Dispose();
        }

        private Handler NewHandler()
        {
            return Setup.Handler(MigrationSetup.Facade<GoogleFacade>(Setup.Tenant("source", "ann@source.example")),
                MigrationSetup.Facade<GoogleFacade>(Setup.Tenant("destination", "ann@destination.example")));
        }

        [Fact]
        public void InitializeLoadsTheStoredProfileAndRefusesAMissingOne()
        {
            // Setup.Handler returns a handler whose Profile is the one the setup stored.
            Assert.Equal(Setup.Profile.ID, NewHandler().Profile.ID);
            // ID + 1 names a profile the setup never stored; Assert.Throws passes only for exactly
            // System.Exception, not for a subtype.
            Handler Missing = new Handler(Setup.Profile.ID + 1, new GoogleFacade(), new GoogleFacade(), Setup.Repository);
            Assert.Throws<Exception>(() => Missing.Initialize());
        }

        [Fact]
        public void StartEndsAUserNotYetActivatedWithActivationFailed()
        {
            User User = Setup.AddUser("ann@source.example", "ann@destination.example", ActivationStatus.NotActivated);

            Setup.Start(NewHandler());

            // Between the job's start and end events, the user gets only the activation failure.
            Assert.Equal(new[] { ProgressEventName.ProfileJob_Started, ProgressEventName.User_ActivationFailed, ProgressEventName.ProfileJob_Completed }, Setup.Events.Select(E => E.EventName));
            User Stored = Setup.ReadUser(User);
            Assert.NotEqual(ActivationStatus.Activated, Stored.ActivationState);
            Assert.Equal(MigrationStatus.Completed, Stored.OverallStatus);
            // No user job is created for a user that failed activation, yet the user is marked
            // completed.
            Assert.Empty(Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll());
        }

        [Fact]
        public void StopIsNotSupported()
        {
            Assert.Throws<NotSupportedException>(() => NewHandler().Stop());
        }
    }
}
