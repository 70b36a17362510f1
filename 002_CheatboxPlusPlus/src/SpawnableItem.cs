using UnityEngine;

namespace CheatboxPlusPlus
{
	/// <summary>
	/// An entry of the spawner. displayPrefab is what the preview copies; Spawn makes the real
	/// object.
	/// </summary>
	internal class SpawnableItem
	{
		internal string displayName;
		internal string toolTip;
		internal GameObject displayPrefab;

		internal SpawnableItem() { }

		internal SpawnableItem(string displayName, GameObject prefab, string toolTip = null)
		{
			this.displayName = displayName;
			this.toolTip = toolTip;
			displayPrefab = prefab;
		}

		internal virtual void InitializeDisplayPrefab(GameObject newObj) { }

		internal virtual void Spawn() { }

		internal virtual void ShowInfo(ref bool refreshDisplayPrefab) { }
	}
}
