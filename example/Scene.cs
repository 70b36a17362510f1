/*
 * Builds the scene the two mods run in. It has a tagged player with a camera, a floor, props, and
 * objects under the names the mods' code looks up. Small helpers make named objects, boxes with or
 * without bodies, and PlayMaker FSMs from named states with event transitions. Build runs its
 * parts in a fixed order, because later parts find earlier objects by name. The nested action
 * classes give the FSMs behaviour when a state is entered: switching a child off, copying a
 * spawner's value into the new object's Data FSM, repeating a batch, and picking a material by
 * index.
 */
using System.Collections;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using MSCLoader;
using UnityEngine;

namespace Example
{
    /// <summary>The small scene the mods run in: the player, a floor and props.</summary>
    public static class Scene
    {
        /// <summary>
        /// Position is set after parenting, so it is always a world position, whatever the parent.
        /// </summary>
        public static GameObject Make(string name, Vector3 position, Transform parent = null, bool active = true)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            obj.transform.position = position;
            obj.SetActive(active);
            return obj;
        }

        /// <summary>
        /// With body false the object only collides and has no Rigidbody, like the floor, sign and
        /// toolbox.
        /// </summary>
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
            // With no states StartState is null; Spawner and Saved call this with none and set
            // States and StartState themselves afterwards.
            fsm.Fsm.StartState = states.FirstOrDefault()?.Name;
            return fsm;
        }

        /// <summary>
        /// Each transition pairs an event name with the state it leads to; with no actions the
        /// state gets an empty array, not null.
        /// </summary>
        public static FsmState State(string name, FsmStateAction[] actions = null, params (string eventName, string toState)[] transitions) => new FsmState
        {
            Name = name,
            Actions = actions ?? new FsmStateAction[0],
            Transitions = transitions.Select(t => new FsmTransition { EventName = t.eventName, ToState = t.toState }).ToArray()
        };

        /// <summary>
        /// Registers the variable on the FSM and returns the same object, so a caller can share it
        /// between actions and the FSM's variable list.
        /// </summary>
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
            // The child is made active, at the object's position. Idle is the first state and so
            // the start state; the event leads to Done, whose Activate keeps its default value of
            // false.
            var target = Make(child, obj.transform.position, obj.transform);
            Fsm(obj, fsmName, State("Idle", null, (eventName, "Done")), State("Done", new FsmStateAction[] { new Activate { target = target } }));
        }

        public static void Build()
        {
            // Helpers.player looks the player up by the name PLAYER, so that name must stay.
            var player = Make("PLAYER", new Vector3(0, 1, 0));
            player.tag = "Player";
            player.AddComponent<CharacterController>();
            player.AddComponent<Rigidbody>();
            // Tagged MainCamera, so Camera.main returns it; the look command turns this camera.
            var camera = Make("FPSCamera", new Vector3(0, 1.8f, 0), player.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            // The floor is 1 unit thick and centred at -0.5, so its top is at y = 0.
            Box(Make("Floor", new Vector3(0, -0.5f, 0)), new Vector3(100, 1, 100), body: false);

            // Props in front of the player: a crate, a barrel whose collider is on a child, a sign with no body.
            Box(Make("crate", new Vector3(0, 1.8f, 5)), Vector3.one);
            var barrel = Make("barrel", new Vector3(3, 1.8f, 5));
            barrel.AddComponent<Rigidbody>();
            Box(Make("barrel body", new Vector3(3, 1.8f, 5), barrel.transform), Vector3.one, body: false);
            Box(Make("sign", new Vector3(-3, 1.8f, 5)), Vector3.one, body: false);

            // A tool on the Tools layer in front of the player: the floor jack and motor hoist look past it.
            Box(Make("toolbox", new Vector3(0, 0.25f, 2)), new Vector3(0.5f, 0.5f, 0.5f), body: false).layer = LayerMask.NameToLayer("Tools");

            // Teleport targets come first: BuildCars and BuildSpawners look up CORRIS and the
            // other vehicles by name, and would otherwise find nothing.
            BuildTeleportTargets();
            BuildCars();
            BuildTomfoolery();
            BuildSpawners();
        }

        /// <summary>The game's action that copies a spawner's value into the new object's Data FSM.</summary>
        public class CopyFloat : FsmStateAction
        {
            public FsmFloat from;
            public FsmGameObject target;
            public string variable;
            /// <summary>
            /// Reads the spawned object when the state is entered, so it must come after the
            /// CreateObject that fills New. The new object needs a Data FSM with the named
            /// variable.
            /// </summary>
            public override void OnEnter() => target.Value.GetPlayMaker("Data").GetVariable<FsmFloat>(variable).Value = from.Value;
        }

        /// <summary>The game's action that makes a batch: it goes back to Create product until count objects are made.</summary>
        public class Batch : FsmStateAction
        {
            /// <summary>
            /// made counts the objects since the last batch, and is reset to 0 when count is
            /// reached, so the next SPAWNITEM starts a new batch.
            /// </summary>
            public int count, made;
            public override void OnEnter()
            {
                // Example with count 2: the first entry makes made 1, below 2, so AGAIN goes back
                // for a second object. The second entry makes made 2, resets it, and sends no
                // AGAIN.
                if (++made < count) Fsm.Event("AGAIN");
                else made = 0;
            }
        }

        /// <summary>The game's action that picks the material named by the index.</summary>
        public class PickMaterial : FsmStateAction
        {
            public FsmInt index;
            public FsmMaterial store;
            public string[] names;
            /// <summary>
            /// The material is created with the name at names[index], so the index must lie within
            /// the array.
            /// </summary>
            public override void OnEnter() => store.Value = new Material(names[index.Value]);
        }

        /// <summary>
        /// Returns a fresh SetPosition with nothing set. States use it to fill slots, so that the
        /// actions after it keep their places in the list.
        /// </summary>
        static FsmStateAction Nothing => new SetPosition();

        /// <summary>
        /// A spawner under "Spawner": Idle (SPAWNITEM → Create product) and Create product
        /// (CreateObject Prefab → New, then copies the variable into the new object's Data FSM).
        /// </summary>
        static PlayMakerFSM Spawner(string name, GameObject prefab, NamedVariable copied = null, string copiedTo = null, int batch = 1, string parent = "Spawner", string fsmName = "Spawn")
        {
            // The parent is found by name or made under Spawner. For MotorOil this gives
            // Spawner/CreateItemsSeparate/MotorOil, the path LoadItems reads.
            var obj = Make(name, Vector3.zero, (Host.Find(parent) ?? Make(parent, Vector3.zero, Host.Find("Spawner")?.transform)).transform);
            var fsm = Fsm(obj, fsmName);
            // Prefab is the variable LoadItems requires of every spawner; New receives each
            // created object.
            var prefabVar = Var(fsm, new FsmGameObject { Name = "Prefab", Value = prefab });
            var newVar = Var(fsm, new FsmGameObject { Name = "New" });
            var create = new FsmStateAction[] { new CreateObject { gameObject = prefabVar, storeObject = newVar } };
            // The copied value becomes the spawner's own variable, such as MinimumWear 20. A
            // CopyFloat placed after CreateObject then writes it into the new object's Data
            // variable named copiedTo, such as Wear.
            if (copied != null) create = create.Append(new CopyFloat { from = Var(fsm, (FsmFloat)copied), target = newVar, variable = copiedTo }).ToArray();
            // Idle and Create product are the state names LoadItems checks; Next runs Batch, going
            // back to Create product until batch objects exist, then to Idle.
            fsm.Fsm.States = new[]
            {
                State("Idle", null, ("SPAWNITEM", "Create product")),
                State("Create product", create, ("FINISHED", "Next")),
                State("Next", new FsmStateAction[] { new Batch { count = batch } }, ("AGAIN", "Create product"), ("FINISHED", "Idle")),
            };
            // Set again because Fsm was called with no states and left StartState null.
            fsm.Fsm.StartState = "Idle";
            return fsm;
        }

        /// <summary>A car part prefab with a Data FSM that holds its wear.</summary>
        static GameObject Part(string name, params FsmState[] dataStates)
        {
            var part = Host.Prefab(new GameObject(name));
            Box(part, new Vector3(0.5f, 0.2f, 0.5f));
            // Wear is the variable each part spawner's CopyFloat writes, so every part built here
            // gets one.
            Var(Fsm(part, "Data", dataStates), new FsmFloat { Name = "Wear" });
            return part;
        }

        /// <summary>Check save (Exists on ThisPart last: LOAD → Load, NEW → Randomize), Randomize → Load, Load → the state that picks the material.</summary>
        static PlayMakerFSM Saved(GameObject part, string fsmName, FsmInt index, int max, FsmMaterial material, string[] names, string materialState)
        {
            var fsm = Fsm(part, fsmName);
            var thisPart = Var(fsm, new FsmGameObject { Name = "ThisPart" });
            Var(fsm, index);
            Var(fsm, material);
            // ThisPart is added without a value; Randomize stores into the caller's index, and the
            // last state reads that index to pick from names.
            fsm.Fsm.States = new[]
            {
                State("Check save", new FsmStateAction[] { Nothing, new Exists { variable = thisPart, trueEvent = "LOAD", falseEvent = "NEW" } }, ("LOAD", "Load"), ("NEW", "Randomize")),
                State("Randomize", new FsmStateAction[] { new RandomInt { min = new FsmInt(), max = new FsmInt { Value = max }, storeResult = index } }, ("FINISHED", "Load")),
                State("Load", null, ("FINISHED", materialState)),
                State(materialState, new FsmStateAction[] { new PickMaterial { index = index, store = material, names = names } }),
            };
            fsm.Fsm.StartState = "Check save";
            return fsm;
        }

        static GameObject Painted(string name)
        {
            var part = Part(name);
            // PaintType is drawn with max 3. The seven names allow indexes 0 to 6, the upper end
            // of the special range given by the variables below.
            var paint = Saved(part, "Paint", new FsmInt { Name = "PaintType" }, 3, new FsmMaterial { Name = "Material" },
                new[] { "CAR_PAINT_GLOSS", "CAR_PAINT_MATTE", "CAR_PAINT_METALLIC", "CAR_PAINT_PEARL", "CAR_PAINT_CHROME", "CAR_PAINT_RUST", "CAR_PAINT_PRIMER" }, "Paint");
            Var(paint, new FsmInt { Name = "PaintTypeRegularMax", Value = 3 });
            Var(paint, new FsmInt { Name = "PaintTypeSpecialMin", Value = 4 });
            Var(paint, new FsmInt { Name = "PaintTypeSpecialMax", Value = 6 });
            // Code and Color are added with no values.
            Var(paint, new FsmString { Name = "Code" });
            Var(paint, new FsmColor { Name = "Color" });
            return part;
        }

        /// <summary>
        /// The game's spawners and the databases their items read: a shop item, car parts
        /// (painted, a door, an axle, a seat, a steering rack, an instrument panel, a spring),
        /// motor oil and a material part.
        /// </summary>
        static void BuildSpawners()
        {
            // Made under CORRIS, so CORRIS must already exist from BuildTeleportTargets.
            var database = Make("AssembyDatabase", Vector3.zero, Host.Find("CORRIS").transform);
            var colors = Make("FactoryColors", Vector3.zero, database.transform);
            var letters = colors.AddComponent<PlayMakerArrayListProxy>();
            letters.referenceName = "Letters";
            letters._arrayList = new ArrayList { "A", "B", "C" };
            var codes = colors.AddComponent<PlayMakerHashTableProxy>();
            codes.referenceName = "Codes";
            // Each letter in Letters (A, B, C) has a colour here; Y has a colour but no letter.
            codes._hashTable = new Hashtable { { "A", Color.red }, { "B", Color.green }, { "C", Color.white }, { "Y", new Color(1f, 1f, 0f) } };
            var axleTypes = Make("Mechanical", Vector3.zero, database.transform).AddComponent<PlayMakerArrayListProxy>();
            axleTypes.referenceName = "AxleTypes";
            axleTypes._arrayList = new ArrayList { "Standard", "Heavy", "Sport" };
            var oils = Make("AssemblyDBOthers", Vector3.zero).AddComponent<PlayMakerArrayListProxy>();
            oils.referenceName = "MotorOilMaterial";
            oils._arrayList = new ArrayList { new Material("oil 0W-30"), new Material("oil 5W-40"), new Material("oil 10W-60") };

            // The Spawner root must exist before the first Spawner call, which finds it by name as
            // its parent.
            Make("Spawner", Vector3.zero);

            var coolant = Host.Prefab(new GameObject("coolant(itemx)"));
            Var(Fsm(coolant, "Data"), new FsmFloat { Name = "Condition" });
            // Copies Condition 40 into each new object's Data FSM and, with batch 2, makes two
            // objects per SPAWNITEM. It has no MinimumWear, no MaterialID children and no
            // SettingSpringRate, so LoadItems lists it as a plain shop item.
            Spawner("Coolant", coolant, new FsmFloat { Name = "Condition", Value = 40 }, "Condition", batch: 2);

            var oil = Host.Prefab(new GameObject("motor oil(itemx)"));
            oil.AddComponent<MeshRenderer>().material = new Material("oil");
            Var(Fsm(oil, "Use"), new FsmInt { Name = "Type" });
            // The FSM name MotorOil and the CreateItemsSeparate parent match the lookup LoadItems
            // uses to recognise motor oil by reference.
            Spawner("MotorOil", oil, parent: "CreateItemsSeparate", fsmName: "MotorOil");

            // A new variable on each call, so that no two spawner FSMs share one variable object.
            FsmFloat Wear() => new FsmFloat { Name = "MinimumWear", Value = 20 };
            Spawner("Fender", Painted("VIN402"), Wear(), "Wear");
            var door = Painted("VIN407");
            // Only the door's Paint FSM gets Trim; the fender's has none.
            Var(door.GetPlayMaker("Paint"), new FsmInt { Name = "Trim" });
            Spawner("DoorLeft", door, Wear(), "Wear");

            var type = new FsmString { Name = "Type" };
            // The axle's Data FSM has the single state Randomize, whose third action stores a
            // random entry of AxleTypes into Type.
            var axle = Part("VIN311", State("Randomize", new FsmStateAction[] { Nothing, Nothing, new ArrayListGetRandom { list = axleTypes._arrayList, storeVariable = type } }));
            Var(axle.GetPlayMaker("Data"), type);
            Spawner("RearAxle", axle, Wear(), "Wear");

            var seat = Part("VIN520");
            // MaterialID sits on the prefab, not on a child of the spawner, so LoadItems lists
            // SeatDriver by its MinimumWear as a car part.
            Var(Saved(seat, "Upholstery", new FsmInt { Name = "MaterialID" }, 3, new FsmMaterial { Name = "SelectedMaterial" },
                new[] { "Upholstery_Black", "Upholstery_Red", "Upholstery_Blue", "Upholstery_Tartan" }, "Upholster"), new FsmInt { Name = "IndexMax", Value = 3 });
            Spawner("SeatDriver", seat, Wear(), "Wear");

            FsmFloat toe = new FsmFloat { Name = "Toe" }, camber = new FsmFloat { Name = "Camber" };
            // Toe and camber are drawn between -1 and 1 when Init runs; RackRatio is fixed at 20.
            var rack = Part("VIN209", State("Init", new FsmStateAction[]
            {
                new RandomFloat { min = -1f, max = 1f, storeResult = toe },
                new RandomFloat { min = -1f, max = 1f, storeResult = camber },
            }));
            foreach (var v in new[] { toe, camber, new FsmFloat { Name = "RackRatio", Value = 20 } }) Var(rack.GetPlayMaker("Data"), v);
            Spawner("SteeringRack", rack, Wear(), "Wear");

            var panelType = new FsmInt { Name = "Type" };
            // State 1 leads to State 2 on FINISHED, and State 2's third action draws the panel's
            // Type.
            var panel = Part("VIN506", State("State 1", null, ("FINISHED", "State 2")), State("State 2", new FsmStateAction[] { Nothing, Nothing, new RandomInt { min = new FsmInt(), max = new FsmInt { Value = 3 }, storeResult = panelType } }));
            Var(panel.GetPlayMaker("Data"), panelType);
            Spawner("InstrumentPanel", panel, Wear(), "Wear");

            var spring = Part("VIN350");
            // SettingSpringRate on the Data FSM makes LoadItems add a CustomSpring entry as well
            // as the CarPart one.
            Var(spring.GetPlayMaker("Data"), new FsmFloat { Name = "SettingSpringRate" });
            Var(spring.GetPlayMaker("Data"), new FsmFloat { Name = "SettingTravel" });
            Spawner("CoilSpring", spring, Wear(), "Wear");

            var hubcap = Host.Prefab(new GameObject("hubcap(itemx)"));
            Var(Fsm(hubcap, "Material", State("Wait"), State("Regular")), new FsmInt { Name = "MaterialID" });
            // Each option child gets MaterialID 0, 1 or 2 in an Option FSM. These children are
            // what make LoadItems list Hubcap as a MaterialPart rather than as a shop item.
            var hubcaps = Spawner("Hubcap", hubcap).gameObject;
            foreach (var (option, id) in new[] { ("Steel", 0), ("Chrome", 1), ("Black", 2) })
                Var(Fsm(Make(option, Vector3.zero, hubcaps.transform), "Option"), new FsmInt { Name = "MaterialID", Value = id });
        }

        /// <summary>
        /// The player cars (an AxisCarController on each), BUS and HEPPA (NPC cars) and an inactive
        /// VAN: each with a Drivetrain, Axles of two wheels, CarDynamics, a GearIndicator FSM and a
        /// starter's StartHelp FSM. SORBET's wheels have kingpins; GIFU has a third axle.
        /// </summary>
        static void BuildCars()
        {
            // A global string, registered once, before any car is built.
            FsmVariables.GlobalVariables.Add(new FsmString { Name = "GUIgear" });
            var starters = Make("STARTERS", Vector3.zero);
            // VAN is made here, not with the teleport targets, and is switched off only after the
            // loop has given it its components.
            Box(Make("VAN", new Vector3(50, 1, -20)), new Vector3(2, 1.5f, 4));
            var cars = new[] { "CORRIS", "SORBET(190-200psi)", "GIFU(750/450psi)", "KEKMET(350-400psi)", "MACHTWAGEN", "BACHGLOTZ(1905kg)", "JONNEZ ES(Clone)", "BUS", "HEPPA", "VAN" };
            foreach (var name in cars)
            {
                var car = Host.Find(name);
                var drivetrain = car.AddComponent<Drivetrain>();
                drivetrain.maxPower = 100;
                drivetrain.maxPowerRPM = 5000;
                drivetrain.maxTorque = 150;
                drivetrain.maxTorqueRPM = 3000;
                drivetrain.engineInertia = 0.3f;
                drivetrain.finalDriveRatio = 4;
                // Index 0 is -3.5 and index 1 is 0, so gear 2 selects 3.5, the first positive
                // ratio.
                drivetrain.gearRatios = new[] { -3.5f, 0f, 3.5f, 2f, 1.4f, 1f };
                drivetrain.gear = 2;
                if (name == "BUS" || name == "HEPPA" || name == "VAN") car.AddComponent<CarController>();
                else car.AddComponent<AxisCarController>();
                car.AddComponent<CarDynamics>();
                var axles = car.AddComponent<Axles>();
                // number runs across all axles of one car, so the wheels are Wheel1 to Wheel4, or
                // Wheel1 to Wheel6 on GIFU.
                var number = 0;
                Axle MakeAxle(float z, bool powered)
                {
                    // Only an axle ahead of the centre (z > 0) gets a maxSteeringAngle of 30; the
                    // rear and third axles get 0.
                    var axle = new Axle { powered = powered, suspensionRate = 20000, maxSteeringAngle = z > 0 ? 30 : 0 };
                    axle.wheels = new[] { MakeWheel(car, -0.8f, z, ++number), MakeWheel(car, 0.8f, z, ++number) };
                    return axle;
                }
                axles.frontAxle = MakeAxle(1.3f, false);
                axles.rearAxle = MakeAxle(-1.3f, true);
                if (name == "GIFU(750/450psi)") axles.otherAxles = new[] { MakeAxle(-2.5f, true) };
                // Example: GIFU gets Wheel3 to Wheel6 as powered wheels, and each other car gets
                // Wheel3 and Wheel4.
                drivetrain.poweredWheels = axles.rearAxle.wheels.Concat(axles.otherAxles.SelectMany(a => a.wheels)).ToArray();
                Fsm(car, "GearIndicator", State("Gear"));

                // Everything from '(' on is dropped, and MACHTWAGEN maps to Taxi:
                // "SORBET(190-200psi)" gives STARTERxSORBET.
                var starterName = name == "MACHTWAGEN" ? "Taxi" : name.Split('(')[0];
                var starter = Make("STARTERx" + starterName, Vector3.zero, starters.transform);
                // The first SetProperty is left empty; the second points at an int named Neutral.
                Fsm(starter, "StartHelp", State("State 1", new FsmStateAction[] { new SetProperty(), new SetProperty { targetProperty = new FsmProperty { IntParameter = new FsmInt { Name = "Neutral" } } } }));
            }
            Host.Find("VAN").SetActive(false);
        }

        /// <summary>A wheel with a rim child; on SORBET a kingpin whose Position FSM sets the wheel's place.</summary>
        static Wheel MakeWheel(GameObject car, float x, float z, int number)
        {
            var sorbet = car.name == "SORBET(190-200psi)";
            // On SORBET the Wheels child is made for the first wheel and found again for the rest;
            // other cars parent wheels directly.
            var parent = sorbet ? car.transform.Find("Wheels") ?? Make("Wheels", car.transform.position, car.transform).transform : car.transform;
            // Wheels sit 0.5 below the car's position, 0.8 to either side and at the axle's z.
            var wheelObject = Make("Wheel" + number, car.transform.position + new Vector3(x, -0.5f, z), parent);
            Make("rim", wheelObject.transform.position, wheelObject.transform);
            var wheel = wheelObject.AddComponent<Wheel>();
            wheel.radius = 0.3f;
            wheel.rimRadius = 0.2f;
            // The kingpin is a child of the car, not of the wheel; its second and third
            // SetPosition actions target the wheel at its current local position.
            if (sorbet)
                Fsm(Make("Kingpin" + number, wheelObject.transform.position, car.transform), "Position", State("Angle", new FsmStateAction[]
                {
                    new SetPosition(),
                    new SetPosition { lateUpdate = true, target = wheelObject.transform, localPosition = wheelObject.transform.localPosition },
                    new SetPosition { lateUpdate = true, target = wheelObject.transform, localPosition = wheelObject.transform.localPosition },
                }));
            // Only CORRIS's wheels get a SetGrip FSM.
            if (car.name == "CORRIS") Fsm(wheelObject, "SetGrip", State("Grip"));
            return wheel;
        }

        /// <summary>What Tomfoolery switches on: the hydrocopter, JOKKIS and a few odd objects.</summary>
        static void BuildTomfoolery()
        {
            var copter = Make("HYDROCOPTER", new Vector3(30, 3, 0));
            copter.AddComponent<Rigidbody>();
            Make("Force", copter.transform.position, Make("ThrustPoint", copter.transform.position, copter.transform).transform);
            var sound = Make("GameObject", copter.transform.position, copter.transform);
            sound.AddComponent<AudioDistortionFilter>();
            sound.AddComponent<AudioSource>();
            // Only the fourth SetAudioVolume has a volume set, 1.
            Fsm(sound, "FSM", State("State 1", new FsmStateAction[] { new SetAudioVolume(), new SetAudioVolume(), new SetAudioVolume(), new SetAudioVolume { volume = 1f } }));
            // Switched off after all its children and components are in place.
            copter.SetActive(false);

            Make("JOKKIS", new Vector3(35, 1, 0), active: false).AddComponent<Drivetrain>();
            // Amikset is inactive, but its NPC_CARS parent stays active.
            Make("Amikset", new Vector3(40, 1, 0), Make("NPC_CARS", Vector3.zero).transform, active: false);
            Make("potato box(xxxxx)", new Vector3(45, 1, 0), active: false);
            Make("MAITO", new Vector3(50, 1, 0), active: false);
            Make("DriveshaftCommon", new Vector3(55, 1, 0), active: false);
        }

        static void BuildTeleportTargets()
        {
            // Vehicles in a row at z = -20; CORRIS is moving, has a DriveTrigger and a second body.
            var vehicles = new[] { "CORRIS", "SORBET(190-200psi)", "GIFU(750/450psi)", "KEKMET(350-400psi)", "FLATBED", "MACHTWAGEN", "BUS", "HEPPA", "BACHGLOTZ(1905kg)", "JONNEZ ES(Clone)" };
            // Vehicle i stands at x = -40 + 8i: CORRIS at -40, JONNEZ ES at 32.
            for (int i = 0; i < vehicles.Length; i++)
                Box(Make(vehicles[i], new Vector3(-40 + 8 * i, 1, -20)), new Vector3(2, 1.5f, 4));
            var corris = Host.Find("CORRIS");
            // CORRIS is moving at 5 along z and its Hood child spins; Cpp.CorrisMoveFix zeroes
            // both.
            corris.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 5);
            Make("DriveTrigger", new Vector3(-40.4f, 1.2f, -20), corris.transform);
            Make("Hood", new Vector3(-40, 1.8f, -18.5f), corris.transform).AddComponent<Rigidbody>().angularVelocity = Vector3.up;
            // KEKMET's ParkingBrake, under a Dashboard child, gets a Use FSM that switches its
            // Engaged child off on GLOBALEVENT.
            var parkingBrake = Make("ParkingBrake", Vector3.zero, Make("Dashboard", Vector3.zero, Host.Find("KEKMET(350-400psi)").transform).transform);
            Detacher(parkingBrake, "Use", "GLOBALEVENT", "Engaged");
            Detacher(Host.Find("FLATBED"), "Detach", "TRAILERDETACH", "Hitch");

            // Car stuff and items in rows at z = 20 and z = 30; the last car part is missing.
            var carStuff = new[] { "spanner set(itemx)", "ratchet set(Clone)", "wiring mess(itemx)", "digging bar(itemx)", "parts magazine(itemx)", "gasoline can(itemx)", "diesel can(itemx)", "warning triangle(itemx)", "car jack(itemx)", "floor jack(itemx)", "motor hoist(itemx)", "Engine Block(VINX0)", "Cylinder Head(VINX0)", "Clutch Cover Plate(VINX0)", "Extinguisher Clamp(VINXX)", "Parcel Shelf(VINXX)" };
            // sandbag(item1) is the object CustomObjects copies for the spawner's sandbag entry.
            var items = new[] { "winter jacket(itemx)", "winter coverall(itemx)", "helmet(itemx)", "flashlight(itemx)", "notepad(itemx)", "lantern(itemx)", "bucket lid(itemx)", "bucket(itemx)", "radio(itemx)", "sofa(itemx)", "camera(itemx)", "fireworks bag(itemx)", "grill(itemx)", "coffee pan(itemx)", "coffee cup(itemx)", "garbage barrel(itemx)", "cd(itemx)", "sandbag(item1)", "sandbag(item2)", "sandbag(item3)" };
            // Each row is spaced 3 apart along x: the 16 car stuff objects run from -40 to 5 at z
            // 20, and the 20 items from -40 to 17 at z 30.
            for (int i = 0; i < carStuff.Length; i++)
                Box(Make(carStuff[i], new Vector3(-40 + 3 * i, 0.5f, 20)), new Vector3(0.5f, 0.5f, 0.5f));
            for (int i = 0; i < items.Length; i++)
                Box(Make(items[i], new Vector3(-40 + 3 * i, 0.5f, 30)), new Vector3(0.5f, 0.5f, 0.5f));
            // The bucket lid's Removal FSM switches its OnBucket child off on REMOVE.
            Detacher(Host.Find("bucket lid(itemx)"), "Removal", "REMOVE", "OnBucket");
            Host.Find("Parcel Shelf(VINXX)").SetActive(false);
            // cd(item2) and cd(item3) have no bodies and sit under a CDs parent, apart from the
            // cd(itemx) in the row.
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
