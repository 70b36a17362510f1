/*
 * Adds a grab tool and a noclip fly mode to the game, driven from the per-frame update hook that
 * the loader calls. Each frame, Mod_Update reads the toggle keys, moves the player while noclip is
 * on, and runs the grab logic while grab mode is on. The grab logic shares grabbedObject and
 * grabbedRb with TryGrab, DropObject and the GUI. Clones made while holding an object are tracked
 * in clonedObjects and saved by name, position and rotation; on load each one is re-created by
 * copying a scene object found under the saved name. Short status messages are set by ShowMessage
 * and drawn by Mod_OnGUI until their timer runs out.
 */
using MSCLoader;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace UltimateGrab
{
    public class UltimateGrab : Mod
    {
        public override string ID => "UltimateGrab";
        public override string Name => "Ultimate Grab";
        public override string Author => "ExampleModder";
        public override string Version => "1.1";
        public override Game SupportedGames => Game.MyWinterCar;

        private bool isNoclip = false;
        private bool grabModActive = false;
        /// <summary>
        /// Can be non-null while grabbedRb is null when the ray hits an object with no Rigidbody;
        /// the hold logic is then skipped, but a click still drops it and Delete still destroys it.
        /// </summary>
        private GameObject grabbedObject = null;
        private Rigidbody grabbedRb;

        /// <summary>
        /// Reset to the real camera distance on each grab, then kept between 1 and 100 by the
        /// distance keys.
        /// </summary>
        private float grabDistance = 3f;
        /// <summary>
        /// Cycles 0, 1, 2 to rotate about the camera's up, right and forward axes, shown in the GUI
        /// as Side, Up/Down and Tilt.
        /// </summary>
        private int rotationAxisMode = 0; 
        private float flySpeed = 20f;

        private GUIStyle labelStyle;
        private GUIStyle shadowStyle;

        /// <summary>
        /// Counts down in unscaled seconds; the message is drawn while it is above zero.
        /// </summary>
        private float uiMessageTimer = 0f;
        private string uiMessage = "";

        private SettingsSlider throwSlider;

		private SettingsKeybind keyToggleGrab;
        private SettingsKeybind keyToggleNoclip;
        private SettingsKeybind keyDeleteObj;
        private SettingsKeybind keyDistMinus, keyDistPlus;
        private SettingsKeybind keyRotateMode;
        private SettingsKeybind keyFreezeObj; 
        private SettingsKeybind keyCloneObj;

        /// <summary>
        /// Only objects in this list are saved. Destroyed entries become Unity-null and are pruned
        /// at save time.
        /// </summary>
        private List<GameObject> clonedObjects = new List<GameObject>();

        /// <summary>
        /// On load, name is used to find a scene object to copy, so it must match an existing
        /// object's name.
        /// </summary>
        public class SavedObject
        {
            public string name;
            public SerializableVector3 pos;
            public SerializableQuaternion rot;
        }

        /// <summary>
        /// Holds a Vector3 as plain public fields for the save file; ToVector3 rebuilds it on load.
        /// </summary>
        public class SerializableVector3
        {
            public float x, y, z;
            public SerializableVector3() { }
            public SerializableVector3(Vector3 v) { x = v.x; y = v.y; z = v.z; }
            public Vector3 ToVector3() { return new Vector3(x, y, z); }
        }

        public class SerializableQuaternion
        {
            public float x, y, z, w;
            public SerializableQuaternion() { }
            public SerializableQuaternion(Quaternion q) { x = q.x; y = q.y; z = q.z; w = q.w; }
            public Quaternion ToQuaternion() { return new Quaternion(x, y, z, w); }
        }

        public override void ModSetup()
        {
            SetupFunction(Setup.Update, Mod_Update);
            SetupFunction(Setup.OnGUI, Mod_OnGUI);
            SetupFunction(Setup.ModSettings, Mod_Settings);
            SetupFunction(Setup.OnSave, Mod_OnSave);
            SetupFunction(Setup.OnLoad, Mod_OnLoad);
        }

        private void Mod_Settings()
        {
            Settings.AddHeader("General Settings");
            // The throw speed is this value divided by 10, so the default of 300 throws at 30
            // units per second.
            throwSlider = Settings.AddSlider("throwForce", "Throw Force", 50f, 2000f, 300f);

            Keybind.AddHeader("Keybinds");
            keyToggleGrab = Keybind.Add("toggleGrab", "Toggle Grab Mode", KeyCode.F9);
            keyToggleNoclip = Keybind.Add("toggleNoclip", "Toggle Noclip", KeyCode.F8);
            keyDeleteObj = Keybind.Add("deleteObj", "Delete Object", KeyCode.Delete);
            keyDistMinus = Keybind.Add("distMinus", "Distance Decrease", KeyCode.R);
            keyDistPlus = Keybind.Add("distPlus", "Distance Increase", KeyCode.T);
            keyRotateMode = Keybind.Add("rotateMode", "Change Rotation Axis", KeyCode.Q);
            keyFreezeObj = Keybind.Add("freezeObj", "Freeze Object", KeyCode.End);
            keyCloneObj = Keybind.Add("cloneObj", "Clone Object", KeyCode.Home);
        }

        private void Mod_Update()
        {
            // In the main menu, grab mode is forced off and nothing else runs. isNoclip is left as
            // it is.
            if (Application.loadedLevelName == "MainMenu")
            {
                grabModActive = false;
                return;
            }

            HandleInputGlobal();
            if (isNoclip) MoveNoclip();
            if (grabModActive) UpdateGrabLogic();

            // Uses unscaled time, so messages still fade when the game's time scale is zero.
            if (uiMessageTimer > 0) uiMessageTimer -= Time.unscaledDeltaTime;
        }

        private void HandleInputGlobal()
        {
            if (keyToggleGrab.GetKeybindDown())
            {
                grabModActive = !grabModActive;
                // Dropping on switch-off turns gravity back on for the held body.
                if (!grabModActive) DropObject();
                ShowMessage(grabModActive ? "Grab Mode: ON" : "Grab Mode: OFF");
            }

            if (keyToggleNoclip.GetKeybindDown())
            {
                ToggleNoclip();
            }
        }

        private void ToggleNoclip()
        {
            // The flag flips even when no player is found, so the movement state and the player's
            // components can fall out of step.
            isNoclip = !isNoclip;
            GameObject player = GetPlayer();
            if (player)
            {
                CharacterController cc = player.GetComponent<CharacterController>();
                // The CharacterController and the Rigidbody are both switched so the player
                // neither collides nor falls while flying, and turning noclip off undoes both.
                if (cc != null) cc.enabled = !isNoclip;
                Rigidbody pRb = player.GetComponent<Rigidbody>();
                if (pRb != null)
                {
                    pRb.isKinematic = isNoclip;
                    pRb.detectCollisions = !isNoclip;
                    if (isNoclip) pRb.velocity = Vector3.zero;
                }
            }
            ShowMessage(isNoclip ? "Noclip: ON" : "Noclip: OFF");
        }

        private void MoveNoclip()
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // Scroll sets the speed only when nothing is held, because the grab logic uses scroll
            // to rotate the held object. For example, a scroll of 0.1 adds 15, within the 5 to
            // 2500 range.
            if (scroll != 0 && grabbedObject == null)
            {
                flySpeed = Mathf.Clamp(flySpeed + (scroll * 150f), 5f, 2500f);
                ShowMessage($"Speed: {flySpeed:F0}");
            }

            Transform cam = Camera.main.transform;
            // The camera-relative direction is normalized, so diagonal moves are not faster. Space
            // and Shift are added after normalizing, so moving up or down at the same time can
            // exceed the set speed.
            Vector3 vec = (cam.forward * Input.GetAxis("Vertical") + cam.right * Input.GetAxis("Horizontal")).normalized;
            if (Input.GetKey(KeyCode.Space)) vec += Vector3.up;
            if (Input.GetKey(KeyCode.LeftShift)) vec -= Vector3.up;

            GameObject player = GetPlayer();
            if (player)
            {
                // The transform is moved directly, and the velocity is zeroed so physics does not
                // carry the player on after input stops.
                player.transform.position += vec * flySpeed * Time.deltaTime;
                if (player.GetComponent<Rigidbody>())
                    player.GetComponent<Rigidbody>().velocity = Vector3.zero;
            }
        }

        private void UpdateGrabLogic()
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (grabbedObject == null) TryGrab();
                else DropObject();
            }

            if (grabbedObject != null && grabbedRb != null)
            {
                // Distance changes by 5 units per second while a key is held, clamped to the range
                // 1 to 100.
                if (keyDistMinus.GetKeybind()) grabDistance = Mathf.Max(1f, grabDistance - 5f * Time.deltaTime);
                if (keyDistPlus.GetKeybind()) grabDistance = Mathf.Min(100f, grabDistance + 5f * Time.deltaTime);

                if (keyRotateMode.GetKeybindDown())
                {
                    rotationAxisMode = (rotationAxisMode + 1) % 3;
                }

                // Zeroing both velocities every frame means the held object moves only by the lerp
                // below and the scroll rotation.
                grabbedRb.velocity = Vector3.zero;
                grabbedRb.angularVelocity = Vector3.zero;

                Vector3 holdPos = Camera.main.transform.position + (Camera.main.transform.forward * grabDistance);
                // The lerp factor is deltaTime times 20. At 60 fps, about a third of the remaining
                // gap closes each frame, and at frame times of 0.05 s or more the factor reaches
                // 1, so the object snaps to the hold point.
                grabbedObject.transform.position = Vector3.Lerp(grabbedObject.transform.position, holdPos, Time.deltaTime * 20f);

                float scroll = Input.GetAxis("Mouse ScrollWheel");
                if (scroll != 0)
                {
                    Vector3 rotAxis = Vector3.up;
                    Transform camT = Camera.main.transform;
                    if (rotationAxisMode == 0) rotAxis = camT.up;
                    if (rotationAxisMode == 1) rotAxis = camT.right;
                    if (rotationAxisMode == 2) rotAxis = camT.forward;

                    // Rotates about a camera axis in world space, so a scroll of 0.1 turns the
                    // object 20 degrees whatever its own orientation.
                    grabbedObject.transform.Rotate(rotAxis, scroll * 200f, Space.World);
                }

                if (Input.GetMouseButtonDown(1))
                {
                    // The body is kept locally because DropObject clears grabbedRb. The drop turns
                    // gravity on first, then the throw velocity is applied.
                    Rigidbody rb = grabbedRb;
                    DropObject();
                    float value = throwSlider.GetValue();
                    rb.velocity = Camera.main.transform.forward * (value / 10f);
                }

                if (keyFreezeObj.GetKeybindDown())
                {
                    // DropObject turns gravity on afterwards, but a kinematic body stays where it
                    // was left.
                    grabbedRb.isKinematic = true;
                    DropObject();
                    ShowMessage("Object FROZEN");
                }

                if (keyCloneObj.GetKeybindDown())
                {
                    GameObject clone = (GameObject)Instantiate(grabbedObject, grabbedObject.transform.position, grabbedObject.transform.rotation);
                    if (clone)
                    {
                        // Strips "(Clone)" so the saved name matches the original for the lookup
                        // on load. For example, "crate(Clone)" becomes "crate".
                        clone.name = grabbedObject.name.Replace("(Clone)", "");
                        // The copy takes the held body's gravity, which is off while held.
                        Rigidbody cloneRb = clone.GetComponent<Rigidbody>();
                        if (cloneRb) cloneRb.useGravity = true;
                        clonedObjects.Add(clone);
                        ShowMessage("Object CLONED");
                    }
                }
            }

            if (keyDeleteObj.GetKeybindDown())
            {
                // A held object is taken out of the clone list before it is destroyed. An object
                // destroyed by looking at it is left in the list and pruned at the next save.
                if (grabbedObject)
                {
                    if (clonedObjects.Contains(grabbedObject))
                    {
                        clonedObjects.Remove(grabbedObject);
                    }

                    Destroy(grabbedObject);
                    grabbedObject = null;
                    grabbedRb = null;
                }
                else
                {
                    GameObject lookObj = GetLookObject(100f);
                    if (lookObj) Destroy(lookObj);
                }
            }
        }

        private void TryGrab()
        {
            GameObject hit = GetLookObject(100f);
            if (hit)
            {
                grabbedObject = hit;
                grabbedRb = hit.GetComponent<Rigidbody>();
                if (grabbedRb)
                {
                    // The held body is made non-kinematic with gravity off, and the distance is
                    // taken from where it already is, so the grab does not make it jump.
                    grabbedRb.isKinematic = false;
                    grabbedRb.useGravity = false;
                    grabbedRb.detectCollisions = true;
                    grabDistance = Vector3.Distance(Camera.main.transform.position, hit.transform.position);
                }
            }
        }

        private void DropObject()
        {
            // Gravity is always turned on here, even for a body that had it off before it was
            // grabbed.
            if (grabbedRb) grabbedRb.useGravity = true;
            grabbedObject = null;
            grabbedRb = null;
        }

        private GameObject GetLookObject(float dist)
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, dist))
            {
                // Prefers the nearest Rigidbody on the hit collider or its parents, so hitting a
                // child collider grabs the whole body.
                Rigidbody rb = hit.collider.GetComponentInParent<Rigidbody>();
                return rb ? rb.gameObject : hit.collider.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Looks up the object named "PLAYER" first and falls back to the "Player" tag.
        /// </summary>
        private GameObject GetPlayer() => GameObject.Find("PLAYER") ?? GameObject.FindGameObjectWithTag("Player");

        private void ShowMessage(string msg)
        {
            uiMessage = msg;
            // Each new message replaces the last and shows for 2 seconds.
            uiMessageTimer = 2f;
        }

        private void Mod_OnGUI()
        {
            // The styles are built on the first OnGUI call, because GUI.skin can only be read
            // inside OnGUI.
            if (labelStyle == null)
            {
                labelStyle = new GUIStyle(GUI.skin.label);
                labelStyle.normal.textColor = Color.white;
                labelStyle.alignment = TextAnchor.MiddleCenter;

                shadowStyle = new GUIStyle(labelStyle);
                shadowStyle.normal.textColor = Color.black;
            }

            if (uiMessageTimer > 0)
            {
                // A 400-by-50 box centred horizontally, 50 pixels from the top.
                DrawShadowText(new Rect(Screen.width / 2 - 200, 50, 400, 50), uiMessage, 24);
            }

            if (grabModActive)
            {
                // These labels follow the axis order set in UpdateGrabLogic: 0 is camera up, 1 is
                // camera right, 2 is camera forward.
                string axisName = rotationAxisMode == 0 ? "Side" : (rotationAxisMode == 1 ? "Up/Down" : "Tilt");

                if (grabbedObject)
                {
                    DrawShadowText(new Rect(0, Screen.height - 90, Screen.width, 30), $"Dist: {grabDistance:F1}m | Axis: {axisName}", 18);
                }
                else
                {
                    DrawShadowText(new Rect(0, Screen.height - 80, Screen.width, 40), "Ready to Grab", 18);
                }
            }
        }

        /// <summary>
        /// Draws the text in black offset by 2 pixels, then in white on top. Only labelStyle's font
        /// size is restored, but shadowStyle is resized on every call anyway.
        /// </summary>
        private void DrawShadowText(Rect r, string text, int size)
        {
            int originalSize = labelStyle.fontSize;
            labelStyle.fontSize = size;
            shadowStyle.fontSize = size;

            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), text, shadowStyle);
            GUI.Label(r, text, labelStyle);

            labelStyle.fontSize = originalSize;
        }

        private void Mod_OnSave()
        {
            // Removes clones that have been destroyed, since Unity's null check treats them as
            // null.
            clonedObjects.RemoveAll(x => x == null);

            List<SavedObject> objectsToSave = new List<SavedObject>();

            foreach (GameObject obj in clonedObjects)
            {
                objectsToSave.Add(new SavedObject
                {
                    name = obj.name,
                    pos = new SerializableVector3(obj.transform.position),
                    rot = new SerializableQuaternion(obj.transform.rotation)
                });
            }

            // Writes the whole list as cloned_objects.json in this mod's save data, replacing any
            // earlier file.
            SaveLoad.SerializeSaveFile(this, objectsToSave, "cloned_objects.json");
            ModConsole.Print($"Saved {objectsToSave.Count} cloned objects.");
        }

        private void Mod_OnLoad()
        {
            List<SavedObject> loadedData = SaveLoad.DeserializeSaveFile<List<SavedObject>>(this, "cloned_objects.json");

            // With no saved data, the current clone list is left as it is.
            if (loadedData == null) return;

            clonedObjects.Clear();
            int loadedCount = 0;

            foreach (SavedObject savedData in loadedData)
            {
                // The copy is made from the first active object found with this name. It takes
                // that object's current state, which may itself be a clone already loaded in this
                // loop.
                GameObject original = GameObject.Find(savedData.name);

                if (original != null)
                {
                    GameObject newObj = (GameObject)Instantiate(original, savedData.pos.ToVector3(), savedData.rot.ToQuaternion());
                    newObj.name = savedData.name;

                    clonedObjects.Add(newObj);
                    loadedCount++;
                }
                else
                {
                    // Entries whose name matches no object are skipped and not counted.
                    ModConsole.Error("Could not find original object for clone: " + savedData.name);
                }
            }

            ModConsole.Print($"Loaded {loadedCount} cloned objects.");
        }
    }
}
