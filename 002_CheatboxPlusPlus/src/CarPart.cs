/*
 * Adds optional variant controls to car parts spawned from a game spawner FSM. At construction a
 * fixed set of editor factories each inspect the part's display prefab and return an editor or
 * null, and parts with at least one editor get a marker on their name. In the info panel a shared
 * switch turns editing on. Each editor then draws its controls and reports whether the preview
 * must be rebuilt, and the chosen values are written into the preview object or into a freshly
 * spawned one. Spawning also raises the spawner's minimum wear for the duration of the spawn call.
 */
using System.Collections;
using System.Collections.Generic;
using MSCLoader;
using HutongGames.PlayMaker;
using UnityEngine;
using HutongGames.PlayMaker.Actions;
using System.Linq;

namespace CheatboxPlusPlus
{
	internal class CarPart : SpawnerItem
	{
		/// <summary>
		/// Spawner FSM variable, null when the spawner has none; Spawn then skips the wear
		/// override.
		/// </summary>
		FsmFloat minimumWear;
		VariantEditor[] variantEditors;
		/// <summary>
		/// Static, so the switch is shared by every car part and stays on when another part is
		/// selected.
		/// </summary>
		static bool useVariantEditor = false;

		internal CarPart(string displayName, PlayMakerFSM spawnerFsm, string toolTip = null) : base(displayName, spawnerFsm, toolTip)
		{
			minimumWear = spawnerFsm.GetVariable<FsmFloat>("MinimumWear");
			// Runs after the base constructor, because the editor factories inspect the display
			// prefab that the base class provides.
			variantEditors = GetVariantEditors();
			if (variantEditors.Length != 0)
			{
				this.displayName += " <b>•</b>";
			}
		}

		internal override void Spawn()
		{
			if (minimumWear != null)
			{
				// The spawner's own value is saved and put back after base.Spawn returns, so the
				// value of 99 only applies during this spawn.
				float realMinimumWear = minimumWear.Value;

				minimumWear.Value = 99f;
				base.Spawn();
				minimumWear.Value = realMinimumWear;
			}
			else
			{
				base.Spawn();
			}
		}

		internal override void ShowInfo(ref bool refreshDisplayPrefab)
		{
			// Parts with no editor show nothing extra here.
			if (variantEditors.Length == 0) return;

			if (Show.Switch("Set custom variant", useVariantEditor, "Overrides the base game randomness... The games code is spaghetti so this feature can break stuff."))
			{
				useVariantEditor = !useVariantEditor;
				// Toggling the switch rebuilds the preview so it shows, or stops showing, the
				// custom values.
				refreshDisplayPrefab = true;
			}

			if (!useVariantEditor) return;
			GUILayout.Space(10f);

			foreach (var editor in variantEditors)
				refreshDisplayPrefab |= editor.Display();
		}

		internal override void OnSpawn(GameObject newObj)
		{
			// With the switch off, nothing is written and the spawner's own result stands.
			if (useVariantEditor)
				foreach (var editor in variantEditors)
					editor.ApplyValues(newObj, false);
		}

		internal override void InitializeDisplayPrefab(GameObject newObj)
		{
			// Editors receive preview true here, and the axle, steering rack and instrument panel
			// editors return at once for it, so only paint and upholstery change the preview.
			if (useVariantEditor)
				foreach (var editor in variantEditors)
					editor.ApplyValues(newObj, true);
		}

		VariantEditor[] GetVariantEditors()
		{
			var editors = new List<VariantEditor>();
			// Local helper that drops the null a factory returns when its part does not match.
			void TryAdd(VariantEditor editor)
			{
				if (editor != null) editors.Add(editor);
			}

			TryAdd(PaintEditor.Get(displayPrefab));
			TryAdd(AxleEditor.Get(displayPrefab));
			TryAdd(UpholsteryEditor.Get(displayPrefab));
			TryAdd(SteeringRackEditor.Get(displayPrefab));
			TryAdd(InstrumentPanelEditor.Get(displayPrefab));

			return editors.ToArray();
		}

		/// <summary>
		/// Display draws the controls and returns true when the preview should be rebuilt;
		/// ApplyValues writes the chosen values into an object, and its flag tells a preview apart
		/// from a real spawn.
		/// </summary>
		abstract class VariantEditor
		{
			internal abstract bool Display();
			internal abstract void ApplyValues(GameObject newObj, bool preview);
		}

		/// <summary>
		/// Paint type and color selector for any prefab carrying a "Paint" FSM; the type range
		/// comes from the part's FSM and the color codes come from the game's shared factory color
		/// lists.
		/// </summary>
		class PaintEditor : VariantEditor
		{
			int currentType;
			int regularMin;
			int regularMax;
			int specialMin;
			int specialMax;
			bool special;
			/// <summary>
			/// Filled in only after ApplyValues has run, and shown as the label of the paint type
			/// row.
			/// </summary>
			string materialName;

			/// <summary>
			/// Written instead of an entry from the color code list when special paint is chosen,
			/// so the color table must hold this key.
			/// </summary>
			const string specialColorCode = "Y";
			int selectedColorIndex;

			/// <summary>
			/// Shared by all paint editors and looked up once by GetProxies.
			/// </summary>
			static GameObject factoryColorsObj;
			static ArrayList colorCodesList;
			static Hashtable colorsTable;

			static void GetProxies()
			{
				// factoryColorsObj doubles as the flag that the lookups are already done.
				if (factoryColorsObj != null)
					return;

				factoryColorsObj = Helpers.Find("CORRIS/AssembyDatabase/FactoryColors");
				colorCodesList = factoryColorsObj.GetArrayListProxy("Letters")._arrayList;
				colorsTable = factoryColorsObj.GetHashTableProxy("Codes")._hashTable;
			}

			internal static PaintEditor Get(GameObject prefab)
			{
				var paint = prefab.GetPlayMaker("Paint");
				if (paint == null) return null;
				GetProxies();

				// Any exception while reading the type limits, such as a missing variable, yields
				// null, so the part gets no paint editor.
				try
				{
					// These two names get the door variant with trim selection; both branches
					// leave regularMin at 0.
					if (prefab.name == "VIN407" || prefab.name == "VIN408")
						return new DoorPaintEditor()
						{
							regularMax = paint.GetVariable<FsmInt>("PaintTypeRegularMax").Value,
							specialMin = paint.GetVariable<FsmInt>("PaintTypeSpecialMin").Value,
							specialMax = paint.GetVariable<FsmInt>("PaintTypeSpecialMax").Value,
						};

					return new PaintEditor()
					{
						regularMax = paint.GetVariable<FsmInt>("PaintTypeRegularMax").Value,
						specialMin = paint.GetVariable<FsmInt>("PaintTypeSpecialMin").Value,
						specialMax = paint.GetVariable<FsmInt>("PaintTypeSpecialMax").Value,
					};
				}
				catch
				{
					return null;
				}
			}

			internal override bool Display()
			{
				// The non-short-circuit | draws both rows every frame, even when the first one
				// already changed.
				return DisplayType() | DisplayColor();
			}

			bool DisplayType()
			{
				int old = currentType;

				Show.Label("Paint type", materialName);
				GUILayout.BeginHorizontal();

				if (Show.Switch("Special", special, null, false, GUILayout.Width(100f)))
				{
					special = !special;
					// Switching between regular and special resets the type to the lower bound of
					// the new range, since the old value may lie outside it.
					currentType = special ? specialMin : regularMin;
				}

				currentType = special ?
					Show.Slider(null, null, currentType, specialMin, specialMax) :
					Show.Slider(null, null, currentType, regularMin, regularMax);

				GUILayout.EndHorizontal();

				return currentType != old;
			}

			bool DisplayColor()
			{
				// Special paint uses the fixed code, so no color row is drawn.
				if (special) return false;

				int old = selectedColorIndex;

				// The slider runs over the indexes of the color code list, and its label shows the
				// code at the current index.
				selectedColorIndex = Show.Slider("Color code", (string)colorCodesList[selectedColorIndex], selectedColorIndex, 0, colorCodesList.Count - 1);

				return selectedColorIndex != old;
			}

			internal override void ApplyValues(GameObject newObj, bool isPreviewObj)
			{
				PlayMakerFSM fsm = newObj.GetPlayMaker("Paint");

				fsm.GetVariable<FsmInt>("PaintType").Value = currentType;

				var code = fsm.GetVariable<FsmString>("Code");
				// The code is set first because the color is then looked up in the table by that
				// same string.
				code.Value = special ? specialColorCode : (string)colorCodesList[selectedColorIndex];
				fsm.GetVariable<FsmColor>("Color").Value = (Color)colorsTable[code.Value];

				// Fills ThisPart, jumps to the state that Load's first transition leads to, and
				// runs one FSM update so the paint takes effect at once; the material name is then
				// read back for the label with "CAR_PAINT_" stripped.
				void set()
				{
					fsm.GetVariable<FsmGameObject>("ThisPart").Value = fsm.gameObject;
					string nextState = fsm.GetState("Load").Transitions[0].ToState;
					Helpers.GoToState(fsm, nextState);
					fsm.Fsm.Update();
					materialName = Show.CleanName(fsm.GetVariable<FsmMaterial>("Material").Value.name.Replace("CAR_PAINT_", "").ToLower());
				}

				// A preview is painted at once, while a real spawn defers the work into the "Check
				// save" state.
				if (isPreviewObj)
				{
					set();
				}
				else
				{
					FsmState check = fsm.GetState("Check save");
					// The final Exists action of "Check save" is disabled on this instance before
					// set is injected into that state.
					check.GetAction<Exists>(check.Actions.Length - 1).Enabled = false;

					fsm.FsmInject(check.Name, set);
				}
			}
		}

		/// <summary>
		/// Door variant for the two door prefabs that adds a trim slider; its index picks from two
		/// parallel arrays of FSM trim values and labels.
		/// </summary>
		class DoorPaintEditor : PaintEditor
		{
			static int[] types = new[] { 0, 1, 98, 99 };
			static string[] names = new[] { "Pre-facelift", "Facelift", "Pre-facelift (safety net)", "Facelift (safety net)" };
			/// <summary>
			/// Static, so the trim choice is shared by both door editors.
			/// </summary>
			static int selectedTrimIndex = 0;

			internal override bool Display()
			{
				int old = selectedTrimIndex;

				selectedTrimIndex = Show.Slider("Trim", names[selectedTrimIndex], selectedTrimIndex, 0, types.Length - 1);

				// base.Display runs first, so the paint controls are always drawn before the trim
				// check.
				return base.Display() || selectedTrimIndex != old;
			}

			internal override void ApplyValues(GameObject newObj, bool isPreviewObj)
			{
				PlayMakerFSM fsm = newObj.GetPlayMaker("Paint");

				// Trim is set before the base logic runs the FSM; for example, index 2 writes 98.
				fsm.GetVariable<FsmInt>("Trim").Value = types[selectedTrimIndex];
				base.ApplyValues(newObj, isPreviewObj);
			}
		}

		/// <summary>
		/// Axle type picker, only for the prefab named VIN311; its choices come from the game's
		/// mechanical database list.
		/// </summary>
		class AxleEditor : VariantEditor
		{
			ArrayList axleTypes;
			int selected;

			internal static AxleEditor Get(GameObject prefab)
			{
				if (prefab.name != "VIN311") return null;

				return new AxleEditor()
				{
					axleTypes = Helpers.Find("CORRIS/AssembyDatabase/Mechanical").GetArrayListProxy("AxleTypes")._arrayList
				};
			}

			internal override bool Display()
			{
				selected = Show.Slider("Axle type", (string)axleTypes[selected], selected, 0, axleTypes.Count - 1);

				// Always false, because the choice only affects real spawns and the preview never
				// needs rebuilding for it.
				return false;
			}

			internal override void ApplyValues(GameObject newObj, bool preview)
			{
				if (preview) return;

				PlayMakerFSM fsm = newObj.GetPlayMaker("Data");

				fsm.GetVariable<FsmString>("Type").Value = (string)axleTypes[selected];
				// Disables the ArrayListGetRandom action at index 2 of "Randomize", so that random
				// pick does not run on this instance.
				fsm.GetState("Randomize").GetAction<ArrayListGetRandom>(2).Enabled = false;
			}
		}

		/// <summary>
		/// Upholstery material index picker for prefabs with an "Upholstery" FSM.
		/// </summary>
		class UpholsteryEditor : VariantEditor
		{
			int current;
			int min;
			int max;
			string matName;

			internal static UpholsteryEditor Get(GameObject prefab)
			{
				PlayMakerFSM fsm = prefab.GetPlayMaker("Upholstery");
				if (fsm == null) return null;

				try
				{
					// These two prefabs use a fixed range of 3 to 5 starting at 3. Others read
					// IndexMin, falling back to 0 when that variable is missing, and IndexMax; any
					// exception gives null.
					if (prefab.name == "VIN513B" || prefab.name == "VIN514B")
						return new UpholsteryEditor()
						{
							current = 3,
							min = 3,
							max = 5,
						};

					return new UpholsteryEditor()
					{
						min = fsm.GetVariable<FsmInt>("IndexMin")?.Value ?? 0,
						max = fsm.GetVariable<FsmInt>("IndexMax").Value
					};
				}
				catch
				{
					return null;
				}
			}
			internal override bool Display()
			{
				int old = current;

				current = Show.Slider("Upholstery", matName, current, min, max);

				return old != current;
			}

			internal override void ApplyValues(GameObject newObj, bool preview)
			{
				PlayMakerFSM fsm = newObj.GetPlayMaker("Upholstery");

				fsm.GetVariable<FsmInt>("MaterialID").Value = current;

				void set()
				{
					FsmGameObject part = fsm.GetVariable<FsmGameObject>("ThisPart");

					// ThisPart is filled only when it is empty and the FSM object's name does not
					// contain "Door".
					if (part.Value == null && !fsm.name.Contains("Door"))
						part.Value = fsm.gameObject;

					string nextState = fsm.GetState("Load").Transitions[0].ToState;

					Helpers.GoToState(fsm, nextState);
					fsm.Fsm.Update();
					// The label is the last underscore-separated piece of the material name, so
					// "A_B_C" gives "C".
					matName = Show.CleanName(fsm.GetVariable<FsmMaterial>("SelectedMaterial").Value.name.Split('_').Last());
				}

				// A preview applies at once; a real spawn runs set from the "Check save" hook
				// after that state's final Exists action is disabled.
				if (preview)
				{
					set();
					return;
				}

				FsmState check = fsm.GetState("Check save");
				check.GetAction<Exists>(check.Actions.Length - 1).Enabled = false;

				fsm.FsmInject(check.Name, set);
			}
		}

		/// <summary>
		/// Steering rack options, only for the prefab VIN209; neither option affects the preview.
		/// </summary>
		class SteeringRackEditor : VariantEditor
		{
			bool quick;
			bool aligned;

			internal static SteeringRackEditor Get(GameObject prefab)
			{
				if (prefab.name != "VIN209") return null;

				return new SteeringRackEditor();
			}
			internal override bool Display()
			{
				quick = Show.Toggle("Quick", quick);
				aligned = Show.Toggle("Aligned", aligned);

				return false;
			}

			internal override void ApplyValues(GameObject newObj, bool preview)
			{
				if (preview) return;

				PlayMakerFSM fsm = newObj.GetPlayMaker("Data");

				FsmState init = fsm.GetState("Init");

				if (aligned)
				{
					// Aligned disables the first two RandomFloat actions of "Init" on this
					// instance.
					init.GetAction<RandomFloat>(0).Enabled = false;
					init.GetAction<RandomFloat>(1).Enabled = false;
				}

				fsm.FsmInject(init.Name, delegate
				{
					// Quick sets the rack ratio to 33, otherwise 26.
					fsm.GetVariable<FsmFloat>("RackRatio").Value = quick ? 33f : 26f;
				}, false, 0);
			}
		}

		/// <summary>
		/// Heater button and radio hole options for prefabs whose name starts with VIN506.
		/// </summary>
		class InstrumentPanelEditor : VariantEditor
		{
			bool heater;
			bool radio;

			internal static InstrumentPanelEditor Get(GameObject prefab)
			{
				if (!prefab.name.StartsWith("VIN506")) return null;

				return new InstrumentPanelEditor();
			}
			internal override bool Display()
			{
				bool changed = false;

				if (Show.Switch("Heater button", heater))
				{
					changed = true;
					heater = !heater;
				}

				if (Show.Switch("Radio hole", radio))
				{
					changed = true;
					radio = !radio;
				}

				return changed;
			}

			internal override void ApplyValues(GameObject newObj, bool preview)
			{
				if (preview) return;

				// Type is built from two bits, each set when a feature is absent: both present
				// gives 0, heater only gives 2, radio only gives 1, and neither gives 3.
				int type = 0;
				if (!heater) type += 1;
				if (!radio) type += 2;

				PlayMakerFSM fsm = newObj.GetPlayMaker("Data");

				fsm.GetVariable<FsmInt>("Type").Value = type;
				// Disables the RandomInt action at index 2 of "State 2" on this instance after
				// Type is set.
				fsm.GetState("State 2").GetAction<RandomInt>(2).Enabled = false;
			}
		}
	}
}
