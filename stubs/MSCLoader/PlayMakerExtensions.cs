// Stand-in for MSCLoader's PlayMaker helpers: finding FSMs, variables, states, actions and
// proxies by name, and injecting a hook action into a state.
using System;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

namespace MSCLoader
{
    public static class PlayMakerExtensions
    {
        public static PlayMakerFSM GetPlayMaker(this GameObject obj, string fsmName) => obj.GetComponents<PlayMakerFSM>().FirstOrDefault(f => f.FsmName == fsmName);
        public static PlayMakerFSM GetPlayMaker(this Transform t, string fsmName) => t.gameObject.GetPlayMaker(fsmName);

        public static T GetVariable<T>(this PlayMakerFSM fsm, string name) where T : NamedVariable => fsm.Fsm.Variables.Find<T>(name);
        public static FsmState GetState(this PlayMakerFSM fsm, string name) => fsm.Fsm.States.FirstOrDefault(s => s.Name == name);
        public static T GetAction<T>(this FsmState state, int index) where T : FsmStateAction => (T)state.Actions[index];

        public static PlayMakerArrayListProxy GetArrayListProxy(this GameObject obj, string name) => obj.GetComponents<PlayMakerArrayListProxy>().FirstOrDefault(p => p.referenceName == name);
        public static PlayMakerHashTableProxy GetHashTableProxy(this GameObject obj, string name) => obj.GetComponents<PlayMakerHashTableProxy>().FirstOrDefault(p => p.referenceName == name);

        /// <summary>Adds the hook as a new action of the state: last, or at index.</summary>
        public static void FsmInject(this PlayMakerFSM fsm, string stateName, Action hook, bool everyFrame = false, int index = -1)
        {
            var state = fsm.GetState(stateName);
            var actions = state.Actions.ToList();
            actions.Insert(index < 0 ? actions.Count : index, new Hook { hook = hook, everyFrame = everyFrame });
            state.Actions = actions.ToArray();
        }

        class Hook : FsmStateAction
        {
            public Action hook;
            public bool everyFrame;
            public override void OnEnter() => hook();
            public override void OnUpdate() { if (everyFrame) hook(); }
        }
    }
}
