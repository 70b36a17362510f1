/*
 * Spring spawned through the game spawner with user-set rate and travel; the sliders keep their
 * values between spawns, and these are written into the new spring's Data FSM.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using MSCLoader;
using UnityEngine;

namespace CheatboxPlusPlus
{
	internal class CustomSpring : SpawnerItem
	{
		private const float minRate = 50;
		private const float maxRate = 500;
		private const float minTravel = 3;
		private const float maxTravel = 8;
		private float springRate = 275;
		private float springTravel = 5.5f;

		public CustomSpring(PlayMakerFSM spawnerFsm) : base("Custom spring", spawnerFsm) {}

		internal override void ShowInfo(ref bool refreshDisplayPrefab)
		{
			springRate = Show.Slider("Rate", $"{(int)springRate} lbs", springRate, minRate, maxRate);
			springTravel = Show.Slider("Travel", $"{springTravel:.00}″", springTravel, minTravel, maxTravel);
		}

		internal override void OnSpawn(GameObject newObj)
		{
			PlayMakerFSM spring = newObj.GetPlayMaker("Data");

			// Rate is stored multiplied by 175 and travel divided by 40, so the defaults 275 and
			// 5.5 give 48125 and 0.1375.
			spring.GetVariable<FsmFloat>("SettingSpringRate").Value = springRate * 175f;
			spring.GetVariable<FsmFloat>("SettingTravel").Value = springTravel / 40;
		}
	}
}
