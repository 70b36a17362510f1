/*
 * Spawns items by driving a game spawner FSM. Hooks are injected into its create and idle states,
 * and the SPAWNITEM event starts it. Each created object is moved to the player before subclasses
 * receive it through OnSpawn.
 */
using UnityEngine;
using System.Linq;
using System;
using MSCLoader;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;


namespace CheatboxPlusPlus
{
	internal class SpawnerItem : SpawnableItem
	{
		internal PlayMakerFSM spawnerFsm;

		internal SpawnerItem(string displayName, PlayMakerFSM spawnerFsm, string toolTip = null) : base(displayName, spawnerFsm.GetVariable<FsmGameObject>("Prefab").Value, toolTip)
		{
			this.displayName = displayName;
			this.spawnerFsm = spawnerFsm;
			this.toolTip = toolTip;
		}

		internal virtual void OnSpawn(GameObject newObj) { }

		internal override void Spawn()
		{
			UseSpawner(spawnerFsm, OnSpawn);
		}

		internal static void UseSpawner(PlayMakerFSM spawner, Action<GameObject> onSpawn = null)
		{
			FsmState createProduct = spawner.GetState("Create product");
			FsmState idle = spawner.GetState("Idle");

			FsmGameObject newObj = spawner.GetVariable<FsmGameObject>("New");

			// Lifts each object created before the spawner returns to idle by another 0.25 units:
			// the first at 0, the second at 0.25.
			int spawned = 0;
			spawner.FsmInject(createProduct.Name, delegate
			{
				Helpers.TeleportToPlayer(newObj.Value);

				var transform = newObj.Value.transform;
				transform.position = transform.position + Vector3.up * 0.25f * spawned++;

				onSpawn?.Invoke(newObj.Value);
			});

			spawner.FsmInject(idle.Name, delegate
			{
				// Once idle is reached, both injected hooks are dropped; this relies on each hook
				// being the last action of its state.
				RemoveLastFSMAction(createProduct);
				RemoveLastFSMAction(idle);
			});

			spawner.SendEvent("SPAWNITEM");
		}

		internal static void RemoveLastFSMAction(FsmState state)
		{
			state.Actions = state.Actions.Take(state.Actions.Length - 1).ToArray();
		}
	}
}
