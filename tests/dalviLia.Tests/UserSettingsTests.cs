/*
 * Round-trips UserSettings through the registry: the user name with an encrypted password, the
 * day, hour and interval, and the ignored patches list. It also checks how GetServiceSettings
 * reads an hour stored as text or as a non-number. The tests share the Registry collection, so
 * they run one at a time and the vendor key is removed after each.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Xunit;

namespace dalviLia.Tests
{
    [Collection("Registry")]
    public class UserSettingsTests : RegistryTest
    {
        [Fact]
        public void CredentialsAreSavedEncryptedAndReadBack()
        {
            var pw = new PasswordUtility();
            new UserSettings { UserName = "jdoe", UserPassword = pw.Encrypt("s3cret") }.SaveUserSettings();

            var loaded = new UserSettings();
            loaded.GetUserSettings();

            Assert.Equal("jdoe", loaded.UserName);
            // The password read back differs from the plain text and decrypts to it, so the
            // encrypted form is what was stored and returned.
            Assert.NotEqual("s3cret", loaded.UserPassword);
            Assert.Equal("s3cret", pw.Decrypt(loaded.UserPassword));

            // A damaged stored password is refused, not returned as garbage.
            char[] damaged = loaded.UserPassword.ToCharArray();
            // 'A' becomes 'B' and any other first character becomes 'A', so the altered string
            // always differs from the stored one.
            damaged[0] = damaged[0] == 'A' ? 'B' : 'A';
            Assert.Throws<CryptographicException>(() => pw.Decrypt(new string(damaged)));
        }

        [Fact]
        public void ScheduleIsSavedAndReadBack()
        {
            new UserSettings { DaySchedule = "Monday", Hour = 7, Interval = "Daily" }.SaveServiceSettings();

            var loaded = new UserSettings();
            loaded.GetServiceSettings();

            Assert.Equal("Monday", loaded.DaySchedule);
            Assert.Equal(7, loaded.Hour);
            Assert.Equal("Daily", loaded.Interval);
            // SaveServiceSettings also stores the location of the assembly holding UserSettings as
            // ixreRioPatchDownloaderPath.
            Assert.Equal(typeof(UserSettings).Assembly.Location, LocalMachine32.OpenSubKey(SettingsKey).GetValue("ixreRioPatchDownloaderPath"));
        }

        [Fact]
        public void HourStoredAsTextLoads()
        {
            // The hour is written as the string "9" rather than a number, yet it loads as 9.
            LocalMachine32.CreateSubKey(SettingsKey).SetValue("Hour", "9");

            var loaded = new UserSettings();
            loaded.GetServiceSettings();

            Assert.Equal(9, loaded.Hour);
        }

        [Fact]
        public void ANonNumericHourKeepsTheDefaultAndTheDayReadBeforeIt()
        {
            var key = LocalMachine32.CreateSubKey(SettingsKey);
            key.SetValue("DayScheduled", "Tuesday");
            key.SetValue("Hour", "noon");
            key.SetValue("Interval", "Daily");

            var loaded = new UserSettings();
            loaded.GetServiceSettings();

            Assert.Equal("Tuesday", loaded.DaySchedule);
            Assert.Equal(18, loaded.Hour);
            // The unreadable hour keeps its default of 18, and Interval keeps its default "Weekly"
            // even though "Daily" was stored. So values read after the hour are not applied, while
            // the day read before it is.
            Assert.Equal("Weekly", loaded.Interval);
        }

        [Fact]
        public void IgnoredPatchesListIsSavedAndReadBack()
        {
            var saved = new List<string> { "{11111111-2222-3333-4444-555555555555}:12.1.0.0", "{AAAAAAAA-2222-3333-4444-555555555555}:11.0.2.0" };
            new UserSettings { IgnorePatchesList = saved }.SaveIngnoredPatchesList();

            var loaded = new UserSettings();
            loaded.GetIngnoredPatchesList();
            Assert.Equal(saved, loaded.IgnorePatchesList);

            // Saved again and read back, it still holds the same entries.
            loaded.SaveIngnoredPatchesList();
            var again = new UserSettings();
            again.GetIngnoredPatchesList();
            Assert.Equal(saved, again.IgnorePatchesList);

            // Every entry removed and saved, the stored list is cleared.
            again.IgnorePatchesList.Clear();
            again.SaveIngnoredPatchesList();
            var cleared = new UserSettings();
            cleared.GetIngnoredPatchesList();
            // Assert.Empty fails on null, so an emptied list reads back as an empty list, not
            // null.
            Assert.Empty(cleared.IgnorePatchesList);
        }
    }
}
