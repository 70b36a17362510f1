/*
 * Motor oil spawned from the game spawner with a chosen grade. The index is written into the oil's
 * Use FSM on spawn and also picks the matching material for the preview.
 */
using UnityEngine;
using MSCLoader;
using HutongGames.PlayMaker;

namespace CheatboxPlusPlus
{
	internal class MotorOil : SpawnerItem
	{
		int type;
		/// <summary>
		/// Last index of types; the AssemblyDBOthers material list is read with the same index, so
		/// both must share the same order.
		/// </summary>
		const int max = 2;
		string[] types = new[] { "0W-30", "5W-40", "10W-60" };

		public MotorOil() : base("Motor oil", Helpers.Find("Spawner/CreateItemsSeparate/MotorOil").GetPlayMaker("MotorOil"))
		{

		}

		internal override void ShowInfo(ref bool refreshDisplayPrefab)
		{
			int oldType = type;

			type = Show.Slider("Type", types[type], type, 0, max);

			refreshDisplayPrefab |= type != oldType;
		}

		internal override void OnSpawn(GameObject newObj)
		{
			newObj.GetPlayMaker("Use").GetVariable<FsmInt>("Type").Value = type;
		}

		internal override void InitializeDisplayPrefab(GameObject newObj)
		{
			newObj.GetComponent<MeshRenderer>().material = (Material)Helpers.Find("AssemblyDBOthers").GetArrayListProxy("MotorOilMaterial")._arrayList[type];
		}
	}
}
