/*
 * Publishes, lists and plays community maps through the Host's menus against a WorkshopServer run
 * in-process on a free loopback port. The Workshop helper starts that server, points
 * CustomMapPublisher.ServerBaseUrl at it, logs in once and then sends every request with the token
 * it received; disposing it restores the previous address and removes its data folder. Tests
 * either publish through the editor's UI and read the result back with Download, or publish
 * LockedSecondSlotMap with Publish and then drive the Skirmish screen and a save-and-load round
 * trip over it. The nested using blocks dispose each MenuRun before its Workshop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Host.Scenes;
using MapEditor;
using MapEditor.Context;
using MapEditor.Publishing;
using Maps;
using Serialization;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;
using MenuRun = Tests.Host.MainMenuTests.MenuRun;

namespace Tests.Host
{
    /// <summary>
    /// The community-map jobs through the Host, against the workshop stand-in (stubs/WorkshopServer) started on a
    /// free local port, with the game's workshop address pointed at it.
    /// </summary>
    [Collection("Engine")]
    public class WorkshopTests
    {
        /// <summary>The stand-in server on its own data folder; the workshop address is set back when done.</summary>
        private sealed class Workshop : IDisposable
        {
            private readonly Microsoft.AspNetCore.Builder.WebApplication _server;
            /// <summary>
            /// Field initializers run before the constructor body, so this keeps the address that
            /// was in force before the constructor overwrites it.
            /// </summary>
            private readonly string _previousAddress = CustomMapPublisher.ServerBaseUrl;
            private readonly HttpClient _client = new HttpClient();

            public Workshop()
            {
                DataPath = Path.Combine(Path.GetTempPath(), "workshop-" + Guid.NewGuid().ToString("N"));
                // The port from FreePort is read back from Url by the Uri when the server is
                // started.
                Url = "http://127.0.0.1:" + FreePort();
                _server = global::WorkshopServer.Server.Start(new Uri(Url).Port, DataPath);
                CustomMapPublisher.ServerBaseUrl = Url;
                // Logs in first; the token from the answer goes on the client's default headers
                // with the JWT scheme, so every later Send carries it.
                var token = Send(HttpMethod.Post, "/auth", new StringContent("{\"username\":\"tester\",\"password\":\"secret\"}", Encoding.UTF8, "application/json"));
                _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization",
                    "JWT " + JsonUtility.FromJson<AccessTokenData>(Encoding.UTF8.GetString(token)).access_token);
            }

            public string DataPath { get; }
            public string Url { get; }

            /// <summary>An address on this machine where nothing listens.</summary>
            public static string Closed => "http://127.0.0.1:" + FreePort();

            /// <summary>Publishes the map as the editor does (create, then upload of its map.json and a preview); returns its identifier.</summary>
            public string Publish(CustomMapData map, Texture2D preview)
            {
                // create returns the identifier, which is written into the metadata before the
                // update form is built, so the update's meta part carries it too.
                var meta = map.PublishedMetadata;
                var created = Send(HttpMethod.Post, "/api/v1/create", Form(meta, "map,skirmish"));
                meta.CustomIdentifier = JsonUtility.FromJson<UploadResultData>(Encoding.UTF8.GetString(created)).identifier;
                // map.json is written to a folder named after the identifier under DataPath, and
                // that whole folder is zipped as the payload.
                var folder = Path.Combine(DataPath, "upload-" + meta.CustomIdentifier);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "map.json"), JsonUtility.ToJson(map));
                var form = Form(meta, "map,skirmish");
                form.Add(new StringContent(meta.CustomIdentifier), "identifier");
                form.Add(new ByteArrayContent(ZipUtils.CompressDirectory(folder)), "payload", "file.dat");
                form.Add(new ByteArrayContent(preview.EncodeToPNG()), "preview", "file.dat");
                Send(HttpMethod.Post, "/api/v1/update", form);
                return meta.CustomIdentifier;
            }

            /// <summary>The map the server hands out for the identifier.</summary>
            public CustomMapData Download(string identifier)
            {
                var folder = Path.Combine(DataPath, "download-" + identifier);
                // The GET body is a zip, unpacked to a folder of its own before map.json is read
                // from it.
                ZipUtils.DecompressToDirectory(Send(HttpMethod.Get, "/api/v1/get/" + identifier, null), folder);
                return JsonUtility.FromJson<CustomMapData>(File.ReadAllText(Path.Combine(folder, "map.json")));
            }

            private byte[] Send(HttpMethod method, string path, HttpContent content)
            {
                // Any status outside the success range fails the test with the method, path and
                // status code; the response is disposed once its body is read.
                using var response = _client.Send(new HttpRequestMessage(method, Url + path) { Content = content });
                Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + response.StatusCode);
                return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }

            private static MultipartFormDataContent Form(PublishedMetadata meta, string tags)
            {
                // Four parts: title, description, the metadata as JSON and the comma-separated
                // tags.
                return new MultipartFormDataContent
                {
                    { new StringContent(meta.Name), "title" }, { new StringContent(meta.Description), "description" },
                    { new StringContent(JsonUtility.ToJson(meta)), "meta" }, { new StringContent(tags), "tags" }
                };
            }

            private static int FreePort()
            {
                // Port 0 lets the system pick a free loopback port, which is read back before the
                // listener is stopped.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            public void Dispose()
            {
                // The address is restored first, then the client and server are shut down; an
                // IOException while deleting the folder is ignored.
                CustomMapPublisher.ServerBaseUrl = _previousAddress;
                _client.Dispose();
                _server.StopAsync().GetAwaiter().GetResult();
                ((IDisposable)_server).Dispose();
                try
                {
                    Directory.Delete(DataPath, true);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// A 40x36 map of two players (the editor's fixed Neutral and Creeps come first) whose second slot is locked
        /// for the human; the first player has a farm.
        /// </summary>
        private static CustomMapData LockedSecondSlotMap()
        {
            var data = new CustomMapData();
            data.GroundData.Environment = "Summer";
            data.GroundData.Columns = 40;
            data.GroundData.Rows = 36;
            // The two unnamed entries fill the editor's fixed first slots, so Player0 and Player1
            // are entries 2 and 3.
            data.PlayerData.Add(new PlayerData { Color = "Yellow", PlayerName = string.Empty });
            data.PlayerData.Add(new PlayerData { Color = "None", PlayerName = string.Empty });
            // Player0 is active and owns the Farm at (16,8) that the start test finds again on the
            // loaded map.
            data.PlayerData.Add(new PlayerData
            {
                Color = "Red", Race = Race.Order, Active = true, PlayerName = "Player0",
                SkirmishPlacement = new SkirmishPlacement { Player = new Vector2(10, 10), Peasants = new Vector2(10, 16), Squad = new Vector2(16, 16), Team = new List<int>() },
                Buildings = { new BuildingData { PlaceableData = new PlaceableData { Identifier = "Farm", Position = new Vector2(16, 8), State = "Default" } } }
            });
            // Player1's base point (30,26) is where the human's building must stand, because slot
            // index 1 is locked for the human.
            data.PlayerData.Add(new PlayerData
            {
                Color = "Blue", Race = Race.Order, PlayerName = "Player1",
                SkirmishPlacement = new SkirmishPlacement { Player = new Vector2(30, 26), Peasants = new Vector2(30, 20), Squad = new Vector2(24, 20), Team = new List<int>() }
            });
            data.PublishedMetadata = new PublishedMetadata
            {
                Name = "Twin Rivers", Description = "Two players by the rivers", NumberOfPlayers = 2, MapType = "SKIRMISH",
                LockedActivePlayerSlotIndex = 1
            };
            return data;
        }

        /// <summary>Each living entity of the scene: its owner, label and cell.</summary>
        private static List<string> Entities() =>
            UnityEngine.Object.FindObjectsOfType<Entities.Entity>().Where(e => e.IsAlive)
                .Select(e => e.GetComponent<Entities.Components.Loyal>()?.Player?.PlayerName + " " + e.Name + " "
                             + Mathf.RoundToInt(e.transform.position.x) + "," + Mathf.RoundToInt(e.transform.position.y))
                .OrderBy(e => e, StringComparer.Ordinal).ToList();

        /// <summary>
        /// An 8x6 texture, whose size the listing test reads back from the map image's sprite.
        /// </summary>
        private static Texture2D Preview() => new Texture2D(8, 6);

        private static Dropdown Dropdown(MenuRun run, string name) => run.Ui(name).GetComponent<Dropdown>();

        // A map made in the editor (two players, the human's slot locked, a building) is published: with no
        // server answering it ends in the game's "Access denied"; with the server it is created, its identifier is
        // written back and saved, and the server holds its content.
        [Fact]
        public void EditorPublishesTheMapAndKeepsItsIdentifier()
        {
            using (var workshop = new Workshop())
            using (var run = new MenuRun(MapEditorScene.Name))
            {
                // Adds a player, locks the human's slot, picks player 2 in the building editor,
                // places a building at (20,24), then opens the publish menu and types the name and
                // description.
                run.Play("ui AddPlayerButton", "ui LockActivePlayerToggle", "ui Editors2Button", "select BuildingPlayerDropdown 2",
                    "ui BuildingEditor/Grid/GridItem(Clone)", "click world 20 24", "key Escape",
                    "ui MenuButton", "ui PublishButton", "ui MapNameInput", "type Twin Rivers", "ui MapDescriptionInput", "type By the rivers");
                var meta = CustomMapContext.Default.CustomMapData.PublishedMetadata;

                // On a closed port the publish fails: the UI shows Access denied, no exception is
                // logged and the identifier stays empty.
                CustomMapPublisher.ServerBaseUrl = Workshop.Closed;
                run.Play("ui PublishMapButton", "wait 5");
                Assert.Equal("Access denied", run.Text("ProgressText"));
                Assert.DoesNotContain("[exception]", run.Log.ToString());
                Assert.True(string.IsNullOrEmpty(meta.CustomIdentifier));

                CustomMapPublisher.ServerBaseUrl = workshop.Url;
                run.Play("ui PublishMapButton", "wait 5");
                // With the real address the publish menu closes, and the identifier is set both in
                // the working copy in memory and in WorkingCopy.loriamap under the run's data
                // path.
                Assert.False(run.Shown("PublishMapMenu"), run.Log.ToString());
                var identifier = meta.CustomIdentifier;
                Assert.False(string.IsNullOrEmpty(identifier));
                var saved = JsonUtility.FromJson<CustomMapData>(ES2.Load<string>(Path.Combine(run.DataPath, "MapEditor", "WorkingCopy.loriamap")));
                Assert.Equal(identifier, saved.PublishedMetadata.CustomIdentifier);

                var published = workshop.Download(identifier);
                Assert.Equal(identifier, published.PublishedMetadata.CustomIdentifier);
                // The downloaded copy carries the name, two players and a locked index of 0, and
                // player entry 2 holds exactly one building, a MainBuilding.
                Assert.Equal(("Twin Rivers", 2, 0), (published.PublishedMetadata.Name, published.PublishedMetadata.NumberOfPlayers,
                    published.PublishedMetadata.LockedActivePlayerSlotIndex));
                Assert.Equal("MainBuilding", published.PlayerData[2].Buildings.Single().PlaceableData.Identifier);
            }
        }

        // The Skirmish screen's Workshop button lists the community maps with their names and previews;
        // picking one shows its slots, the locked one holding the profile; Built-in lists the game's maps again.
        [Fact]
        public void WorkshopButtonListsCommunityMapsWithTheirLockedSlot()
        {
            using (var workshop = new Workshop())
            using (var run = new MenuRun(prepare: _ => CampaignSave.CreateNewSave("Ann")))
            {
                // Only one map is published, so a second list entry, SceneName#2, must not exist.
                workshop.Publish(LockedSecondSlotMap(), Preview());
                run.Play("ui SkirmishButton", "ui WorkshopButton", "wait 5");
                Assert.Equal("Twin Rivers", run.Text("SceneName"));
                Assert.Null(run.Ui("SceneName#2"));
                Assert.Equal("Twin Rivers", run.Text("MapName"));
                // The 8x6 preview comes back as the size of the map image's sprite.
                Assert.Equal((8f, 6f), (run.Ui("MapImage").GetComponent<Image>().sprite.rect.width, run.Ui("MapImage").GetComponent<Image>().sprite.rect.height));
                Assert.False(run.Shown("WaitingOverlay"));
                // Slot 1 stays editable, while slot 2 is the locked slot, filled with the profile
                // made in prepare and not editable.
                Assert.True(Dropdown(run, "PlayerDropdown#1").IsInteractable());
                Assert.False(Dropdown(run, "PlayerDropdown#2").IsInteractable());
                Assert.Equal("Ann", Dropdown(run, "PlayerDropdown#2").captionText.text);

                // Built-in brings back the game's own list, with its first map shown.
                run.Play("ui BuiltInButton");
                Assert.Equal("Skirmish 01", run.Text("MapName"));
            }
        }

        // Start on a community map downloads it to Workshop/{id}/ and plays it in CustomMap: the map's
        // size and buildings, and the human on the locked slot's base; a quicksave made there (a worker less) is loaded
        // again from the main menu's Load screen: the human's slot and gold, the units and buildings (once), the bot on,
        // the match stats, and the human's objective in progress.
        [Fact]
        public void StartDownloadsTheCommunityMapAndPlaysIt()
        {
            using (var workshop = new Workshop())
            using (var run = new MenuRun(prepare: _ => CampaignSave.CreateNewSave("Ann")))
            {
                var identifier = workshop.Publish(LockedSecondSlotMap(), Preview());
                // Option 1 is chosen in the first slot's dropdown before Start, then the run waits
                // for the CustomMap scene with a bound of 300.
                run.Play("ui SkirmishButton", "ui WorkshopButton", "wait 5", "select PlayerDropdown#1 1", "ui StartButton");
                run.WaitForScene(CustomMapScene.Name, 300);
                Assert.Equal("1", File.ReadAllText(Path.Combine(run.DataPath, "Workshop", identifier, "version.txt")));
                Assert.True(File.Exists(Path.Combine(run.DataPath, "Workshop", identifier, "map.json")));
                run.Frames(5);

                // The 40x36 size and the Farm at (16,8) come from LockedSecondSlotMap, and the
                // human's building near (30,26) sits on Player1's base, the locked slot.
                Assert.Equal((40, 36), (Map.Default.Columns, Map.Default.Rows));
                Assert.Equal(identifier, CustomMap.Default.PublishedIdentifier);
                var buildings = UnityEngine.Object.FindObjectsOfType<Entities.Buildings.Building>();
                Assert.Contains(buildings, b => b.name.StartsWith("Farm") && Vector2.Distance(b.transform.position, new Vector2(16, 8)) < 3f);
                var human = UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.Active);
                Assert.Contains(buildings, b => b.GetComponent<Entities.Components.Loyal>().Player == human
                                                && Vector2.Distance(b.transform.position, new Vector2(30, 26)) < 3f);

                // Extra gold, a changed match stat and a killed worker move the state away from a
                // fresh start, so the loaded game can only match by restoring this save.
                human.AddResource(Supplies.EResourceType.Gold, 700, out _);
                Services.GameEventsManager.Default.GetMatchStats("Player").ResourcesCollected.Gold = 140;
                UnityEngine.Object.FindObjectsOfType<Entities.Components.Worker>().First(w => w.GetComponent<Entities.Components.Loyal>().Player == human)
                    .GetComponent<Entities.Entity>().ChangeHp(-1000);
                run.Frames(5);
                // Read after the changes, these are the figures the loaded game must reproduce.
                var gold = human.GetResourceStat(Supplies.EResourceType.Gold);
                var entities = Entities();
                // F5 makes the quicksave; F10 then leaves to the main menu through the exit
                // confirmation.
                run.Play("key F5");
                run.Play("key F10", "ui ExitButton", "ui ConfirmButton");
                run.WaitForScene(SceneRegistry.MainMenu);
                // Loads the save in the first cell of the main menu's Load screen.
                run.Play("ui LoadButton", "ui SavedGameCell#1", "ui LoadGameButton");
                run.WaitForScene(CustomMapScene.Name, 300);
                run.Frames(5);

                human = UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.Active);
                // The active player must again be Player1 with the same gold, and the entity list
                // must equal the earlier one, so nothing is doubled or lost.
                Assert.Equal(("Player1", gold), (human.PlayerName, human.GetResourceStat(Supplies.EResourceType.Gold)));
                Assert.Equal(entities, Entities());
                // Player0 must still be run by its Bot, the collected-gold stat must be back at
                // 140, no skirmish-over menu may be shown and the objective must still be in
                // progress.
                Assert.True(Services.PlayerManager.Default.GetPlayerByName("Player0").GetComponent<AI.Bot.Bot>().enabled);
                Assert.Equal(140, Services.GameEventsManager.Default.GetMatchStats("Player").ResourcesCollected.Gold);
                Assert.False(InGameUiTests.Active("SkirmishOverMenu"), run.Log.ToString());
                Assert.DoesNotContain("[exception]", run.Log.ToString());
                Assert.Equal(Level.Objectives.Objective.State.InProgress, UnityEngine.Object.FindObjectOfType<Level.Objectives.SkirmishObjective>().ObjectiveState);
            }
        }
    }
}
