/*
 * Exercises licence handling against the back end. A refused acquisition reports its error through
 * the acquirer's completion event and leaves the licence manager with an empty list for that key.
 * PlayReady.ExtractKID reads the KID element of a header, or gives null when there is none.
 * LoadLicenses checks each given key and announces every result as a LicenseStateChangedMessage on
 * the default Messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Model.MelnoDexApi;
using MelnoDex.Core.Services;
using NExtensions.InversionOfControl;
using Xunit;

namespace MelnoDex.Tests
{
    /// <summary>Jobs 7 and 12: licences, which the licence server stand-in always refuses.</summary>
    public class LicenceTests
    {
        // Job 7: the acquirer the player installs; bob is at his device limit, so this machine is not added.
        [Fact]
        public async Task RefusedLicenceReachesTheProgramAndNoLicenceIsKept()
        {
            TestApp.Start();
            var user = IoC.Get<IUserInfoManager>();
            Assert.True(await user.Authenticate("bob@melnodex.test", "bob456"));
            // Single() fails the test unless article 1004 gives exactly one movie. Its KID and
            // licence details feed the acquirer.
            var movie = (await IoC.Get<IMelnoDexService>().GetUserMoviesAsync(user.ClientId, "1004")).Single();
            var acquirer = new MelnoDexLicenseAcquirer(user.ClientId, movie.ArticleId, user.DeviceDetails, false, movie.LicenseDetails);
            var completed = new TaskCompletionSource<Exception>();
            // TrySetResult lets the event fire more than once without throwing, and only the first
            // error is kept.
            acquirer.AcquireLicenseCompleted += (s, e) => completed.TrySetResult(e.Error);

            // The call is not awaited. Completion is seen only through the event, bounded by the
            // ten-second wait below.
            acquirer.AcquireLicenseAsync(movie.KID.Value);

            Assert.NotNull(await completed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(acquirer.LicenseResponse.IsSuccess);
            Assert.Equal(LicenseStatus.TOO_MANY_DEVICES_STATUS, acquirer.LicenseResponse.Status);
            Assert.NotEmpty(acquirer.LicenseResponse.Devices);
            Assert.All(acquirer.LicenseResponse.Devices, d => Assert.False(string.IsNullOrEmpty(d.Details)));
            Assert.Equal(movie.KID, acquirer.KeyId);
            var licenses = IoC.Get<ILicensesManager>();
            // CheckLicense runs first so the key is known to the manager. The refused request must
            // then leave an empty list rather than null.
            await licenses.CheckLicense(movie.KID.Value);
            Assert.Empty(licenses.GetLicenses(movie.KID.Value));
        }

        // Job 12: the key of a PlayReady header (4.0, as the manifests carry it), the GUID's bytes little-endian.
        [Fact]
        public void ExtractKIDReadsTheKeyOfAPlayReadyHeader()
        {
            const string header = "<WRMHEADER xmlns=\"http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader\" version=\"4.0.0.0\"><DATA>"
                + "<PROTECTINFO><KEYLEN>16</KEYLEN><ALGID>AESCTR</ALGID></PROTECTINFO>{0}<LA_URL>https://localhost/getLicence</LA_URL></DATA></WRMHEADER>";

            Assert.Equal(new Guid("0a1b2c3d-1001-4000-8000-000000001001"), PlayReady.ExtractKID(string.Format(header, "<KID>PSwbCgEQAECAAAAAAAAQAQ==</KID>")));
            // With the placeholder left empty the header has no KID element, and ExtractKID gives
            // null.
            Assert.Null(PlayReady.ExtractKID(string.Format(header, "")));
        }

        // Job 12: nothing is known of a key until it is checked; loading checks each key in turn.
        [Fact]
        public void LoadedLicencesAreCheckedAndKeptPerKey()
        {
            TestApp.Start();
            var manager = IoC.Get<ILicensesManager>();
            var keys = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var checkedKeys = new List<Guid>();
            var done = new System.Threading.CountdownEvent(2);
            // The handler keeps only messages for the two fresh keys with no licences, because
            // other tests may post to the same default Messenger. Each match counts the
            // CountdownEvent down from 2.
            Messenger.Default.Register<LicenseStateChangedMessage>(this, m => { if (keys.Contains(m.KeyId) && m.Licenses.Length == 0) { checkedKeys.Add(m.KeyId); done.Signal(); } });
            // An unchecked key gives null, which is distinct from the empty array it has after
            // checking.
            Assert.Null(manager.GetLicenses(keys[0]));

            manager.LoadLicenses(keys);

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Messenger.Default.Unregister(this);
            // Equal on the list also compares order, so the keys must be announced in the order
            // they were passed.
            Assert.Equal(keys, checkedKeys);
            Assert.All(keys, k => Assert.Empty(manager.GetLicenses(k)));
        }
    }
}
