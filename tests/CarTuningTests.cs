/*
 * These tests drive the Car tuning tool through the Play helpers. OpenTool starts the host on a
 * data folder, opens the menu with Insert and clicks the tool. Tune picks a car and opens its
 * sections, and Type and Tick switch a field on and set it. Each test then checks one of three
 * things: the car's components found by object name, the "gui" dump of the last drawn controls, or
 * the tuningConfigs.json file in the data folder. The static data field joins these steps:
 * OpenTool records the folder, SavedTunes reads from it, and passing it back restarts the host on
 * the same folder so that loading can be checked.
 */
using System.IO;
using System.Linq;
using HutongGames.PlayMaker;
using MSCLoader;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class CarTuningTests
    {
        /// <summary>
        /// This field is overwritten by each OpenTool call and read by SavedTunes. Tests can share
        /// it only because Play.cs turns off parallel test runs.
        /// </summary>
        static string data;

        /// <summary>Opens the menu and the Car tuning tool.</summary>
        static void OpenTool(string folder = null)
        {
            // The one frame after Insert draws the menu, so that Click can find "Car tuning" among
            // the controls.
            Run(data = folder ?? NewDataFolder(), "press Insert\nframes 1");
            Click("Car tuning");
        }

        /// <summary>Selects the car and opens the sections.</summary>
        static void Tune(string car, params string[] sections)
        {
            Click(car);
            Do("frames 1");
            // Section headers are buttons whose text is the bold name, so they are matched by that
            // exact text.
            foreach (var section in sections) Click($"<b>{section}</b>");
        }

        /// <summary>Switches the field on and types the value into its text field.</summary>
        static void Type(string field, string value, int skip = 0)
        {
            // Clicking the field's name switches it on. The control right after it is its text
            // field, and skip picks a later field of the same name.
            Click(field, skip);
            Do($"set {Number(field, skip) + 1} {value}\nframes 2");
        }

        /// <summary>Switches the bool field on and ticks it.</summary>
        static void Tick(string field)
        {
            Click(field);
            // For a bool field, the control after the switch is the tick box.
            Do($"click {Number(field) + 1}\nframes 1");
        }

        static string SavedTunes => File.ReadAllText(Path.Combine(data, "CheatboxPlusPlus", "tuningConfigs.json"));

        static T Car<T>(string name) => Host.Find(name).GetComponent<T>();

        [Fact]
        public void ListShowsPlayerCarsThenNpcCarsThenTheOthersInNameOrder()
        {
            OpenTool();
            Click("More...");
            // Only the buttons from "Disable all tunes" onward belong to the car list, so those
            // before it are dropped.
            var names = Host.Controls.Where(c => c.kind == "button").Select(c => c.text).SkipWhile(t => t != "Disable all tunes").ToList();
            // Tune buttons, bold section headers and "More..." are removed, which leaves the car
            // names. Greyed cars keep their color markup in the text.
            var cars = names.Where(t => !t.Contains("tune") && !t.Contains("<b>") && t != "More...").ToList();
            Assert.Equal(new[] { "Corris", "Sorbet", "Gifu", "Kekmet", "Machtwagen", "Bachglotz", "Jonnez es", "Bus", "Heppa", "<color=grey>Jokkis</color>", "<color=grey>Van</color>" }, cars);
        }

        [Fact]
        public void TuningScreenShowsTheSectionsAndFieldsEachCarHasAndKeepsTypedMath()
        {
            OpenTool();
            Tune("Corris", "Engine", "Axles");
            Click("<b>Front</b>");
            var corris = Gui();
            // Before anything is changed, Apply is drawn grey.
            Assert.Contains("\"<color=#808080FF>Apply</color>\"", corris);
            Assert.DoesNotContain("Gearbox", corris);
            Assert.DoesNotContain("Max torque rpm", corris);
            Assert.DoesNotContain("Suspension rate", corris);
            // Opening the tuning screen already writes an entry for the car to the file.
            Assert.Contains("\"carName\": \"CORRIS\"", SavedTunes);
            // The typed text is evaluated, so "300 * 2" shows as 600.
            Type("Max power", "300 * 2");
            Do("frames 1");
            Assert.Contains("text = 600", Gui());
            Click("Back");
            Do("frames 1");
            Tune("Gifu", "Axles");
            Assert.Contains("<b>Other 1</b>", Gui());
            Click("Back");
            Do("frames 1");
            Tune("Kekmet", "Gearbox");
            var kekmet = Gui();
            Assert.Contains("\"Shift up rpm\"", kekmet);
            Assert.DoesNotContain("Final drive ratio", kekmet);
            Assert.Contains("\"Gear ratios\"", kekmet);
        }

        [Fact]
        public void ApplyWritesTheFieldsIntoTheCarAndMovesAndGrowsTheWheelsFromTheirUntunedValues()
        {
            OpenTool();
            const string sorbet = "SORBET(190-200psi)";
            Tune("Sorbet", "Engine", "Control", "Axles");
            Click("<b>Front</b>");
            Type("Max power", "250");
            Tick("Tcs");
            Type("Max steering angle", "40");
            Type("Wheel offset", "5");
            Type("Radius increase", "10");
            Tick("Powered");
            Click("Apply");
            Do("frames 1");

            // Index 0 is the left front wheel, which is why its x below is negative.
            var wheel = Car<Axles>(sorbet).frontAxle.wheels[0];
            Assert.Equal(250f, Car<Drivetrain>(sorbet).maxPower);
            Assert.True(Car<CarController>(sorbet).TCS);
            Assert.Equal(40f, wheel.maxSteeringAngle);
            // Ticking Powered on the front axle brings the powered wheel count to 4.
            Assert.Equal(4, Car<Drivetrain>(sorbet).poweredWheels.Length);
            // 5 cm outward on the left wheel, which the kingpin's FSM keeps when it sets the wheel's place.
            Assert.Equal(-0.85f, wheel.transform.localPosition.x, 3);
            // Radius increase 10 on an untuned 0.3 radius gives 0.3 + 0.10 = 0.4. The wheel's
            // first child is scaled by 0.4 / 0.3 ≈ 1.333 to match.
            Assert.Equal(0.4f, wheel.radius, 3);
            Assert.Equal(0.4f / 0.3f, wheel.transform.GetChild(0).localScale.x, 3);

            // Clicking the field names again switches them off. Apply then puts back the untuned
            // values, -0.8 and 0.3, rather than keeping the tuned ones.
            Click("Wheel offset");
            Click("Radius increase");
            Click("Apply");
            Assert.Equal(-0.8f, wheel.transform.localPosition.x, 3);
            Assert.Equal(0.3f, wheel.radius, 3);
        }

        [Fact]
        public void WheelOffsetWithoutKingpinPushesEachWheelOutwardAndUpIsNegated()
        {
            OpenTool();
            Tune("Machtwagen", "Axles");
            Click("<b>Front</b>");
            Type("Wheel offset", "5");
            // Number + 1 would be the offset's own text field. Here the control three places after
            // the switch is set to 1.
            Do($"set {Number("Wheel offset") + 3} 1\nframes 2");
            Click("Apply");
            var wheels = Car<Axles>("MACHTWAGEN").frontAxle.wheels;
            // Both wheels move the same distance away from the centre, to -0.85 and +0.85, and end
            // at the same y.
            Assert.Equal((-0.85f, -0.51f), (wheels[0].transform.localPosition.x, wheels[0].transform.localPosition.y));
            Assert.Equal((0.85f, -0.51f), (wheels[1].transform.localPosition.x, wheels[1].transform.localPosition.y));
        }

        [Fact]
        public void GripFactorOnCorrisSwitchesTheWheelsSetGripOff()
        {
            OpenTool();
            Tune("Corris", "Axles");
            Click("<b>Rear</b>");
            Type("Forward grip factor", "2");
            Click("Apply");
            var rear = Car<Axles>("CORRIS").rearAxle.wheels;
            // Grip was set only on the rear axle, so only the rear wheels' SetGrip FSMs are
            // switched off.
            Assert.False(rear[0].gameObject.GetPlayMaker("SetGrip").enabled);
            Assert.True(Car<Axles>("CORRIS").frontAxle.wheels[0].gameObject.GetPlayMaker("SetGrip").enabled);
            Assert.Equal(2f, rear[1].forwardGripFactor);
        }

        [Fact]
        public void GearEditorNamesTheGearsAndApplyAddsTheGearIndicator()
        {
            OpenTool();
            Tune("Sorbet", "Gearbox");
            Click("Gear ratios");
            // "+" adds a gear, and the labels run R, N, then the forward gears.
            Click("<size=20>+</size>");
            Assert.Equal(new[] { "R", "N", "1", "2", "3", "4", "5" }, GearNames());
            Assert.Equal("1", Host.Controls[Kind("text", 6) - 1].value);
            Click("<size=20>-</size>");
            Click("<size=20>-</size>");
            // With the second text field at -2, no gear can be named and every label shows "?".
            Do($"set {Kind("text", 1)} -2\nframes 3");
            Assert.Equal(new[] { "?", "?", "?", "?", "?" }, GearNames());
            Do($"set {Kind("text", 2)} 0\nframes 3");
            // Once the third field is 0, the gears read as two reverse gears, neutral and two
            // forward gears.
            Assert.Equal(new[] { "R2", "R1", "N", "1", "2" }, GearNames());
            Click("Apply");
            Do("frames 1");

            var car = Car<Drivetrain>("SORBET(190-200psi)");
            Assert.Equal(new[] { -3.5f, -2f, 0f, 2f, 1.4f }, car.gearRatios);
            // In the ratios -3.5, -2, 0, 2, 1.4, neutral is index 2 (ratio 0) and first gear is
            // index 3. The first reverse is index 1, the reverse gear nearest neutral.
            Assert.Equal((2, 3, 1), (car.neutral, car.first, car.firstReverse));
            // The car is in gear 2, now neutral; the starter, found by its name in other case, is told the new neutral.
            Assert.Equal("N", FsmVariables.GlobalVariables.GetFsmString("GUIgear").Value);
            // The second action of State 1 in the starter's StartHelp FSM holds the neutral gear
            // index that it was told.
            var neutral = Host.Find("STARTERxSORBET").GetPlayMaker("StartHelp").GetState("State 1").GetAction<HutongGames.PlayMaker.Actions.SetProperty>(1).targetProperty.IntParameter;
            Assert.Equal(2, neutral.Value);
        }

        /// <summary>A run that tunes SORBET's max power to 250 and lets it save.</summary>
        static void SaveSorbetTune()
        {
            OpenTool();
            Tune("Sorbet", "Engine");
            Type("Max power", "250");
            // The 25 frames give the tool time to write the typed tune to the file, which
            // SavedTunes then reads.
            Do("frames 25");
        }

        static float SorbetPower => Car<Drivetrain>("SORBET(190-200psi)").maxPower;

        [Fact]
        public void SavedTunesAreReadBackAndAppliedAtLoad()
        {
            SaveSorbetTune();
            Assert.Contains("\"maxPower\": 250.0", SavedTunes);
            Assert.DoesNotContain("RGBA(0.500, 0.500, 0.500, 1.000)>Apply", Gui());
            // Typing alone leaves the car at its untuned 100 until a restart loads the tune.
            Assert.Equal(100f, SorbetPower);

            // Restarting on the same folder reads tuningConfigs.json and applies the saved power
            // of 250.
            OpenTool(data);
            Assert.Equal(250f, SorbetPower);
            Assert.Contains("\"Tune enabled\" [green]", Gui());
            Assert.Contains("\"maxPower\": 250.0", SavedTunes);
        }

        [Fact]
        public void DisabledTunesAndDisableAllAreKeptFromLoadAndDeleteRemovesTheTune()
        {
            SaveSorbetTune();
            Click("Back");
            Do("frames 1");
            // This switches the SORBET tune off, and it is saved as disabled.
            Click("Tune enabled");
            Assert.Contains("\"disabled\": true", SavedTunes);
            OpenTool(data);
            Assert.Equal(100f, SorbetPower);
            Click("Tune disabled");
            // After the tune is enabled again, "Disable all tunes" still keeps it from being
            // applied at the next load.
            Click("Disable all tunes");
            Assert.Contains("\"disableAll\": true", SavedTunes);
            OpenTool(data);
            Assert.Equal(100f, SorbetPower);
            // The red X deletes the tune, which removes every SORBET entry from the file.
            Click("<color=red>X</color>");
            Assert.DoesNotContain("SORBET", SavedTunes);
        }

        /// <summary>The labels of the gear fields.</summary>
        static string[] GearNames() => Host.Controls.Where(c => c.kind == "label" && c.text.StartsWith("<b>") && c.text.EndsWith("</b>: ") && !c.text.Contains("size"))
            .Select(c => c.text[3..^6]).ToArray();
    }
}
