// Stand-in for PlayMaker, the game's state machines: PlayMakerFSM and its array and hashtable
// proxies, Fsm, FsmState, FsmTransition, FsmStateAction and the Fsm variables. An FSM enters its
// start state at Start; entering a state runs OnEnter of its enabled actions in order, then follows
// its FINISHED transition; SendEvent follows the active state's transition for that event.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public Fsm Fsm { get; set; } = new Fsm();
    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }

    public void SendEvent(string eventName) => Fsm.Event(eventName);

    private void Start() => Fsm.Start();

    /// <summary>Switching a started FSM off and on restarts it.</summary>
    private void OnEnable()
    {
        // Here a started FSM always restarts when it is enabled again, while PlayMaker does so
        // only when the FSM's restart-on-enable setting is on.
        if (started) Fsm.Start();
    }

    private void Update() => Fsm.Update();

    internal override void OnCloned(Dictionary<object, object> map) => Fsm = Fsm.Clone(map);
}

public class PlayMakerArrayListProxy : MonoBehaviour
{
    public string referenceName;
    public ArrayList _arrayList = new ArrayList();
}

public class PlayMakerHashTableProxy : MonoBehaviour
{
    public string referenceName;
    public Hashtable _hashTable = new Hashtable();
}

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public string Name;
        public string StartState;
        public FsmState[] States { get; set; } = new FsmState[0];
        public FsmVariables Variables { get; set; } = new FsmVariables();
        string activeStateName;

        public FsmState ActiveState => States.FirstOrDefault(s => s.Name == activeStateName);

        public void Start() => SetState(StartState);

        /// <summary>Enters the state: OnEnter of each enabled action, then its FINISHED transition.</summary>
        public void SetState(string stateName)
        {
            activeStateName = stateName;
            var state = ActiveState;
            if (state == null) return;
            foreach (var action in state.Actions.ToArray())
            {
                if (!action.Enabled) continue;
                action.Fsm = this;
                action.OnEnter();
                if (activeStateName != stateName) return;
            }
            // FINISHED is sent as soon as the OnEnter calls are done, even for actions that would
            // keep running, while in PlayMaker a state finishes only once every action has called
            // Finish.
            Event("FINISHED");
        }

        public void Event(string eventName)
        {
            // Only the active state's own transitions are searched, while PlayMaker also checks
            // the FSM's global transitions.
            var transition = ActiveState?.Transitions.FirstOrDefault(t => t.EventName == eventName);
            if (transition != null) SetState(transition.ToState);
        }

        public void Update()
        {
            foreach (var action in ActiveState?.Actions.ToArray() ?? new FsmStateAction[0])
                if (action.Enabled) action.OnUpdate();
        }

        /// <summary>A copy with variables and actions of its own; references inside the copied object follow the map.</summary>
        internal Fsm Clone(Dictionary<object, object> map)
        {
            var copy = new Fsm { Name = Name, StartState = StartState };
            foreach (var v in Variables.all)
            {
                var c = v.Copy();
                if (c is FsmGameObject g && g.Value != null && map.TryGetValue(g.Value, out var o)) g.Value = (GameObject)o;
                map[v] = c;
                copy.Variables.all.Add(c);
            }
            copy.States = States.Select(s => new FsmState
            {
                Name = s.Name,
                Transitions = s.Transitions,
                Actions = s.Actions.Select(a =>
                {
                    var c = a.Copy();
                    foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (f.GetValue(c) is object v && map.TryGetValue(v, out var mapped)) f.SetValue(c, mapped);
                    return c;
                }).ToArray()
            }).ToArray();
            return copy;
        }
    }

    public class FsmState
    {
        public string Name;
        public FsmStateAction[] Actions { get; set; } = new FsmStateAction[0];
        public FsmTransition[] Transitions { get; set; } = new FsmTransition[0];
    }

    public class FsmTransition
    {
        public string EventName;
        public string ToState;
    }

    public abstract class FsmStateAction
    {
        public bool Enabled = true;
        public Fsm Fsm;
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        internal FsmStateAction Copy() => (FsmStateAction)MemberwiseClone();
    }

    public abstract class NamedVariable
    {
        public string Name;
        internal NamedVariable Copy() => (NamedVariable)MemberwiseClone();
    }

    public class FsmFloat : NamedVariable
    {
        public float Value;
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    public class FsmInt : NamedVariable { public int Value; }
    public class FsmBool : NamedVariable { public bool Value; }
    public class FsmString : NamedVariable { public string Value; }
    public class FsmGameObject : NamedVariable { public GameObject Value; }
    public class FsmColor : NamedVariable { public Color Value; }
    public class FsmMaterial : NamedVariable { public Material Value; }
    public class FsmVector3 : NamedVariable { public Vector3 Value; }

    public class FsmProperty
    {
        public FsmInt IntParameter;
    }

    public class FsmVariables
    {
        public static FsmVariables GlobalVariables { get; internal set; } = new FsmVariables();
        internal readonly List<NamedVariable> all = new List<NamedVariable>();

        public void Add(NamedVariable variable) => all.Add(variable);
        public T Find<T>(string name) where T : NamedVariable => all.OfType<T>().FirstOrDefault(v => v.Name == name);
        public FsmString GetFsmString(string name) => Find<FsmString>(name);
    }
}
