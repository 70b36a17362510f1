using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;
using MSCLoader;
using System.Collections;
using HutongGames.PlayMaker.Actions;

namespace CheatboxPlusPlus
{
    class CarTuning
    {

        // ------- SAVE -------

        class SaveData
        {
            public bool disableAll;
            public List<CarTune> carTunes = new List<CarTune>();

            /// <summary>
            /// Tunes are matched by object name, so two cars with the same name share one tune.
            /// </summary>
            public CarTune GetTuneByCar(Drivetrain car) => carTunes.FirstOrDefault(t => t.carName == car.name);
        }

        class CarTune
        {
            public string carName;
            public bool disabled;

            Drivetrain car;
            bool loaded;

            [JsonConstructor]
            public CarTune(string carName) : this(Resources.FindObjectsOfTypeAll<Drivetrain>().First(car => car.name == carName))
            { }

            public List<IConfig> configs = new List<IConfig>();

            public CarTune(Drivetrain car)
            {
                this.car = car;
                carName = car.name;

                // Init configs
                configs.Add(new EngineConfig());
                // These cars get no gearbox section, so their tunes never touch gear settings.
                if (new HashSet<string>
                {
                    // Works weirdly with this
                    "CORRIS", "GIFU(750/450psi)"
                }.Contains(car.name) == false
                ) configs.Add(new GearboxConfig());
                configs.Add(new AxlesConfig());
                configs.Add(new ControlConfig());
            }

            /// <summary>
            /// Config targets are bound lazily, once. Draw and Apply both need them, and a tune
            /// loaded from the save has no bound target until first use.
            /// </summary>
            void CheckLoad()
            {
                if (loaded == false)
                {
                    foreach (var config in configs)
                        config.LoadTarget(car);
                    loaded = true;
                }
            }

            public void Draw()
            {
                CheckLoad();
                foreach (var config in configs)
                {
                    // The section title is the type name without "Config", e.g. "EngineConfig"
                    // becomes "Engine". The config object is the key for the section's collapsed
                    // state.
                    if (Show.CollapsibleSection(config.GetType().Name.Replace("Config", ""), config))
                    {
                        GUILayout.BeginVertical(GUI.skin.scrollView);
                        config.Draw();
                        GUILayout.EndVertical();
                    }
                }
            }

            public void Apply()
            {
                CheckLoad();
                foreach (var config in configs)
                    config.Apply();
            }
        }

        abstract class Config<T> : IConfig
        {
            internal T target;

            /// <summary>
            /// A new set is built on each access. Overrides read target or car, so this only works
            /// after LoadTarget.
            /// </summary>
            internal virtual HashSet<string> IgnoreFields => new HashSet<string>();

            public virtual void LoadTarget(Drivetrain car)
            {
                target = car.GetComponent<T>();
            }

            /// <summary>
            /// Fields are matched to the target purely by name. A field the target lacks is
            /// silently skipped on read and write.
            /// </summary>
            IEnumerable<FieldInfo> Fields => GetType().GetFields().Where(f => IgnoreFields.Contains(f.Name) == false);

            public virtual void Draw()
            {
                foreach (var setting in Fields)
                {
                    // A value is read from the car first and, if the car lacks the field, a
                    // default of the underlying type is used. That lookup needs every field drawn
                    // here to be a Nullable<T>.
                    var latestValue = target.GetType().GetField(setting.Name)?.GetValue(target) ?? Activator.CreateInstance(Nullable.GetUnderlyingType(setting.FieldType));
                    Show.NullableField(setting.Name, this, latestValue, $"CTC{target.GetHashCode()}{setting.Name}", null);
                }
            }

            public virtual void Apply()
            {
                foreach (var setting in Fields)
                {
                    var value = setting.GetValue(this);
                    // null means the field is switched off and the car's value is left as it is.
                    // Switching a field off after applying never restores the old value.
                    if (value != null)
                        target.GetType().GetField(setting.Name)?.SetValue(target, value);
                }
            }
        }

        class EngineConfig : Config<Drivetrain>
        {
            /*
             * Represents the max power (in HP) produced by the engine.
             */
            [Info("Represents the max power (in HP) produced by the engine.")]
            public float? maxPower;
            /*
             * Represents the RPM at which the max Power is produced.
             */
            [Info("Represents the RPM at which the max Power is produced.")]
            public float? maxPowerRPM;
            /*
             * Represents the max torque(in N*m) produced by the engine.
             */
            [Info("Represents the max torque(in N*m) produced by the engine.")]
            public float? maxTorque;
            /*
             * Represents the RPM (Revs Per Minute) at which the max Torque is produced.
             */
            [Info("Represents the RPM (Revs Per Minute) at which the max Torque is produced.")]
            public float? maxTorqueRPM;
            /*
             * This value slows down engine revving up. The higher the engine inertia, the slower the engine revs up. 
             */
            [Info("This value slows down engine revving up. The higher the engine inertia, the slower the engine revs up. ")]
            public float? engineInertia;

            internal override HashSet<string> IgnoreFields
            {
                get
                {
                    HashSet<string> remove;
                    // The Corris never shows or applies maxTorqueRPM.
                    if (target.name == "CORRIS")
                        remove = new HashSet<string> { nameof(maxTorqueRPM) };
                    else remove = new HashSet<string> { };
                    return remove;
                }
            }
        }


        class GearboxConfig : Config<Drivetrain>
        {
            /*
             * Represents the number and the ratio of the gears. The value of each element represents the ratio, that is the length of that gear. The smaller the value, the longer the gear. Should contain one gear with value 0 (neutral gear), the gears before it will be treated as reverse gears. (You can have multiple reverse gears, i wasted 30 mins of my life so you can...)
             */
            [Info("Represents the number and the ratio of the gears. The value of each element represents the ratio, that is the length of that gear. The smaller the value, the longer the gear. Should contain one gear with value 0 (neutral gear), the gears before it will be treated as reverse gears. (You can have multiple reverse gears, i wasted 30 mins of my life so you can...)")]
            public float[] gearRatios;
            /*
             * Represents the ratio of all gears. So if you want to make all gears longer, just decrease this value, if you want to make all gears shorter, increase this value.
             */
            [Info("Represents the ratio of all gears. So if you want to make all gears longer, just decrease this value, if you want to make all gears shorter, increase this value.")]
            public float? finalDriveRatio;
            /*
             * If checked, gears are shifted automatically. 
             */
            [Info("If checked, gears are shifted automatically. ")]
            public bool? automatic;
            /*
             * If checked, shift from first gear to reverse is done automatically.
             */
            [Info("If checked, shift from first gear to reverse is done automatically.")]
            public bool? autoReverse;
            /*
             * This value represents the RPM at which the automatic transmission shifts to the previous gear. Works only if Automatic is checked.
             */
            [Info("This value represents the RPM at which the automatic transmission shifts to the previous gear. Works only if Automatic is checked.")]
            public float? shiftUpRPM;
            /*
             * This value represents the RPM at which the automatic transmission shifts to the next gear. Works only if Automatic is checked.
             */
            [Info("This value represents the RPM at which the automatic transmission shifts to the next gear. Works only if Automatic is checked.")]
            public float? shiftDownRPM;
            /*
             * (For auto clutch & automatic) Represents the RPM at which the clutch starts engaging (that is the clutch starts connecting the engine to the wheel). Should be higher than the minRPM and higher than DisengageRPM.
             */
            [Info("(For auto clutch & automatic) Represents the RPM at which the clutch starts engaging (that is the clutch starts connecting the engine to the wheel). Should be higher than the minRPM and higher than DisengageRPM.")]
            public float? engageRPM;
            /*
             * (For auto clutch & automatic) Represents the RPM at which the clutch starts disengaging (that is the clutch starts disconnecting the engine from the wheel) when the RPM is too low for the current gear. Should be higher than the minRPM and lower than EngageRPM.
             */
            [Info("(For auto clutch & automatic) Represents the RPM at which the clutch starts disengaging (that is the clutch starts disconnecting the engine from the wheel) when the RPM is too low for the current gear. Should be higher than the minRPM and lower than EngageRPM.")]
            public float? disengageRPM;

            internal override HashSet<string> IgnoreFields
            {
                get
                {
                    HashSet<string> remove;
                    switch (target.name)
                    {
                        case "BACHGLOTZ(1905kg)": remove = new HashSet<string> { nameof(automatic) }; break;
                        case "KEKMET(350-400psi)": remove = new HashSet<string> { nameof(finalDriveRatio) }; break;
                        default: remove = new HashSet<string> { }; break;
                    }
                    // Custom spremniner screws crap up
                    remove.Add(nameof(gearRatios));
                    return remove;
                }
            }

            public override void Draw()
            {
                var value = target.GetType().GetField(nameof(gearRatios)).GetValue(target);
                Show.NullableField(nameof(gearRatios), this, value, "CTGEARS", o => DrawGears((float[])o));
                base.Draw();
            }

            internal static string BigLabel(string color, string text) => $"<color={color}><b><size=20>{text}</size></b></color>";

            /// <summary>
            /// Closes the caller's horizontal row and reopens one before returning, so the
            /// surrounding Begin/End calls stay balanced.
            /// </summary>
            float[] DrawGears(float[] gears)
            {
                if (Show.Button(BigLabel("green", "+"), true))
                {
                    var count = 0;

                    float[] array = new float[1 + gears.Length];
                    foreach (var i in gears) { array[count] = i; count++; }
                    // Use last gear as template
                    array[count] = gears[gears.Length - 1];
                    gears = array;
                }
                if (Show.Button(BigLabel("red", "-"), true))
                {
                    gears = gears.Take(gears.Length - 1).ToArray();
                }
                GUILayout.EndHorizontal();

                // Names are computed after "+" or "-", so they always match the current length.
                var names = GetGearNames(gears);

                for (int i = 0; i < gears.Length; i++)
                    gears[i] = Show.Float(gears[i], $"CTGEARS{i}", names[i]);
                GUILayout.BeginHorizontal();

                return gears;
            }

            internal static string[] GetGearNames(float[] gears)
            {
                var index = GetGearNeutral(gears);

                switch (index)
                {
                    // A single reverse gear is labelled "R", not "R1". Example: {-3, 0, 3, 2}
                    // gives R, N, 1, 2.
                    case 1: return new List<string>
                    {
                        "R",
                        "N",
                    }.Concat(Enumerable.Range(1, gears.Length - 2).Select(g => $"{g}")).ToArray();
                    // No 0 ratio means no neutral, so every gear is shown as "?".
                    case -1: return Enumerable.Repeat("?", gears.Length).ToArray();
                    default:
                        // Reverse gears are numbered outward from neutral. Example: {-4, -3, 0, 3,
                        // 2} gives neutral index 2 and names R2, R1, N, 1, 2. With neutral at
                        // index 0 there are no reverse names: N, 1, 2...
                        return new List<string>
                        {
                        }.Concat(Enumerable.Range(1, index).Reverse().Select(g => $"R{g}"))
                        .Concat(new[] { "N" })
                        .Concat(Enumerable.Range(1, gears.Length - index - 1).Select(g => $"{g}")).ToArray();
                }
            }

            internal static int GetGearNeutral(float[] gears)
            {
                // Only the first exact 0f counts as neutral; any later zero is named as a forward
                // gear.
                return Array.IndexOf(gears, 0f);
            }

            public override void Apply()
            {
                base.Apply();

                if (gearRatios != null)
                {
                    target.gearRatios = gearRatios;

                    // first and firstReverse are derived from the neutral index. Example: {-3, 0,
                    // 3, 2} gives neutral 1, first 2, firstReverse 0. The ratios therefore need a
                    // 0f to place neutral.
                    target.neutral = GetGearNeutral(gearRatios);
                    target.first = target.neutral + 1;
                    target.firstReverse = target.neutral - 1;

                    // Added only once per car; it replaces the vanilla gear text with names that
                    // follow the custom ratios.
                    if (target.GetComponent<GearIndicator>() == null)
                        target.gameObject.AddComponent<GearIndicator>();
                }
            }

            class GearIndicator : MonoBehaviour
            {
                Drivetrain car;
                PlayMakerFSM vanillaIndicator;
                HutongGames.PlayMaker.FsmString gearText;
                HutongGames.PlayMaker.FsmInt neutral;

                void Awake()
                {
                    car = GetComponent<Drivetrain>();
                    gearText = HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmString("GUIgear");

                    vanillaIndicator = gameObject.GetPlayMaker("GearIndicator");
                    // Delete this fsm because its annoying, simpler than trying to opt out of updating this gear text all the time
                    vanillaIndicator.Fsm.States = new HutongGames.PlayMaker.FsmState[] { };

                    var starterName = $"STARTERx{Show.CleanName(gameObject.name)}";
                    if (gameObject.name == "MACHTWAGEN") // Just how it is ig
                        starterName = "STARTERxTaxi";

                    // Ends up null when the starter object or its StartHelp FSM isn't found;
                    // Update checks for that.
                    neutral = Helpers.Find(starterName, true)?.GetPlayMaker("StartHelp")?.GetState("State 1").GetAction<SetProperty>(1).targetProperty.IntParameter;

                    // Get neutral gear var from StartHelp
                }

                /// <summary>
                /// Starts at -1 so the first Update always writes the gear text.
                /// </summary>
                int prevGear = -1;

                void Update()
                {
                    // The vanilla indicator's states were emptied in Awake, but its enabled flag
                    // still gates this replacement, so the text is only updated while the game
                    // keeps that indicator on.
                    if (vanillaIndicator.enabled == false) return;

                    // Written every frame, before the unchanged-gear early return, so the starter
                    // FSM always sees the current neutral index.
                    if (neutral != null) neutral.Value = GetGearNeutral(car.gearRatios);

                    if (car.gear == prevGear) return;

                    // The names array has one entry per ratio, so car.gear indexes it directly.
                    gearText.Value = GetGearNames(car.gearRatios)[car.gear];
                    prevGear = car.gear;
                }
            }
        }


        class AxlesConfig : Config<Axles>
        {
            public AxleConfig front = new AxleConfig(), rear = new AxleConfig();
            public AxleConfig[] others;

            CarDynamics dynamics;
            Drivetrain drivetrain;

            /// <summary>
            /// AxleConfig.LoadTarget is never called; Setup wires each axle config's target and car
            /// directly.
            /// </summary>
            public override void LoadTarget(Drivetrain car)
            {
                base.LoadTarget(car);
                dynamics = car.GetComponent<CarDynamics>();
                drivetrain = car;

                void Setup(AxleConfig config, Axle target)
                {
                    config.target = target;
                    config.car = car;
                }

                Setup(front, target.frontAxle);
                Setup(rear, target.rearAxle);

                // Built only when the saved tune had no others, so saved per-axle values are kept.
                // Its length must not exceed target.otherAxles.Length.
                if (others == null)
                    others = Enumerable.Range(0, target.otherAxles.Length).Select(_ => new AxleConfig()).ToArray();

                for (int i = 0; i < others.Length; i++)
                    Setup(others[i], target.otherAxles[i]);
            }

            public override void Draw()
            {
                void DoDraw(string name, AxleConfig config)
                {
                    if (Show.CollapsibleSection(name, config))
                        config.Draw();
                }

                DoDraw("Front", front);
                DoDraw("Rear", rear);
                for (int i = 0; i < others.Length; i++)
                    DoDraw($"Other {i + 1}", others[i]);
            }

            public override void Apply()
            {
                // base.Apply is not called, so fields on Axles itself are never written; only the
                // per-axle configs are.
                foreach (var axle in new[] { front, rear }.Concat(others))
                    axle.Apply();

                // Called after every axle is applied, so it runs on the new values.
                dynamics.SetWheelsParams();
                // Update powered wheels
                drivetrain.poweredWheels = new[]
                {
                    target.frontAxle, target.rearAxle
                }.Concat(target.otherAxles)
                    .Where(a => a.powered)
                    .SelectMany(a => a.wheels)
                    .ToArray();
            }
        }

        class AxleConfig : Config<Axle>
        {
            /*
            * In meters.
            */
            [Info("(in meters)")]
            public float? suspensionTravel;
            /*
            * In Newton per meters.
            */
            [Info("(in Newton per meters)")]
            public float? suspensionRate;
            /*
            * Suspension damping rate when the suspension is compressing (bump) (in Newton sec per meters) 
            */
            [Info("Suspension damping rate when the suspension is compressing (bump) (in Newton sec per meters) ")]
            public float? bumpRate;
            /*
            * Suspension damping rate when the suspension is extending (rebound) (in Newton sec per meters) 
            */
            [Info("Suspension damping rate when the suspension is extending (rebound) (in Newton sec per meters) ")]
            public float? reboundRate;
            /*
            * If compression velocity is higher than 0.3 m/s, bump rate is multiplied by this factor.
            */
            [Info("If compression velocity is higher than 0.3 m/s, bump rate is multiplied by this factor.")]
            public float? fastBumpFactor;
            /*
            * If extension velocity is higher than 0.3 m/s, rebound rate is multiplied by this factor. 
            */
            [Info("If extension velocity is higher than 0.3 m/s, rebound rate is multiplied by this factor. ")]
            public float? fastReboundFactor;
            /*
            * Values lower than 1 decrease forward grip, higher than 1 increase forward grip. 
            */
            [Info("Values lower than 1 decrease forward grip, higher than 1 increase forward grip. ")]
            public float? forwardGripFactor;
            /*
            * Values lower than 1 decrease sideways grip, higher than 1 increase sideways grip. 
            */
            [Info("Values lower than 1 decrease sideways grip, higher than 1 increase sideways grip. ")]
            public float? sidewaysGripFactor;
            public bool? powered;
            /*
             * In degrees.
             */
            [Info("(in degrees)")]
            public float? maxSteeringAngle;

            [Info("(in cm) (Left/right, down/up, forward/backward) Positive values move the wheels away from the car center, negatives towards the car center.")]
            public Vector3? wheelOffset;

            [Info("(in cm) For example 10 makes wheel have 10cm bigger radius:>")]
            public float? radiusIncrease;

            internal Drivetrain car;
            // On the vivo there is a problem with offsetting the wheel (they move around wildly) and on the corris there is something that breaks suspension?!?    
            internal override HashSet<string> IgnoreFields
            {
                get
                {
                    // Keyed on car, not target, so car must already be set by
                    // AxlesConfig.LoadTarget.
                    switch (car.name)
                    {
                        case "JONNEZ ES(Clone)": return new HashSet<string>
                        {
                            nameof(wheelOffset),
                            nameof(radiusIncrease),
                        };
                        case "CORRIS": return new HashSet<string>
                        {
                            // Instead gravity gives all suspenion values, rest should work fine...
                            nameof(suspensionTravel),
                            nameof(suspensionRate),
                            nameof(bumpRate),
                            nameof(reboundRate),
                            nameof(fastBumpFactor),
                            nameof(fastReboundFactor),
                        };
                    }
                    return new HashSet<string>();
                }
            }

            public override void Apply()
            {
                void Offset(Wheel wheel, Vector3 offset)
                {
                    var comp = wheel.GetComponent<WheelOffset>() ?? wheel.gameObject.AddComponent<WheelOffset>();
                    comp.Set(offset, car);
                }

                void Increase(Wheel wheel, float radius)
                {
                    var comp = wheel.GetComponent<WheelRadiusIncrease>() ?? wheel.gameObject.AddComponent<WheelRadiusIncrease>();
                    comp.Set(radius);
                }

                base.Apply();
                // cm to m: 5 cm becomes 0.05. A switched-off field gives zero, so the offset is
                // reset rather than left in place.
                var pos = wheelOffset * 0.01f ?? Vector3.zero;
                // Only the first two wheels of each axle are adjusted.
                Offset(target.wheels[0], pos);
                Offset(target.wheels[1], pos);

                // 10 cm becomes 0.1 m; a switched-off field resets the radius to the original.
                var increase = (radiusIncrease * 0.01f) ?? 0f;
                Increase(target.wheels[0], increase);
                Increase(target.wheels[1], increase);

                // GRIP
                if (car.name == "CORRIS")
                {
                    // The SetGrip FSM is switched off once any grip factor is set, so it doesn't
                    // override the tuned grip. It is not re-enabled here.
                    if (forwardGripFactor != null || sidewaysGripFactor != null)
                    {
                        target.wheels[0].gameObject.GetPlayMaker("SetGrip").enabled = false;
                        target.wheels[1].gameObject.GetPlayMaker("SetGrip").enabled = false;
                    }

                }
            }

            class WheelOffset : MonoBehaviour
            {
                Vector3 ogLocalPos;

                bool initialized;

                void Init()
                {
                    initialized = true;
                    // Captured once, before any offset is added, so it stays the untuned position.
                    ogLocalPos = transform.localPosition;

                    // The kingpin is found by the last character of the wheel's name, searching up
                    // through every parent. When none is found, the offset is applied only to the
                    // local position.
                    var str = $"Kingpin{gameObject.name.Last()}";
                    Transform kingpin = null;
                    for (var t = transform.parent; t != null && kingpin == null; t = t.parent) kingpin = t.Find(str);
                    var fsm = kingpin != null ? kingpin.GetPlayMaker("Position") : null;
                    // Prevent rotation
                    if (fsm != null)
                    {
                        // The kingpin FSM sets the wheel position in its "Angle" state. The
                        // injected action adds the offset back each time it does, or the offset
                        // would be lost.
                        fsm.FsmInject("Angle", () =>
                        {
                            transform.localPosition += offset;
                        });
                        var angleState = fsm.GetState("Angle");
                        angleState.GetAction<SetPosition>(1).lateUpdate = false;
                        angleState.GetAction<SetPosition>(2).lateUpdate = false;
                        fsm.enabled = false;
                        fsm.enabled = true;
                    }
                }

                Vector3 offset;

                public void Set(Vector3 offset, Drivetrain car)
                {
                    if (initialized == false) Init();

                    // Reset to original point before caclulationg offset again
                    transform.localPosition = ogLocalPos;

                    var diff = transform.InverseTransformDirection(transform.position - car.transform.position);
                    // The x and z signs come from the wheel's side of the car, so a positive value
                    // always pushes outward; y is negated. Example: a 2 cm outward, 1 cm up offset
                    // is (0.02, 0.01, 0); on a wheel with diff.x = -0.7 it becomes (-0.02, -0.01,
                    // 0). Mathf.Sign returns 1 for 0, so a wheel exactly on the centre line counts
                    // as the positive side.
                    offset = Vector3.Scale(offset, new Vector3(Mathf.Sign(diff.x), -1f, Mathf.Sign(diff.z)));
                    transform.localPosition += offset;
                    // Kept so the action injected into the kingpin FSM can add the same offset
                    // again whenever that FSM rewrites the position.
                    this.offset = offset;
                }
            }

            class WheelRadiusIncrease : MonoBehaviour
            {
                float ogRadius;
                float ogRimRadius;
                Wheel wheel;

                void Init()
                {
                    wheel = GetComponent<Wheel>();
                    ogRadius = wheel.radius;
                    ogRimRadius = wheel.rimRadius;
                }

                public void Set(float increase)
                {
                    // Original radii are captured on first use only, so repeated Set calls don't
                    // compound.
                    if (wheel == null) Init();
                    wheel.radius = ogRadius + increase;
                    // Increases rimRadius by how much it increased (still not visually perfect)
                    var radiusScale = wheel.radius / ogRadius; // Matches wheel scale
                    wheel.rimRadius = ogRimRadius * radiusScale;
                    // Make children bigger as well, because i made them as small as the wheel itself ...
                    foreach (Transform child in transform)
                    {
                        child.localScale = Vector3.one * radiusScale;
                    }
                }
            }
        }

        class ControlConfig : Config<CarController>
        {
            /*
             * If checked, Traction control is enabled, which prevents wheels spinning while accelerating.
             */
            [Info("If checked, Traction control is enabled, which prevents wheels spinning while accelerating.")]
            public bool? TCS;
            /*
             * Allowed tire slip before TCS intervention. A value of 0.1 means that is allowed 10% of tire slip before TCS intervention.
             */
            [Info("Allowed tire slip before TCS intervention. A value of 0.1 means that is allowed 10% of tire slip before TCS intervention.")]
            public float? TCSAllowedSlip;
            /*
             * Minimum vehicle velocity (in km/h) to trigger TCS intervention.
             */
            [Info("Minimum vehicle velocity (in km/h) to trigger TCS intervention.")]
            public float? TCSMinVelocity;
            /*
             * If checked, Anti Lock System is enabled. ABS prevents wheels locking while braking.
             */
            [Info("If checked, Anti Lock System is enabled. ABS prevents wheels locking while braking.")]
            public bool? ABS;
            /*
             * Allowed tire slip before ABS intervention. A value of 0.1 means that is allowed 10% of tire slip before ABS intervention.
             */
            [Info("Allowed tire slip before ABS intervention. A value of 0.1 means that is allowed 10% of tire slip before ABS intervention.")]
            public float? ABSAllowedSlip;
            /*
             * Minimum vehicle velocity (in km/h) to trigger ABS intervention.
             */
            [Info("Minimum vehicle velocity (in km/h) to trigger ABS intervention.")]
            public float? ABSMinVelocity;
            /*
             * If checked, Stability Control is enabled. This component tries to detect and minimize skids applying braking to individual wheel, such as the outer front to counter oversteer or the inner rear to counter understeer. 
             */
            [Info("If checked, Stability Control is enabled. This component tries to detect and minimize skids applying braking to individual wheel, such as the outer front to counter oversteer or the inner rear to counter understeer. ")]
            public bool? ESP;
            /*
             * This value sets the strength of ESP intervention. Typical values are 1 – 2.
             */
            [Info("This value sets the strength of ESP intervention. Typical values are 1 – 2.")]
            public float? ESPStrength;
            /*
             * minimum vehicle velocity (in km/h) to trigger ESP intervention.
             */
            [Info("minimum vehicle velocity (in km/h) to trigger ESP intervention.")]
            public float? ESPMinVelocity;
        }

        // --------- GUI ------------------

        Drivetrain[] playerCars;
        Drivetrain[] npcCars;
        Drivetrain[] otherCars;

        bool showOthers;

        Drivetrain selectedCar;
        CarTune selectedTune;

        Vector2 scroll;

        const string saveKey = "tuningConfigs";

        SaveData save;

        public CarTuning()
        {
            try
            {
                // When the save can't be read, an empty SaveData is used, so the panel still works
                // with no tunes.
                Config.TryLoad(saveKey, out save, new SaveData());
            }
            catch (Exception e)
            {
                Cpp.HandleError(e);
                save = new SaveData();
            }
            // disableAll and each tune's disabled flag only take effect here, at load; toggling
            // them later changes nothing until the game reloads.
            if (save.disableAll == false)
                foreach (var tune in save.carTunes)
                {
                    // Each tune is applied separately, so one failing car doesn't stop the rest
                    // from loading.
                    Cpp.Try(() =>
                    {
                        if (tune.disabled == false)
                            tune.Apply();
                    });
                }
        }

        void Save()
        {
            Config.Save(saveKey, save);
        }

        internal void Draw()
        {
            if (selectedCar == null) SelectScreen();
            else TuningScreen();
        }

        public bool CheckYellowed()
        {
            // True only when tunes aren't disabled globally and at least one tune is enabled.
            if (save.disableAll) return false;

            return save.carTunes.Any(t => t.disabled == false);
        }

        bool unappliedChanges;

        void SelectScreen()
        {
            // The car lists are built once, on first draw. Player cars are the AxisCarController
            // objects active at that moment.
            if (playerCars == null)
            {
                playerCars = Resources.FindObjectsOfTypeAll<AxisCarController>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetComponent<Drivetrain>()).ToArray();
                npcCars = new[] { "BUS", "HEPPA" }.Select(c => Helpers.Find(c, true).GetComponent<Drivetrain>()).ToArray();
                // "Other" cars are every Drivetrain not already listed as a player or NPC car.
                otherCars = Resources.FindObjectsOfTypeAll<Drivetrain>().Where(c => playerCars.Contains(c) == false
                && npcCars.Contains(c) == false
                ).ToArray();


                // alphabetical
                otherCars = otherCars.OrderBy(c => c.name).ToArray();
            }

            var toolTip = "(This will only have an effect once the game is reloaded...)";
            if (Show.Switch("Disable all tunes", save.disableAll, toolTip))
            {
                save.disableAll ^= true;
                Save();
            }


            GUILayout.Label("Select a car to \"tune\"...");

            foreach (var car in playerCars)
                Draw(car);

            GUILayout.Space(10f);
            Show.Label("NPC cars");
            foreach (var car in npcCars)
                Draw(car);

            GUILayout.Space(30f);
            if (showOthers = Show.Toggle("More...", showOthers, "These are all of the other cars in the game. Basically all of them are disabled and unusable, but it is still possible to tune them, if you want to for some reason..."))
            {
                foreach (var car in otherCars)
                    Draw(car);
            }

            void Draw(Drivetrain car)
            {
                var tune = save.GetTuneByCar(car);
                var hasTune = tune != null;

                GUILayout.BeginHorizontal();
                // Inactive cars are listed but can't be selected.
                if (Show.Button(Show.CleanName(car.name), car.gameObject.activeInHierarchy))
                {
                    selectedCar = car;
                    // Opening a car with no tune creates and saves an empty one immediately, so it
                    // shows as enabled while every field is still off.
                    if (hasTune == false)
                    {
                        selectedTune = new CarTune(car);
                        save.carTunes.Add(selectedTune);
                        Save();
                    }
                    else
                        selectedTune = tune;
                }


                var text = "No tune...";
                if (hasTune)
                    text = tune.disabled ? "Tune disabled" : "Tune enabled";
                // Shown off under disableAll whatever the tune's own flag says; the flag only
                // toggles when a tune exists.
                if (Show.Switch(text, hasTune && tune.disabled == false && save.disableAll == false, toolTip, false, GUILayout.Width(150f)) && hasTune)
                {
                    tune.disabled ^= true;
                    Save();
                }

                text = hasTune ? "<color=red>X</color>" : "X";
                // Enabled only when a tune exists, so Remove is never called with null.
                if (Show.Button($"<b>{text}</b>", hasTune, $"Delete tune {toolTip}", GUILayout.ExpandWidth(false)))
                {
                    save.carTunes.Remove(tune);
                    Save();
                }

                GUILayout.EndHorizontal();
            }
        }

        void TuningScreen()
        {
            Config.AutoSave(saveKey, save, ref unappliedChanges);

            Show.Label($"<size=20>{selectedCar.name}</size>", "");
            GUILayout.BeginHorizontal();
            Show.Button("<color=cyan>Help?</color>", true,
                "<size=16>\nTunes consist of fields split up between different sections (Engine, Gearbox etc.)\n\nBy default, all fields are disabled, aka the tune does nothing.\n\nTo change a field, first enable it with the <color=red>red</color>/<color=green>green</color> toggles, and then set its value.\n\nOnce you apply the tune, disabling fields or the entire tune won't restore the old values. They will only be restored once you reload the game.\n\nThe field tooltips are pretty much copy pasted from Unity Car docs...\n\nNote that some sections/fields are missing for some cars (for example Corris is missing a lot) cuz this game is complete spaghetti and some things would be very difficult to change.\n</size>");
            if (GUILayout.Button("<color=orange>Back</color>"))
            {
                selectedCar = null;
                GUILayout.EndHorizontal();
                return;
            }
            // Edits reach the car only through this button; unappliedChanges is cleared before
            // applying.
            if (Show.ApplyButton(unappliedChanges))
            {
                unappliedChanges = false;
                selectedTune.Apply();
            }
            GUILayout.EndHorizontal();

            scroll = GUILayout.BeginScrollView(scroll);
            selectedTune.Draw();
            GUILayout.EndScrollView();
        }

        interface IConfig
        {
            void LoadTarget(Drivetrain car);
            void Draw();
            void Apply();
        }
    }
}
