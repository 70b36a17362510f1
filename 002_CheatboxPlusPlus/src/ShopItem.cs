/*
 * Spawns through the game spawner, forcing condition to 100 during the spawn when the spawner FSM
 * has a Condition variable, then restores the spawner's previous value.
 */
using HutongGames.PlayMaker;
using MSCLoader;
using UnityEngine;

namespace CheatboxPlusPlus
{
	internal class ShopItem : SpawnerItem
	{
		FsmFloat condition;

		internal ShopItem(string displayName, PlayMakerFSM spawnerFsm, string toolTip = null) : base(displayName, spawnerFsm, toolTip)
		{
			condition = spawnerFsm.GetVariable<FsmFloat>("Condition");
		}

		internal override void Spawn()
		{
			if (condition != null)
			{
				float realCondition = condition.Value;

				condition.Value = 100f;
				base.Spawn();
				condition.Value = realCondition;
			}
			else
			{
				base.Spawn();
			}
		}
	}
}
