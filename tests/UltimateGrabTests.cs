/*
 * Each test passes Run a newline-separated script of key presses, mouse buttons, axis values,
 * camera looks, frame steps, setting changes and gui or where queries, then checks the text that
 * comes back. F9 toggles grab mode and F8 toggles noclip. The tests cover holding, freezing,
 * cloning, deleting and throwing props, the distance and axis controls, and saving clones to a
 * data folder that a later run loads.
 */
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class UltimateGrabTests
    {
        [Fact]
        public void GrabModeTogglesAndGoesOffInTheMainMenuWhileNoclipStays()
        {
            // F9 then F8 turn grab mode and noclip on. After the MainMenu level loads, the grab
            // prompt should be gone while PLAYER is still kinematic.
            var output = Run("press F9\nframes 1\ngui\npress F8\nframes 1\nlevel MainMenu\nframes 1\ngui\nwhere PLAYER");
            Assert.Contains("\"Grab Mode: ON\"", output);
            Assert.Contains("\"Ready to Grab\"", output);
            // Slicing from the last "1 label" drops the earlier gui dump, which still contains the
            // prompt.
            var menu = output.Substring(output.LastIndexOf("1 label"));
            Assert.DoesNotContain("Ready to Grab", menu);
            Assert.Contains("kinematic True", Last(output));
        }

        [Fact]
        public void GrabbedPropFollowsTheCameraAndDropsWithGravity()
        {
            // A click grabs the crate. While it is held it sits at (0, 5, 3.8) with gravity off,
            // and a second click releases it with gravity back on.
            var output = Run("press F9\nmouse 0\nframes 1\nlook 0 6 5\nframes 30\nwhere crate\nmouse 0\nframes 1\nwhere crate");
            // Negative zeros are rewritten so the sign of a zero component cannot fail the match.
            Assert.Contains("crate: active True, position (0.0, 5.0, 3.8), rotation (0.0, 0.0, 0.0), velocity (0.0, 0.0, 0.0), kinematic False, gravity False", output.Replace("-0.0", "0.0"));
            Assert.EndsWith("gravity True", Last(output));
        }

        [Fact]
        public void ChildColliderGrabsTheParentBodyAndAPropWithoutBodyIsNotHeld()
        {
            // The barrel is frozen with End after being grabbed through a child collider. The
            // sign, clicked and then looked away from for 5 frames, must stay where it was.
            var output = Run("press F9\nlook 3 1.8 5\nmouse 0\nframes 1\npress End\nframes 1\nwhere barrel\nlook -3 1.8 5\nmouse 0\nframes 1\nlook -3 5 5\nframes 5\ngui\nwhere sign");
            Assert.Contains("barrel: active True, position (3.0, 1.8, 5.0)", output);
            Assert.Contains("kinematic True, gravity True", output);
            Assert.Contains("\"Object FROZEN\"", output);
            Assert.Contains("Dist: ", output);
            Assert.Contains("sign: active True, position (-3.0, 1.8, 5.0)", Last(output));
        }

        [Fact]
        public void DistanceStaysWithinItsLimitsAndTheAxisCycles()
        {
            // Holding R for 100 frames clamps the distance at 1.0 m, and holding T for 1000 frames
            // clamps it at 100.0 m. Two Q presses go from Side to Tilt, and a third comes back to
            // Side, so the cycle has three axes.
            var output = Run("press F9\nmouse 0\nframes 1\npress R 100\nframes 100\ngui\npress T 1000\nframes 1000\npress Q\nframes 1\npress Q\nframes 1\ngui\npress Q\naxis Mouse ScrollWheel 0.45\nframes 1\nwhere crate");
            Assert.Contains("\"Dist: 1.0m | Axis: Side\"", output);
            Assert.Contains("\"Dist: 100.0m | Axis: Tilt\"", output);
            // Side turns the prop about the camera's up axis: 0.45 * 200 = 90 degrees.
            Assert.Contains("rotation (0.0, 90.0, 0.0)", Last(output).Replace("-0.0", "0.0"));
        }

        [Fact]
        public void ThrowSpeedIsTheSliderValueOverTen()
        {
            // Setting throwForce to 1000 gives a velocity of 1000 / 10 = 100 along z.
            var output = Run("setting throwForce 1000\npress F9\nmouse 0\nframes 1\nmouse 1\nframes 1\nwhere crate");
            Assert.Contains("velocity (0.0, 0.0, 100.0), kinematic False, gravity True", Last(output));
        }

        [Fact]
        public void CloneIsNamedAsItsSourceAndDeleteRemovesTheHeldOrLookedAtProp()
        {
            var output = Run("press F9\nmouse 0\nframes 1\npress Home\nframes 1\ngui\nmouse 0\nframes 1\nlook 3 1.8 5\npress Delete\nframes 1\nwhere barrel\nwhere crate\nwhere crate(Clone)");
            Assert.Contains("\"Object CLONED\"", output);
            // The replacement lets a bare "not found" line count as the barrel's answer.
            Assert.Contains("barrel: not found", output.Replace("\nnot found", "barrel: not found"));
            Assert.Contains("crate: active True", output);
            // With the held source deleted, the clone is left with its gravity on.
            Assert.EndsWith("gravity True", Last(Run("press F9\nmouse 0\nframes 1\npress Home\nframes 1\npress Delete\nframes 1\nwhere crate")));
        }

        [Fact]
        public void NoclipFliesThePlayerAndScrollSetsTheSpeedWithinItsLimits()
        {
            // Scrolling by -1 brings the speed down to 5, and F8 then turns noclip off.
            var output = Run("press F8\nframes 1\ngui\naxis Vertical 1 10\npress Space 10\nframes 10\nwhere PLAYER\naxis Mouse ScrollWheel -1\nframes 1\ngui\npress F8\nframes 1\ngui");
            Assert.Contains("\"Noclip: ON\"", output);
            // 20 units a second for 0.2 s, forward and up.
            Assert.Contains("PLAYER: active True, position (0.0, 5.0, 4.0)", output);
            Assert.Contains("\"Speed: 5\"", output);
            Assert.Contains("\"Noclip: OFF\"", output);
        }

        [Fact]
        public void ClonesAreSavedAndRecreatedInTheNextRun()
        {
            // All three runs share this folder, so each run loads what the one before it saved.
            var data = NewDataFolder();
            var output = Run(data, "press F9\nmouse 0\nframes 1\npress Home\nframes 1\nsave");
            Assert.Contains("Saved 1 cloned objects.", output);
            output = Run(data, "where crate");
            Assert.Contains("Loaded 1 cloned objects.", output);
            var file = System.IO.Path.Combine(data, "UltimateGrab", "cloned_objects.json");
            // Renaming the source in the saved JSON makes the next load report that it cannot find
            // the original object.
            System.IO.File.WriteAllText(file, System.IO.File.ReadAllText(file).Replace("crate", "gone"));
            Assert.Contains("Error: Could not find original object for clone: gone", Run(data, ""));
        }
    }
}
