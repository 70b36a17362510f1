namespace CheatboxPlusPlus
{
	/// <summary>
	/// Spawning is handed to CustomObjects; nothing is instantiated here.
	/// </summary>
	internal class SandBag : SpawnableItem
	{
		private CustomObjects dl;

		internal SandBag(CustomObjects dl) : base("Sandbag", null)
		{
			this.dl = dl;
		}

		internal override void Spawn()
		{
			dl.SpawnSandbag();
		}
	}
}
