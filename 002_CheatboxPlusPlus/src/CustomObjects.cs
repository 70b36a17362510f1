using UnityEngine;

namespace CheatboxPlusPlus
{
	/// <summary>
	/// Objects the spawner makes itself rather than through a game spawner.
	/// </summary>
	internal class CustomObjects
	{
		/// <summary>
		/// A copy of the game's first sandbag, in front of the player.
		/// </summary>
		internal void SpawnSandbag()
		{
			var sandbag = Object.Instantiate(Helpers.Find("sandbag(item1)"));
			Helpers.TeleportToPlayer(sandbag);
		}
	}
}
