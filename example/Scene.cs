using System.Linq;
using HutongGames.PlayMaker;
using MSCLoader;
using UnityEngine;

namespace Example
{
    /// <summary>The small scene the mods run in: the player, a floor and props.</summary>
    public static class Scene
    {
        public static GameObject Make(string name, Vector3 position, Transform parent = null, bool active = true)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            obj.transform.position = position;
            obj.SetActive(active);
            return obj;
        }

        public static GameObject Box(GameObject obj, Vector3 size, bool body = true)
        {
            obj.AddComponent<BoxCollider>().size = size;
            if (body) obj.AddComponent<Rigidbody>();
            return obj;
        }

        /// <summary>An FSM that starts in its first state; a state is (name, actions, (event, to state)...).</summary>
        public static PlayMakerFSM Fsm(GameObject obj, string name, params FsmState[] states)
        {
            var fsm = obj.AddComponent<PlayMakerFSM>();
            fsm.FsmName = name;
            fsm.Fsm.States = states;
            fsm.Fsm.StartState = states.FirstOrDefault()?.Name;
            return fsm;
        }

        public static FsmState State(string name, FsmStateAction[] actions = null, params (string eventName, string toState)[] transitions) => new FsmState
        {
            Name = name,
            Actions = actions ?? new FsmStateAction[0],
            Transitions = transitions.Select(t => new FsmTransition { EventName = t.eventName, ToState = t.toState }).ToArray()
        };

        public static T Var<T>(PlayMakerFSM fsm, T variable) where T : NamedVariable
        {
            fsm.Fsm.Variables.Add(variable);
            return variable;
        }

        /// <summary>One of the game's actions as the scene needs it: switches an object on or off.</summary>
        public class Activate : FsmStateAction
        {
            public GameObject target;
            public bool value;
            public override void OnEnter() => target.SetActive(value);
        }

        /// <summary>An FSM that switches its object's child off on the event, as the game's detach and removal do.</summary>
        static void Detacher(GameObject obj, string fsmName, string eventName, string child)
        {
            var target = Make(child, obj.transform.position, obj.transform);
            Fsm(obj, fsmName, State("Idle", null, (eventName, "Done")), State("Done", new FsmStateAction[] { new Activate { target = target } }));
        }

        public static void Build()
        {
            var player = Make("PLAYER", new Vector3(0, 1, 0));
            player.tag = "Player";
            player.AddComponent<CharacterController>();
            player.AddComponent<Rigidbody>();
            var camera = Make("FPSCamera", new Vector3(0, 1.8f, 0), player.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            Box(Make("Floor", new Vector3(0, -0.5f, 0)), new Vector3(100, 1, 100), body: false);

            // Props in front of the player: a crate, a barrel whose collider is on a child, a sign with no body.
            Box(Make("crate", new Vector3(0, 1.8f, 5)), Vector3.one);
            var barrel = Make("barrel", new Vector3(3, 1.8f, 5));
            barrel.AddComponent<Rigidbody>();
            Box(Make("barrel body", new Vector3(3, 1.8f, 5), barrel.transform), Vector3.one, body: false);
            Box(Make("sign", new Vector3(-3, 1.8f, 5)), Vector3.one, body: false);

            // A tool on the Tools layer in front of the player: the floor jack and motor hoist look past it.
            Box(Make("toolbox", new Vector3(0, 0.25f, 2)), new Vector3(0.5f, 0.5f, 0.5f), body: false).layer = LayerMask.NameToLayer("Tools");

            BuildTeleportTargets();
        }

        static void BuildTeleportTargets()
        {
            // Vehicles in a row at z = -20; CORRIS is moving, has a DriveTrigger and a second body.
            var vehicles = new[] { "CORRIS", "SORBET(190-200psi)", "GIFU(750/450psi)", "KEKMET(350-400psi)", "FLATBED", "MACHTWAGEN", "BUS", "HEPPA", "BACHGLOTZ(1905kg)", "JONNEZ ES(Clone)" };
            for (int i = 0; i < vehicles.Length; i++)
                Box(Make(vehicles[i], new Vector3(-40 + 8 * i, 1, -20)), new Vector3(2, 1.5f, 4));
            var corris = Host.Find("CORRIS");
            corris.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 5);
            Make("DriveTrigger", new Vector3(-40.4f, 1.2f, -20), corris.transform);
            Make("Hood", new Vector3(-40, 1.8f, -18.5f), corris.transform).AddComponent<Rigidbody>().angularVelocity = Vector3.up;
            var parkingBrake = Make("ParkingBrake", Vector3.zero, Make("Dashboard", Vector3.zero, Host.Find("KEKMET(350-400psi)").transform).transform);
            Detacher(parkingBrake, "Use", "GLOBALEVENT", "Engaged");
            Detacher(Host.Find("FLATBED"), "Detach", "TRAILERDETACH", "Hitch");
            Host.Find("JONNEZ ES(Clone)").SetActive(false);

            // Car stuff and items in rows at z = 20 and z = 30; the last car part is missing.
            var carStuff = new[] { "spanner set(itemx)", "ratchet set(Clone)", "wiring mess(itemx)", "digging bar(itemx)", "parts magazine(itemx)", "gasoline can(itemx)", "diesel can(itemx)", "warning triangle(itemx)", "car jack(itemx)", "floor jack(itemx)", "motor hoist(itemx)", "Engine Block(VINX0)", "Cylinder Head(VINX0)", "Clutch Cover Plate(VINX0)", "Extinguisher Clamp(VINXX)", "Parcel Shelf(VINXX)" };
            var items = new[] { "winter jacket(itemx)", "winter coverall(itemx)", "helmet(itemx)", "flashlight(itemx)", "notepad(itemx)", "lantern(itemx)", "bucket lid(itemx)", "bucket(itemx)", "radio(itemx)", "sofa(itemx)", "camera(itemx)", "fireworks bag(itemx)", "grill(itemx)", "coffee pan(itemx)", "coffee cup(itemx)", "garbage barrel(itemx)", "cd(itemx)", "sandbag(item1)", "sandbag(item2)", "sandbag(item3)" };
            for (int i = 0; i < carStuff.Length; i++)
                Box(Make(carStuff[i], new Vector3(-40 + 3 * i, 0.5f, 20)), new Vector3(0.5f, 0.5f, 0.5f));
            for (int i = 0; i < items.Length; i++)
                Box(Make(items[i], new Vector3(-40 + 3 * i, 0.5f, 30)), new Vector3(0.5f, 0.5f, 0.5f));
            Detacher(Host.Find("bucket lid(itemx)"), "Removal", "REMOVE", "OnBucket");
            var cds = Make("CDs", new Vector3(20, 0.5f, 30));
            Make("cd(item2)", new Vector3(20, 0.5f, 30), cds.transform);
            Make("cd(item3)", new Vector3(21, 0.5f, 30), cds.transform);

            // The steering column is installed: its parent's Data FSM says so.
            var mount = Make("steering column mount", new Vector3(-40, 2, -20), corris.transform);
            Var(Fsm(mount, "Data"), new FsmBool { Name = "Installed", Value = true });
            Box(Make("Steering Column(VINX0)", new Vector3(-40, 2, -20), mount.transform), new Vector3(0.2f, 0.2f, 1f));
        }
    }
}
