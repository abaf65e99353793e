/*
 * Exercises CampaignSave's profile store inside a temporary DataFolder. Creating profiles writes
 * numbered SaveN.profile files, and the current profile is the one whose file was written most
 * recently. Deleting a profile leaves a numbering gap, and a new profile must not be written over
 * an existing file. Campaign progress keeps its highest value, while the last played level follows
 * the latest call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serialization;
using Xunit;

namespace Tests.Game
{
    [Collection("Engine")]
    public class ProfileTests
    {
        [Fact]
        public void CreateChooseAndDeleteProfiles()
        {
            using (var data = new DataFolder())
            {
                Assert.False(CampaignSave.HasCurrentSave());
                Assert.Empty(CampaignSave.GetCampaignSaveList());

                CampaignSave.CreateNewSave("Ann");
                CampaignSave.CreateNewSave("Bob");
                Assert.True(File.Exists(Path.Combine(data.Path, "Profiles", "Save1.profile")));
                Assert.Equal(new[] { "Ann", "Bob" }, CampaignSave.GetCampaignSaveList().Select(p => p.Name).OrderBy(n => n));

                // The profile written last is the current one.
                var ann = CampaignSave.GetCampaignSaveList().Single(p => p.Name == "Ann");
                // The second profile's file, Save1, is pushed five minutes back so that the write
                // SetLastPlayedLevel makes to the first profile is surely the newer one.
                File.SetLastWriteTime(Path.Combine(data.Path, "Profiles", "Save1.profile"), System.DateTime.Now.AddMinutes(-5));
                ann.SetLastPlayedLevel(3);
                Assert.Equal("Ann", CampaignSave.LoadCurrent().Name);
                Assert.Equal(3, CampaignSave.LoadCurrent().LastPlayedLevel);

                // Deleting Save0 leaves a gap; a new profile must not overwrite Save1.
                ann.Delete();
                CampaignSave.CreateNewSave("Cid");
                Assert.Equal(new[] { "Bob", "Cid" }, CampaignSave.GetCampaignSaveList().Select(p => p.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void ProgressOnlyMovesForward()
        {
            using (new DataFolder())
            {
                CampaignSave.CreateNewSave("Ann");
                var profile = CampaignSave.LoadCurrent();
                profile.SetProgress(2, new List<LevelEntitySave>());
                profile.SetProgress(1, new List<LevelEntitySave>());

                // A fresh load reads what the two SetProgress calls wrote: progress stays at the
                // higher 2, while the last played level takes the later 1.
                var loaded = CampaignSave.LoadCurrent();
                Assert.Equal(2, loaded.CampaignProgress);
                Assert.Equal(1, loaded.LastPlayedLevel);
            }
        }
    }
}
