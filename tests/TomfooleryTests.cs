/*
 * Drives the mod's menu through a scripted session: Insert opens it, and Click picks entries by
 * their label. With MAITO destroyed beforehand, the milk cart entry is expected to be missing from
 * the GUI. The hydrocopter entry activates the copter, and the next two frames show its sound
 * being set up and its body going from kinematic to non-kinematic. The Jokkis entry is clicked
 * twice to show that a second click puts the car back.
 */
using HutongGames.PlayMaker.Actions;
using MSCLoader;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class TomfooleryTests
    {
        [Fact]
        public void FirstPressSwitchesTheObjectOnAndRunsItsSpawnEveryPressBringsIt()
        {
            Run("press Insert\nframes 1");
            // MAITO is destroyed before the menu is opened, and this is what the "Milk cart?"
            // check on the next lines depends on.
            Object.Destroy(Host.Find("MAITO"));
            Click("Tomfoolery");
            Assert.DoesNotContain("Milk cart?", Gui());

            Click("Hydrocopter prototype");
            var copter = Host.Find("HYDROCOPTER");
            Assert.True(copter.activeSelf);
            // Start runs in the next frame: it tunes the sound and holds the body for one frame.
            Assert.EndsWith("kinematic True, gravity True", Last(Do("frames 1\nwhere HYDROCOPTER")));
            var sound = Host.Find("GameObject");
            Assert.Equal((0.1f, 1f), (sound.GetComponent<AudioDistortionFilter>().distortionLevel, sound.GetComponent<AudioSource>().spatialBlend));
            Assert.Equal(0.5f, sound.GetPlayMaker("FSM").GetState("State 1").GetAction<SetAudioVolume>(3).volume.Value);
            Assert.EndsWith("kinematic False, gravity True", Last(Do("frames 1\nwhere HYDROCOPTER")));
            Assert.False(Host.Find("Force").activeSelf);
            // Force stays inactive until PLAYER becomes a child of the copter, and it is active
            // one frame after the parenting.
            Host.Find("PLAYER").transform.SetParent(copter.transform);
            Do("frames 1");
            Assert.True(Host.Find("Force").activeSelf);

            Click("\"Jokkis\" folk race car");
            Assert.False(Host.Find("JOKKIS").GetComponent<Drivetrain>().shifter);
            // The car is moved away first, so finding it at (0, 1, 2) afterwards shows the second
            // click repositions it.
            Host.Find("JOKKIS").transform.position = Vector3.zero;
            Click("\"Jokkis\" folk race car");
            Assert.Contains("JOKKIS: active True, position (0.0, 1.0, 2.0)", Do("where JOKKIS"));
        }
    }
}
