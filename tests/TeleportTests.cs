/*
 * These tests drive the menu's teleport panel and tool switches through the Play helpers. OpenMenu
 * starts the host on a new or given data folder and opens the menu with Insert. The tests read the
 * player's and objects' places with "where" and the drawn controls with "gui". They cover places
 * and vehicles for the player, objects brought to the player, custom places saved to
 * customPlaces.json and read back on restart, disabled buttons, errors shown in the menu, and a
 * floor jack dropped through the stub's Physics.
 */
using System.IO;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class TeleportTests
    {
        static void OpenMenu(string data = null) => Run(data ?? NewDataFolder(), "press Insert\nframes 1");

        [Fact]
        public void MenuKeyOpensTheMenuAndAToolSwitchOpensAndClosesItsPanel()
        {
            OpenMenu();
            var menu = Gui();
            Assert.Contains("Teleport me to:", menu);
            Assert.Contains("Teleport to me:", menu);
            // A tool that is off has its switch marked red.
            Assert.Contains("\"Car tuning\" [red]", menu);
            Click("Tomfoolery");
            Assert.Contains("Tomfoolery:</b>", Gui());
            Click("Tomfoolery");
            Assert.DoesNotContain("Tomfoolery:</b>", Gui());
            Do("press Insert\nframes 1");
            // A second Insert closes the menu, so "gui" prints nothing.
            Assert.Equal("", Gui().Trim());
        }

        [Fact]
        public void AnErrorInAToolGoesToTheConsoleAndTheMenuStaysUsable()
        {
            OpenMenu();
            Click("Tomfoolery");
            Click("\"Jokkis\" folk race car");
            Click("Car tuning");
            Click("More...");
            // JOKKIS has a drivetrain but no axles: its tuning screen can't be drawn.
            var output = Click("Jokkis") + Do("frames 1");
            Assert.Contains("Error: System.NullReferenceException", output);
            // The error also appears in red in the menu itself.
            Assert.Contains("<color=red>Object reference not set", Gui());
            Click("Back");
            Do("frames 1");
            // After Back, the car list draws again, which shows that the error did not break the
            // menu.
            Assert.Contains("\"Disable all tunes\"", Gui());
        }

        [Fact]
        public void PlaceSetsPositionAndYawAndAVehicleLandsThePlayerAtItsDriveTriggerAboveTheCar()
        {
            OpenMenu();
            Click("Gas station");
            // Replacing "-0.0" evens out negative zero in the printed rotation.
            Assert.StartsWith("PLAYER: active True, position (-1734.8, 3.5, 941.2), rotation (0.0, 142.6, 0.0)", Last(Do("where PLAYER")).Replace("-0.0", "0.0"));
            Click("Vehicles");
            Click("Corris");
            // The car's top is at 1.75: the capsule (2 below the point, radius 0.5) is raised past it.
            Assert.StartsWith("PLAYER: active True, position (-40.4, 4.5, -20.0)", Last(Do("where PLAYER")));
            // The grille cover is missing: its button, after the parcel shelf's, is disabled.
            Click("Car stuff");
            // This clicks the button right after the parcel shelf's, and nothing goes wrong.
            Assert.DoesNotContain("Error", Do($"click {Number("Parcel shelf") + 1}\nframes 1"));
            // The player has not moved, so the disabled button did nothing.
            Assert.StartsWith("PLAYER: active True, position (-40.4, 4.5, -20.0)", Last(Do("where PLAYER")));
        }

        [Fact]
        public void CustomPlacesAreAddedRemovedAndSaved()
        {
            var data = NewDataFolder();
            OpenMenu(data);
            Click("<b>+</b>");
            // Add is grey while the name is empty, turns on after "x" is typed, and goes grey
            // again when the same name is typed after that place exists.
            Assert.Contains("\"<color=grey>Add</color>\"", Gui());
            Do($"set {Kind("text")} x\nframes 1");
            Assert.Contains("\"Add\"", Gui());
            Click("Add");
            Assert.Contains("label \"<b>x</b>: \"", Gui());
            Do($"set {Kind("text")} x\nframes 1");
            Assert.Contains("\"<color=grey>Add</color>\"", Gui());
            Assert.Contains("\"displayName\": \"x\"", File.ReadAllText(Path.Combine(data, "CheatboxPlusPlus", "customPlaces.json")));

            // A restart on the same folder reads the saved place back.
            OpenMenu(data);
            Assert.Contains("button \"x\"", Gui());
            Click("<b>+</b>");
            Click("<b>X</b>");
            Do("frames 1");
            Assert.DoesNotContain("button \"x\"", Gui());
        }

        [Fact]
        public void VehicleIsBroughtToThePlayerAndItsBodyStoppedForOneStep()
        {
            OpenMenu();
            // The second "Vehicles" is the one under "Teleport to me:". Without skip, the first is
            // under "Teleport me to:".
            Click("Vehicles", 1);
            Click("Corris");
            // The car is made kinematic for the step it is moved. The next frame turns that off
            // again.
            Assert.Equal("CORRIS: active True, position (0.0, 1.0, 2.0), rotation (0.0, 0.0, 0.0), velocity (0.0, 0.0, 0.0), kinematic True, gravity True", Last(Do("where CORRIS")).Replace("-0.0", "0.0"));
            Assert.EndsWith("kinematic False, gravity True", Last(Do("frames 1\nwhere CORRIS")));
            Click("Kekmet");
            // Bringing the Kekmet deactivates its Engaged and Hitch objects.
            var detached = Do("where Engaged\nwhere Hitch");
            Assert.Contains("Engaged: active False", detached);
            Assert.Contains("Hitch: active False", detached);
            // An inactive object's button and a missing one's are disabled.
            Click("Car stuff", 1);
            var list = Gui();
            Assert.Contains("\"<color=grey>Parcel shelf</color>\"", list);
            Assert.Contains("\"<color=grey></color>\"", list);
        }

        [Fact]
        public void ModStuffSwitchOpensItsListAndClosesItAgain()
        {
            OpenMenu();
            // The private teleport field of the running instance is read by reflection so that a
            // mod object named "crate" can be added. Its button shows "Crate".
            var teleport = (CheatboxPlusPlus.Teleport)typeof(CheatboxPlusPlus.Cpp).GetField("teleport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(CheatboxPlusPlus.Cpp.instance);
            teleport.modObjects.Add(new CheatboxPlusPlus.Teleport.Object("crate"));
            Do("frames 1");
            Click("Mod stuff", 1);
            var list = Do("frames 1\ngui");
            Assert.Contains("\"Mod stuff\" [green]", list);
            Assert.Contains("\"Crate\"", list);
            Click("Mod stuff", 1);
            Assert.DoesNotContain("\"Crate\"", Gui());
        }

        [Fact]
        public void ItemsExtrasBringTheLidOffTheCdsAndTheSandbags()
        {
            OpenMenu();
            Click("Items", 1);
            Click("Bucket lid");
            Click("All Cd's");
            Click("Vanilla sandbags");
            // Each of these brought items lands at (0, 1, 2).
            var output = Do("where OnBucket\nwhere cd(itemx)\nwhere cd(item3)\nwhere sandbag(item2)");
            Assert.Contains("OnBucket: active False", output);
            Assert.Contains("cd(itemx): active True, position (0.0, 1.0, 2.0)", output);
            Assert.Contains("cd(item3): active True, position (0.0, 1.0, 2.0)", output);
            Assert.Contains("sandbag(item2): active True, position (0.0, 1.0, 2.0)", output);
        }

        [Fact]
        public void InstalledPartIsLeftWhereItIs()
        {
            OpenMenu();
            Click("Car stuff", 1);
            Click("Steering column");
            Assert.Contains("Can't teleport installed stuff!", Gui());
            // The installed column stays at (-40, 2, -20).
            Assert.StartsWith("Steering Column(VINX0): active True, position (-40.0, 2.0, -20.0)", Last(Do("where Steering Column(VINX0)")));
        }

        [Fact]
        public void FloorJackSnapsToTheFloorPastTheToolsLayer()
        {
            OpenMenu();
            Click("Car stuff", 1);
            Click("Floor jack");
            // The toolbox on the Tools layer under it is 0.5 high; the floor's top is at 0.
            Assert.StartsWith("floor jack(itemx): active True, position (0.0, -1.5, 2.0)", Last(Do("where floor jack(itemx)")));
        }
    }
}
