/*
 * Checks that settings and user information set through the shared managers are saved under the
 * local application data folder. New SettingsManager and UserInfoManager instances must read them
 * back even when that folder did not exist beforehand. InputParameterChecker polls the links file
 * in the same folder: it raises the file's content once, empties the file, and raises a later
 * replacement on the next poll.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Services;
using NExtensions.InversionOfControl;
using TELRENO.Common;
using Xunit;

namespace MelnoDex.Tests
{
    public class SettingsAndLinksTests
    {
        private static readonly string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelnoDex");

        [Fact]
        public void SettingsAndUserInfoSurviveANewManagerFromTheFirstRun()
        {
            TestApp.Start();
            // First run: nothing has made the program's folder yet.
            if (Directory.Exists(AppFolder)) Directory.Delete(AppFolder, true);
            var settings = IoC.Get<ISettingsManager>();
            var user = IoC.Get<IUserInfoManager>();
            try
            {
                settings.DisplayNotifications = false;
                user.AudioLanguage = "vo";

                // Fresh instances do not share the IoC ones, so they can only see these values
                // through what was saved.
                Assert.False(new SettingsManager().DisplayNotifications);
                Assert.Equal("vo", new UserInfoManager().AudioLanguage);
            }
            finally
            {
                // Only the notifications setting is put back; the audio language stays as set.
                settings.DisplayNotifications = true;
            }
        }

        [Fact]
        public void LinksFileIsReadOnceAndCleared()
        {
            TestApp.Start();
            var links = Path.Combine(AppFolder, "links");
            Directory.CreateDirectory(AppFolder);
            File.WriteAllText(links, "melnodex://play/movie/1001?token=web-alice\n");
            var read = new BlockingCollection<string>();
            // As DeeplinkHandler.Initialize does, with a shorter period.
            using (var checker = new InputParameterChecker("MelnoDex", TimeSpan.FromMilliseconds(100)))
            {
                checker.InputParameterDetected += (s, e) => read.Add(e.Content);
                checker.Start();

                // Take blocks until the first poll raises the event. The content arrives whole,
                // including its trailing newline.
                Assert.Equal("melnodex://play/movie/1001?token=web-alice\n", read.Take());
                Assert.True(InputParameterChecker.IsInputParameterFileChecked);
                // After reading, the file is emptied rather than deleted, and half a second passes
                // with no second event for the same text.
                Assert.Equal(0, new FileInfo(links).Length);
                string again;
                Assert.False(read.TryTake(out again, 500));

                // A later hand-over (renamed in whole, as the poller may hold the file) comes with the next poll.
                File.WriteAllText(links + ".new", "melnodex://start/?token=web-bob");
                File.Move(links + ".new", links, true);
                // Two seconds leaves room for many 100 ms polls to pick up the replaced file.
                Assert.True(read.TryTake(out again, 2000));
                Assert.Equal("melnodex://start/?token=web-bob", again);
            }
        }
    }
}
