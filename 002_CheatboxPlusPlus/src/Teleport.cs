/*
 * Draws two teleport panels. "Teleport me to" moves the player to a built-in or saved place, or to
 * a found object. "Teleport to me" moves found objects to the player. Both panels work through the
 * nested Destination type: its Place and Object subclasses each know how to move the player, and
 * Object also knows how to move itself. Objects are looked up once, when Teleport is constructed,
 * so one whose lookup finds nothing keeps a null obj and a disabled button. Custom places live in
 * customPlaces, which the constructor loads and every add or remove saves under one config key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MSCLoader;
using Newtonsoft.Json;
using UnityEngine;
using static UnityEngine.GUILayout;
using static CheatboxPlusPlus.Helpers;

namespace CheatboxPlusPlus
{

    public class Teleport
    {
        /// <summary>
        /// Name of the category chosen under "Teleport me to". It starts null, so the first
        /// category drawn, Places, claims it on the first frame.
        /// </summary>
        private string curDestinationsName;
        /// <summary>
        /// Array whose objects ShowTeleportToMe lists. ShowTeleportSelector compares it by content,
        /// and ShowTeleportToMe compares it by reference against items.
        /// </summary>
        private Object[] curTeleportObjects;
        private Vector2 teleportMeToScroll;
        
        /// <summary>
        /// The single tool instance for managing custom places; the "+" switch tests selection by
        /// reference against it.
        /// </summary>
        private readonly Cpp.Tool manageCustomLocationsTool;
        private const string saveKey = "customPlaces";

        /// <summary>
        /// Built-in places, each with a name, a player position and the yaw in degrees applied on
        /// arrival.
        /// </summary>
        private readonly Place[] places = new Place[]
        {
            new Place("Parent's house",     new Vector3(-15.84383f, -0.2938223f, 10.75182f),     133.4999f   ),
            new Place("Apartments",         new Vector3(-1282.275f, 0.07880145f, 1084.028f),     219.5999f   ),
            new Place("Gas station",        new Vector3(-1734.837f, 3.450702f, 941.2128f),       142.6499f   ),
            new Place("Pub Nappo",          new Vector3(-1548.541f, 3.15988f, 1176.945f),        2.249958f   ),
            new Place("Repair shop",        new Vector3(1550.275f, 4.776737f, 734.1163f),        54.75003f   ),
            new Place("Futufon job",        new Vector3(2175.512f, -0.4607841f, -486.4922f),     340.2001f   ),
            new Place("Ventti",             new Vector3(-162.84f, -3.68205f, 1015.378f),         331.5f      ),
            new Place("Cottage",            new Vector3(-851.6981f, -2.876818f, 513.0163f),      130.8001f   ),
            new Place("Dance pavillion",    new Vector3(469.5984f, 9.589118f, 1327.261f),        248.8126f   ),
            new Place("Flea market",        new Vector3(-1514.812f, 3.29076f, 1237.826f),        358.9124f   )
        };

        /// <summary>
        /// Vehicles with optional callbacks, which run only after the vehicle is moved to the
        /// player, not when the player goes to it.
        /// </summary>
        private readonly Object[] vehicles = new Object[]
        {
            new Object("CORRIS", _ => Cpp.CorrisMoveFix()),
            new Object("SORBET(190-200psi)"),
            new Object("GIFU(750/450psi)"),
            new Object("KEKMET(350-400psi)", kekmet =>
            {
                // Runs the same flatbed detach as the FLATBED entry before the parking brake event
                // is sent.
                DetachFlatbed();
                kekmet.transform.Find("Dashboard/ParkingBrake").GetPlayMaker("Use").SendEvent("GLOBALEVENT");
            }),
            new Object("FLATBED", _ => DetachFlatbed()),
            new Object("MACHTWAGEN"),
            new Object("BUS"),
            new Object("HEPPA"),
            new Object("BACHGLOTZ(1905kg)"),
            new Object("JONNEZ ES(Clone)")
        };

        /// <summary>
        /// The cans are matched by pattern, so their object names vary and fixed display names are
        /// passed instead of a cleaned object name.
        /// </summary>
        private readonly Object[] carStuff = new Object[]
        {
            new Object("spanner set(itemx)"),
            new Object("ratchet set(Clone)"),
            new Object("wiring mess(itemx)"),
            new Object("digging bar(itemx)"),
            new Object("parts magazine(itemx)"),
            new Object(RegexFind("gasoline.*(itemx)", ignoreCase: true), displayName: "Gasoline can"),
            new Object(RegexFind("diesel.*(itemx)", ignoreCase: true), displayName: "Diesel can"),
            new Object("warning triangle(itemx)"),
            new Object("car jack(itemx)"),
            new Object("floor jack(itemx)", o => SnapHoistToGround(o, -1.507f)),
            new Object("motor hoist(itemx)", o => SnapHoistToGround(o, 0.125f)),
            new Object("Engine Block(VINX0)"),
            new Object("Cylinder Head(VINX0)"),
            new Object("Clutch Cover Plate(VINX0)"),
            new Object("Steering Column(VINX0)"),
            new Object("Extinguisher Clamp(VINXX)"),
            new Object("Parcel Shelf(VINXX)"),
            new Object("Grille Cover(VINXX)"),
        };

        private readonly Object[] items = new Object[]
        {
            new Object("winter jacket(itemx)"),
            new Object("winter coverall(itemx)"),
            new Object("helmet(itemx)"),
            new Object("flashlight(itemx)"),
            new Object("notepad(itemx)"),
            new Object("lantern(itemx)"),
            new Object("bucket lid(itemx)", lid => lid.GetPlayMaker("Removal")?.SendEvent("REMOVE")),
            new Object("bucket(itemx)"),
            new Object("radio(itemx)"),
            new Object("sofa(itemx)"),
            new Object("camera(itemx)"),
            new Object("fireworks bag(itemx)"),
            new Object("grill(itemx)"),
            new Object("coffee pan(itemx)"),
            new Object("coffee cup(itemx)"),
            new Object("garbage barrel(itemx)"),
        };
        
        #region Tomfooleries
        
        /// <summary>
        /// Callback for the floor jack and motor hoist: after the move, it drops the tool onto the
        /// surface below by a per-tool offset.
        /// </summary>
        private static void SnapHoistToGround(GameObject hoist, float offset)
        {
            // Casts at most 4 units down. If nothing is hit, the position stays as it is. Example:
            // a hit at y = 2 with offset -1.507 puts the floor jack at y = 0.493.
            // The mask leaves out the Tools layer's bit, so the cast looks past tools.
            if (Physics.Raycast(hoist.transform.position, Vector3.down, out var hit, maxDistance: 4f, ~(1 << LayerMask.NameToLayer("Tools"))))
            {
                hoist.transform.position = hit.point + Vector3.up * offset;
            }
        }

        /// <summary>
        /// Sends TRAILERDETACH to the flatbed's Detach FSM, and does nothing if the flatbed or that
        /// FSM is missing.
        /// </summary>
        private static void DetachFlatbed()
        {
            var flatbed = Find("FLATBED");
            if (flatbed is null) return;

            flatbed.GetPlayMaker("Detach")?.SendEvent("TRAILERDETACH");
        }
        
        #endregion

        #region Load/Save
        
        private void Load()
        {
            // Fills customPlaces from the config key, passing a new empty list as the fallback.
            Config.TryLoad(saveKey, out customPlaces, new List<Place>());
        }
        
        private void Save()
        {
            Config.Save(saveKey, customPlaces);
        }
        
        #endregion

        #region Owner of Places

        /// <summary>
        /// Text in the manage tool's name box; it is cleared after each add.
        /// </summary>
        private string customPlaceName = "";
        private List<Place> customPlaces = new List<Place>();
        /// <summary>
        /// Filled by other code and shown together under "Mod stuff". Once modObjects is non-empty,
        /// it also gets a "Teleport to me" entry.
        /// </summary>
        internal List<Place> modPlaces = new List<Place>();
        internal List<Object> modObjects = new List<Object>();

        #endregion

        /// <summary>
        /// Scroll view width measured on the previous frame and used to shrink button fonts; it
        /// stays -1 until the first measurement.
        /// </summary>
        private float savedScrollWidth = -1f;

        internal Teleport()
        {
            // Load runs after the field initializers and replaces the initial empty customPlaces
            // with the saved list.
            manageCustomLocationsTool = new Cpp.Tool("Manage custom locations", 350f, ShowManageLocations);
            Load();
        }

        private void ShowManageLocations()
        {
            Space(10f);

            Show.Label("Current position", player.transform.position.ToString());
            
            BeginHorizontal();
            customPlaceName = Show.String(customPlaceName, "Name");
            // Add needs a non-empty name not already used by a custom place; built-in and mod
            // place names are not checked.
            bool addCustomLocationButtonEnabled = !string.IsNullOrEmpty(customPlaceName) 
                                                  && customPlaces.All(p => p.displayName != customPlaceName);
            if (Show.Button("Add", addCustomLocationButtonEnabled, options: ExpandWidth(false)))
            {
                var pos = player.transform.position;
                // Only the yaw is stored, which is all Place.TeleportPlayer restores.
                customPlaces.Add(new Place(customPlaceName, pos, player.transform.eulerAngles.y));
                customPlaceName = "";
                Save();
            }
            EndHorizontal();

            // Removal waits until the loop ends, because changing a List during a foreach over it
            // throws InvalidOperationException. At most one place is removed per frame.
            Place toRemove = null;
            foreach (var customPlace in customPlaces)
            {
                Show.Label(customPlace.displayName, "");
                BeginHorizontal();
                Label(customPlace.pos.ToString());
                if (Show.Button("<color=red><b>X</b></color>", true, "Remove", ExpandWidth(false)))
                {
                    toRemove = customPlace;
                }
                EndHorizontal();
            }
            if (toRemove != null)
            {
                customPlaces.Remove(toRemove);
                Save();
            }
        }

        internal void ShowTeleportMeTo()
        {
            BeginHorizontal();
            Show.Header("Teleport me to");
            var manageCustomLocationsToolEnabled = Cpp.curSelectedTool == manageCustomLocationsTool;
            if (Show.Switch("<b>+</b>", manageCustomLocationsToolEnabled, "Manage custom teleport locations.", options: ExpandWidth(false)))
            {
                // Clicking "+" turns the manage tool off if it is the current tool, and on
                // otherwise.
                Cpp.curSelectedTool = manageCustomLocationsToolEnabled ? null : manageCustomLocationsTool;
            }
            EndHorizontal();

            Destination[] curSelection = null;
            // Called once per category in a fixed order. By operator precedence, the condition
            // reads "(non-empty and switch clicked) or nothing chosen yet". So an empty category
            // draws no switch, and while curDestinationsName is null the first call, Places, takes
            // it. The chosen category's array lands in curSelection, which the list below reads.
            void ShowSelector(string name, Destination[] destinations)
            {
                var selected = name == curDestinationsName;
                if (destinations.Count() > 0 && Show.Switch(name, selected) || curDestinationsName == null)
                {
                    curDestinationsName = name;
                    selected = true;
                }
                if (selected) curSelection = destinations;
            }

            // Built-in and custom places are joined anew each frame, so a place added in the
            // manage tool shows at once.
            var allPlaces = from ds in new IEnumerable<Destination>[] { places, customPlaces }
                            from d in ds
                            select d;
            ShowSelector("Places", allPlaces.ToArray());
                
            ShowSelector("Vehicles", vehicles);
                
            ShowSelector("Car stuff", carStuff);
                
            ShowSelector("Items", items);
            
            var modDestinations = from ds in new IEnumerable<Destination>[] { modPlaces, modObjects }
                                  from d in ds
                                  select d;
            ShowSelector("Mod stuff", modDestinations.ToArray());

            // Up here so that you can teleport to a position above yourself without fear of a ton of layout switching
            teleportMeToScroll = BeginScrollView(teleportMeToScroll, ExpandWidth(true));
            Space(10f);

            foreach (var destination in curSelection)
            {
                // Shrinks the button font to fit the remembered width; ResetFontSize restores it
                // after each button.
                LimitSkinFontSize(GUI.skin.button, destination.displayName, savedScrollWidth, forceWidth: true);
                // An object that was not found has nothing to teleport to, so its button is disabled.
                if (Show.Button(destination.displayName, !(destination is Object o && o.obj == null)))
                {
                    destination.TeleportPlayer();
                }
                ResetFontSize();
            }

            EndScrollView();
            // Records the scroll view's width for the next frame's font fitting.
            UpdateLastRectWidth(ref savedScrollWidth);
        }

        internal void ShowTeleportSelector()
        {
	        // Clicking the switch of the open list closes the tool. Clicking another builds a new
	        // tool and points curTeleportObjects at that array.
	        void Select(string name, Object[] objs)
	        {
		        // This counts as selected only when the active tool draws ShowTeleportToMe.
		        // Delegate equality compares both target and method. The lists are compared by
		        // content, because the mod stuff array is built anew each frame.
		        var selected = curTeleportObjects != null && curTeleportObjects.SequenceEqual(objs) && Cpp.curSelectedTool?.draw == new Action(ShowTeleportToMe);
		        if (Show.Switch(name, selected))
		        {
			        if (selected)
			        {
				        Cpp.curSelectedTool = null;
				        return;
			        }

			        Cpp.curSelectedTool = new Cpp.Tool("Teleport " + name, 250f, ShowTeleportToMe);
			        curTeleportObjects = objs;
		        }
	        }

	        Show.Header("Teleport to me");

	        Select("Vehicles", vehicles);

			Select("Car stuff", carStuff);
				
			Select("Items", items);

			// The mod list is copied to a fresh array on every call, which is why selection
			// compares contents.
			if (modObjects.Count > 0)
			{
				Select("Mod stuff", modObjects.ToArray());
			}
        }

        internal void ShowTeleportToMe()
        {
	        foreach (var thing in curTeleportObjects)
	        {
		        // Enabled only for an object that was found and is active in the hierarchy.
		        if (Show.Button(thing.displayName, thing.obj != null && thing.obj.activeInHierarchy))
		        {
			        thing.TeleportToPlayer();
		        }
	        }

	        // Reference comparison, so the extra buttons appear only for the Items list.
	        if (curTeleportObjects != items) return;
	        
	        Space(10); // Items specific things:
	        
	        if (Button("All Cd's"))
	        {
		        // Matches top-level objects named like a CD or a CD case, plus any object whose
		        // parent is named "CDs". FindObjectsOfTypeAll also returns inactive objects.
		        foreach(var cd in Resources.FindObjectsOfTypeAll<GameObject>().Where(o => (Regex.Match(o.name, @"cd\(itemx\)|(cd case\(item\w\))").Success && o.transform.parent == null) || o.transform.parent?.name == "CDs"))
		        {
			        TeleportToPlayer(cd);
		        }
	        }

	        if (Button("Vanilla sandbags"))
	        {
		        // Looks up sandbag(item1) through sandbag(item3) by name.
		        foreach(var i in Enumerable.Range(1, 3))
		        {
			        TeleportToPlayer(Find(string.Format("sandbag(item{0})", i)));
		        }
	        }
        }
    
	/// <summary>
	/// Something the player can be sent to; displayName labels its button.
	/// </summary>
	public abstract class Destination
	{
		public string displayName;
		public abstract void TeleportPlayer();
	}

	public class Place : Destination
	{
		public Vector3 pos;
		public float yRot;

		public Place(string displayName, Vector3 pos, float yRot)
		{
			this.displayName = displayName;
			this.pos = pos;
			this.yRot = yRot;
		}

		public override void TeleportPlayer()
		{
			TeleportPlayerWithChecks(pos);
			// Sets only the y Euler angle, keeping the player's other rotation axes.
			Vector3 playerRot = player.transform.eulerAngles;
			playerRot.y = yRot;
			player.transform.eulerAngles = playerRot;
		}
	}

	/// <summary>
	/// Inside Teleport, the name Object means this nested class, not System.Object. It holds a
	/// GameObject found once at construction, plus an optional callback.
	/// </summary>
	public class Object : Destination
	{
		public GameObject obj;
		/// <summary>
		/// Runs after TeleportToPlayer moves the object; TeleportPlayer does not call it.
		/// </summary>
		public Action<GameObject> onTeleport;

		public Object(GameObject obj, Action<GameObject> onTeleport = null, string displayName = null)
		{
			// With no name given, the cleaned GameObject name is used. A null GameObject with no
			// name leaves displayName null.
			displayName ??= obj is null ? null : Show.CleanName(obj.name);

			this.displayName = displayName;
			this.onTeleport = onTeleport;
			this.obj = obj;
		}

		public Object(string objName, Action<GameObject> onTeleport = null, string displayName = null)
			: this(Find(objName), onTeleport, displayName) { }

		public override void TeleportPlayer()
		{
			// Freezes the object for one physics step. It then sends the player to the first
			// transform in its hierarchy, itself included, whose name starts with DriveTrigger, or
			// else to the object itself.
			FreezeRigidbody(obj);
			var target = obj;
			if (obj.GetComponentsInChildren<Transform>()
			       .FirstOrDefault(t => t.name.StartsWith("DriveTrigger")) is { } drive)
			{
				target = drive.gameObject;
			}
			TeleportPlayerWithChecks(target.transform.position);
		}

		public void TeleportToPlayer()
		{
			var parent = obj.transform.parent;
			// When the parent's "Data" FSM reports Installed, the part is left where it is: the
			// move, the freeze and the onTeleport callback are skipped.
			if (parent?.GetPlayMaker("Data")?.GetVariable<HutongGames.PlayMaker.FsmBool>("Installed")?.Value == true)
			{
				Cpp.SetMessage("<color=red>Can't teleport installed stuff!</color>", 2f);
				return;
			}
			// Qualified because inside Object the bare name means this parameterless method.
			Helpers.TeleportToPlayer(obj);
			FreezeRigidbody(obj);
			onTeleport?.Invoke(obj);
		}
	}

	/// <summary>
	/// Makes the rigidbody kinematic and starts a coroutine on Runner.instance that clears the flag
	/// after the next fixed update. Objects without a Rigidbody are left alone.
	/// </summary>
	internal static void FreezeRigidbody(GameObject obj)
	{
		var rb = obj.GetComponent<Rigidbody>();
		if (rb == null) return;
		rb.isKinematic = true;
		Runner.instance.StartCoroutine(UnfreezeAfterPhysicsStep(rb));
	}

	internal static void TeleportPlayerWithChecks(Vector3 position)
	{
		var controller = player.GetComponent<CharacterController>();
		// Tests a capsule reaching one controller height below and above the target, with the
		// controller's radius, and raises the target 0.1 units per overlap. Example: if the
		// capsule stops touching geometry 0.35 units up, four steps lift the player by 0.4.
		while (Physics.CheckCapsule(position + Vector3.down * controller.height, position + Vector3.up * controller.height, controller.radius))
		{
			position += Vector3.up * 0.1f;
		}

		// Moves the controller's own transform, which is the player's, since the controller comes
		// from player.
		controller.transform.position = position;
	}

	internal static IEnumerator UnfreezeAfterPhysicsStep(Rigidbody rb)
	{
		yield return new WaitForFixedUpdate();
		rb.isKinematic = false;
	}
    }
}
