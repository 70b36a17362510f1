/*
 * Part whose material is chosen from the spawner's child FSMs. The selected child's MaterialID is
 * copied into each spawned object and into the preview, and the preview is then sent to its
 * Regular state.
 */
using System.Linq;
using MSCLoader;
using HutongGames.PlayMaker;

namespace CheatboxPlusPlus
{
	internal class MaterialPart : SpawnerItem
	{
		PlayMakerFSM[] options;
		int selected;

		internal MaterialPart(PlayMakerFSM spawnerFsm) : base(Show.CleanName(spawnerFsm.name), spawnerFsm)
		{
			// Every child FSM except the spawner itself is one option; the slider indexes this
			// array, so at least one option is needed.
			options = spawnerFsm.GetComponentsInChildren<PlayMakerFSM>().Where(f => f != spawnerFsm).ToArray();
		}

		internal override void InitializeDisplayPrefab(UnityEngine.GameObject newObj)
		{
			OnSpawn(newObj);
			Helpers.GoToState(newObj.GetComponent<PlayMakerFSM>(), "Regular");
		}

		internal override void OnSpawn(UnityEngine.GameObject newObj)
		{
			newObj.GetComponent<PlayMakerFSM>().GetVariable<FsmInt>("MaterialID").Value = options[selected].GetVariable<FsmInt>("MaterialID").Value;
		}

		internal override void ShowInfo(ref bool refreshDisplayPrefab)
		{
			int old = selected;

			selected = Show.Slider("Type", Show.CleanName(options[selected].name), selected, 0, options.Length - 1);

			// Plain assignment, so a rebuild is requested only when the type changed this frame.
			refreshDisplayPrefab = selected != old;
		}
	}
}
