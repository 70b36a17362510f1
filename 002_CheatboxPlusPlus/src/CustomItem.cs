/*
 * Spawns a copy of a given prefab next to the player and passes it to an optional callback. The
 * same callback also runs on the display preview, so the preview matches what is spawned.
 */
using UnityEngine;
using System;

namespace CheatboxPlusPlus
{
	internal class CustomItem : SpawnableItem
	{
		private GameObject prefab;
		private Action<GameObject> onSpawn;

		internal CustomItem(string displayName, GameObject prefab, Action<GameObject> onSpawn = null, string toolTip = null) : base(displayName, prefab, toolTip)
		{
			this.prefab = prefab;
			this.displayName = displayName;
			this.onSpawn = onSpawn;
		}

		internal override void InitializeDisplayPrefab(GameObject newObj)
		{
			onSpawn?.Invoke(newObj);
		}

		internal override void Spawn()
		{
			GameObject newObj = UnityEngine.Object.Instantiate(prefab);
			Helpers.TeleportToPlayer(newObj);
			onSpawn?.Invoke(newObj);
		}
	}
}
