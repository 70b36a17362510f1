/*
 * Shows spawn buttons for objects that already exist in the scene. Each name's lookup is cached in
 * spawnables, misses included, so a missing object gets no button and isn't searched for again. A
 * click activates an inactive object, runs its setup callback at that moment, and moves it to the
 * player. Hydrocopter, added by one callback, tunes the copter's sound on start and switches its
 * thrust object on only while the player is under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker.Actions;
using MSCLoader;
using UnityEngine;
using static CheatboxPlusPlus.Helpers;

namespace CheatboxPlusPlus
{
    internal class Tomfoolery
    {
        private readonly Dictionary<string, GameObject> spawnables = new Dictionary<string, GameObject>();

        public void Draw()
        {
            Show.Label("Spawn", "");
            ShowSpawnable("HYDROCOPTER", "Hydrocopter prototype", o => o.AddComponent<Hydrocopter>());
            ShowSpawnable("JOKKIS", "\"Jokkis\" folk race car", o => o.GetComponent<Drivetrain>().shifter = false);
            ShowSpawnable("NPC_CARS/Amikset", "MSC Jani & Petteri");
            ShowSpawnable("potato box(xxxxx)");
            ShowSpawnable("MAITO", "Milk cart?");
            ShowSpawnable("DriveshaftCommon", "Driveshaft common???");
        }

        private void ShowSpawnable(string name, string displayName = null, Action<GameObject> onSpawn = null)
        {
            if (!spawnables.TryGetValue(name, out var spawnable))
            {
                // A null result is cached too, so each name is looked up only once.
                spawnables[name] = spawnable = Find(name);
            }

            if (spawnable == null) return;

            if (GUILayout.Button(displayName ?? Show.CleanName(name)))
            {
                // The setup callback runs only on a click that activates the object; later clicks
                // just move it.
                if (!spawnable.activeSelf)
                {
                    spawnable.SetActive(true);
                    onSpawn?.Invoke(spawnable);
                }
                TeleportToPlayer(spawnable);
            }
        }
    }

    internal class Hydrocopter : MonoBehaviour
    {
        private GameObject throttle;

        private IEnumerator Start()
        {
            throttle = Find("HYDROCOPTER/ThrustPoint/Force");
            var sound = Find("HYDROCOPTER/GameObject");
            sound.GetComponent<AudioDistortionFilter>().distortionLevel = 0.1f;
            sound.GetComponent<AudioSource>().spatialBlend = 1f;
            sound.GetPlayMaker("FSM").GetState("State 1").GetAction<SetAudioVolume>(3).volume = 0.5f;

            var rb = GetComponent<Rigidbody>();
            // Holds the rigidbody kinematic for one frame; yield null resumes on the next frame.
            rb.isKinematic = true;
            yield return null;
            rb.isKinematic = false;
        }

        private void FixedUpdate()
        {
            // The thrust object is on while the player's topmost parent is this object and off
            // otherwise, checked every physics step.
            throttle.SetActive(player.transform.root == transform);
        }
    }
}
