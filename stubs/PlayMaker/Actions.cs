// Stand-in for the PlayMaker actions that the mods and the example's FSMs use; each does only
// what a result needs (CreateObject copies its prefab, the random ones pick a value).
using System;
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public class SetAudioVolume : FsmStateAction
    {
        public FsmFloat volume;
    }

    /// <summary>Sends one of two events by whether the variable holds an object.</summary>
    public class Exists : FsmStateAction
    {
        public FsmGameObject variable;
        public string trueEvent, falseEvent;
        public override void OnEnter() => Fsm.Event(variable?.Value != null ? trueEvent : falseEvent);
    }

    public class ArrayListGetRandom : FsmStateAction
    {
        public ArrayList list;
        public FsmString storeVariable;
        public override void OnEnter() => storeVariable.Value = (string)list[new System.Random().Next(list.Count)];
    }

    public class RandomFloat : FsmStateAction
    {
        public FsmFloat min, max, storeResult;
        public override void OnEnter() => storeResult.Value = min.Value + (float)new System.Random().NextDouble() * (max.Value - min.Value);
    }

    public class RandomInt : FsmStateAction
    {
        public FsmInt min, max, storeResult;
        public override void OnEnter() => storeResult.Value = new System.Random().Next(min.Value, max.Value + 1);
    }

    /// <summary>Puts the target at its local position (nothing without a target).</summary>
    public class SetPosition : FsmStateAction
    {
        public bool lateUpdate;
        public Transform target;
        public Vector3 localPosition;
        public override void OnEnter() { if (target != null) target.localPosition = localPosition; }
    }

    public class SetProperty : FsmStateAction
    {
        public FsmProperty targetProperty;
    }

    /// <summary>Copies its gameObject into storeObject.</summary>
    public class CreateObject : FsmStateAction
    {
        public FsmGameObject gameObject, storeObject;
        public override void OnEnter() => storeObject.Value = UnityEngine.Object.Instantiate(gameObject.Value);
    }
}
