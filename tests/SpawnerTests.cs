/*
 * These tests drive the Spawn tool. Select resets a shared static switch, starts the host on a
 * fresh data folder, opens the tool and picks an item. Spawn lists the objects named after the
 * item plus "(Clone)" before and after pressing the tool's Spawn button and returns only the new
 * ones, so the preview clone is not counted. Data reads a variable from a named PlayMaker FSM of
 * an object. The tests compare the spawned objects' FSM data with the spawner's own, follow
 * variant sliders and buttons into both the preview and the spawned part, and check that the
 * preview is inert and goes away.
 */
using System.Linq;
using HutongGames.PlayMaker;
using MSCLoader;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class SpawnerTests
    {
        /// <summary>Opens the Spawn tool and selects the item.</summary>
        static void Select(string item)
        {
            // The variant switch is shared by every car part and outlives a run.
            typeof(CheatboxPlusPlus.CarPart).GetField("useVariantEditor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // Each Select starts a new host on its own new data folder.
            Run("press Insert\nframes 1");
            Click("Spawn");
            Click(item);
        }

        /// <summary>Presses Spawn and returns the objects it made.</summary>
        static GameObject[] Spawn(string name)
        {
            // Resources.FindObjectsOfTypeAll also returns inactive objects, so hidden clones are
            // counted too.
            GameObject[] Named() => Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.name == name + "(Clone)").ToArray();
            // One frame first lets the preview for the current selection appear, so it is already
            // in the before list.
            Do("frames 1");
            var before = Named();
            // The second control named Spawn is the spawn button. The first is the tool's switch.
            Click("Spawn", 1);
            return Named().Except(before).ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one clone of that name exists.
        /// </summary>
        static GameObject Preview(string name) => Resources.FindObjectsOfTypeAll<GameObject>().Single(o => o.name == name + "(Clone)");

        static T Data<T>(GameObject obj, string variable, string fsm = "Data") where T : NamedVariable => obj.GetPlayMaker(fsm).GetVariable<T>(variable);

        [Fact]
        public void ShopItemSpawnsItsBatchInFrontOfThePlayerWithFullConditionAndTheSpawnerKeepsItsOwn()
        {
            Select("Coolant");
            var batch = Spawn("coolant(itemx)");
            // The coolant spawns as a batch of two, stacked at heights 1 and 1.25.
            Assert.Equal(new[] { 1f, 1.25f }, batch.Select(o => o.transform.position.y));
            Assert.All(batch, o => Assert.Equal(100f, Data<FsmFloat>(o, "Condition").Value));
            var spawner = Host.Find("Coolant").GetPlayMaker("Spawn");
            // Spawned items get Condition 100, while the spawner's own FSM keeps 40.
            Assert.Equal(40f, spawner.GetVariable<FsmFloat>("Condition").Value);
            // The hooks are gone, so a second spawn works the same.
            Assert.Equal(new[] { 1f, 1.25f }, Spawn("coolant(itemx)").Select(o => o.transform.position.y));
            Assert.Equal(new[] { 0, 2, 1 }, spawner.Fsm.States.Select(s => s.Actions.Length));
        }

        [Fact]
        public void CarPartSpawnsWithMinimumWear99AndTheSpawnerKeepsItsOwn()
        {
            Select("Coil spring");
            var part = Spawn("VIN350").Single();
            Assert.Equal(99f, Data<FsmFloat>(part, "Wear").Value);
            Assert.Equal(20f, Host.Find("CoilSpring").GetPlayMaker("Spawn").GetVariable<FsmFloat>("MinimumWear").Value);
            // Single also checks that exactly one GUI line mentions Coil spring.
            Assert.DoesNotContain("•", Gui().Split('\n').Single(l => l.Contains("Coil spring")));
            Assert.Contains("Fender <b>•</b>", Gui());
        }

        [Fact]
        public void PaintVariantIsShownOnThePreviewAndCarriedByTheSpawnedPart()
        {
            Select("Door left");
            Click("Set custom variant");
            // Trim "Facelift", then paint type 3.
            Do($"set {Kind("slider")} 1\nframes 1");
            // The second slider at 3 picks Pearl paint, and the preview's material follows at
            // once.
            Do($"set {Kind("slider", 1)} 3\nframes 2");
            var preview = Preview("VIN407");
            Assert.Contains("\"<b>Paint type</b>: Pearl\"", Gui());
            Assert.Equal("CAR_PAINT_PEARL", Data<FsmMaterial>(preview, "Material", "Paint").Value.name);
            // With Special on, the spawned door carries PaintType 4, code "Y" and chrome material
            // rather than the pearl preview.
            Click("Special");
            Do("frames 1");
            var door = Spawn("VIN407").Single();
            Do("frames 1");
            Assert.Equal((4, "Y", 1), (Data<FsmInt>(door, "PaintType", "Paint").Value, Data<FsmString>(door, "Code", "Paint").Value, Data<FsmInt>(door, "Trim", "Paint").Value));
            Assert.Equal("CAR_PAINT_CHROME", Data<FsmMaterial>(door, "Material", "Paint").Value.name);

            // Special is clicked again to switch it off before the fender is selected.
            Click("Special");
            Click("Fender");
            Do($"set {Kind("slider", 1)} 2\nframes 2");
            var fender = Spawn("VIN402").Single();
            Do("frames 1");
            Assert.Equal(("C", Color.white), (Data<FsmString>(fender, "Code", "Paint").Value, Data<FsmColor>(fender, "Color", "Paint").Value));
        }

        [Fact]
        public void AxleUpholsteryRackAndPanelVariantsAreCarriedByTheSpawnedParts()
        {
            Select("Rear axle");
            Click("Set custom variant");
            // The variant slider at 2 makes the spawned axle's Type "Sport".
            Do($"set {Kind("slider")} 2\nframes 2");
            var axle = Spawn("VIN311").Single();
            Do("frames 1");
            Assert.Equal("Sport", Data<FsmString>(axle, "Type").Value);

            Click("Seat driver");
            Do($"set {Kind("slider")} 3\nframes 2");
            Assert.Contains("\"<b>Upholstery</b>: Tartan\"", Gui());
            var seat = Spawn("VIN520").Single();
            Do("frames 1");
            Assert.Equal("Upholstery_Tartan", Data<FsmMaterial>(seat, "SelectedMaterial", "Upholstery").Value.name);

            Click("Steering rack");
            // Quick and Aligned give a rack ratio of 33 with zero toe and camber.
            Click("Quick");
            Click("Aligned");
            var rack = Spawn("VIN209").Single();
            Do("frames 1");
            Assert.Equal((33f, 0f, 0f), (Data<FsmFloat>(rack, "RackRatio").Value, Data<FsmFloat>(rack, "Toe").Value, Data<FsmFloat>(rack, "Camber").Value));

            Click("Instrument panel");
            Click("Radio hole");
            var panel = Spawn("VIN506").Single();
            Do("frames 1");
            // No heater button adds 1; the radio hole is there.
            Assert.Equal(1, Data<FsmInt>(panel, "Type").Value);
        }

        [Fact]
        public void MotorOilTypeSetsThePreviewMaterialAndTheSpawnedType()
        {
            Select("Motor oil");
            // The slider value goes straight into the spawned oil's Type: 2 is shown as 10W-60.
            Do($"set {Kind("slider")} 2\nframes 2");
            Assert.Contains("\"<b>Type</b>: 10W-60\"", Gui());
            Assert.Equal("oil 10W-60", Preview("motor oil(itemx)").GetComponent<MeshRenderer>().material.name);
            var oil = Spawn("motor oil(itemx)").Single();
            Assert.Equal(2, Data<FsmInt>(oil, "Type", "Use").Value);
        }

        [Fact]
        public void CustomSpringWritesRateAndTravelScaled()
        {
            Select("Custom spring");
            var spring = Spawn("VIN350").Single();
            // These are the values at the slider's starting position. Setting it to 100 lowers the
            // rate to 17500 while Spawn still returns one spring.
            Assert.Equal((48125f, 0.1375f), (Data<FsmFloat>(spring, "SettingSpringRate").Value, Data<FsmFloat>(spring, "SettingTravel").Value));
            Do($"set {Kind("slider")} 100\nframes 1");
            spring = Spawn("VIN350").Single();
            Assert.Equal(17500f, Data<FsmFloat>(spring, "SettingSpringRate").Value);
        }

        [Fact]
        public void MaterialPartTypeSetsTheSpawnedMaterialIdAndThePreviewGoesToRegular()
        {
            Select("Hubcap");
            // The preview's FSM is put in its Regular state, whatever type is chosen.
            Assert.Equal("Regular", Preview("hubcap(itemx)").GetComponent<PlayMakerFSM>().Fsm.ActiveState.Name);
            Do($"set {Kind("slider")} 1\nframes 2");
            Assert.Contains("\"<b>Type</b>: Chrome\"", Gui());
            var hubcap = Spawn("hubcap(itemx)").Single();
            // The slider at 1 picks Chrome, which the spawned hubcap carries as MaterialID 1.
            Assert.Equal(1, Data<FsmInt>(hubcap, "MaterialID", "Material").Value);
        }

        [Fact]
        public void SandbagSpawnsACopyInFrontOfThePlayer()
        {
            Select("Sandbag");
            var sandbag = Spawn("sandbag(item1)").Single();
            // This is the spot in front of the player that the other tools also use, (0, 1, 2).
            Assert.Equal(new Vector3(0, 1, 2), sandbag.transform.position);
        }

        [Fact]
        public void PreviewIsAnInertCopyThatGoesWithTheSelectionAndTheTool()
        {
            Select("Coolant");
            var preview = Preview("coolant(itemx)");
            Assert.Equal(new Vector3(0, 1, 2), preview.transform.position);
            Click("Fender");
            // The object compares equal to null once destroyed: choosing another item removes the
            // old preview.
            Assert.True(preview == null);
            var fender = Preview("VIN402");
            // The preview has a kinematic body and a disabled collider, so it neither falls nor
            // blocks.
            Assert.True(fender.GetComponent<Rigidbody>().isKinematic);
            Assert.False(fender.GetComponent<BoxCollider>().enabled);
            // Without skip this clicks the tool's own Spawn switch, which closes the tool and
            // removes its preview.
            Click("Spawn");
            Assert.True(fender == null);
        }
    }
}
