/*
 * Sandbag entry with no prefab; spawning is handed entirely to the CustomObjects instance passed
 * in.
 */
namespace CheatboxPlusPlus
{
	internal class SandBag : SpawnableItem
	{
		private CustomObjects customObjects;

		internal SandBag(CustomObjects customObjects) : base("Sandbag", null)
		{
			this.customObjects = customObjects;
		}

		internal override void Spawn()
		{
			customObjects.SpawnSandbag();
		}
	}
}
