// The hotel scene's settings, cheats and debug parts (jobs J39-J41), as the scene and the prefabs hold them: the
// settings popup's sound and music toggles, the cheats panel's own toggles, input fields and SDK labels, and the
// debug overlays (telegram countdown, FPS, version label).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		/// <summary>The cheats panel (inactive until CheatsTrigger shows it): one control per field, each toggle
		/// wired to its handler as the prefab's persistent listener is; and the debug overlays.</summary>
		static void SettingsScene(Transform canvas, Component cheats)
		{
			SettingsPopupPrefab();
			if (cheats != null)
			{
				GameObject panel = Obj("CheatsPanel", cheats.transform, active: false);
				Set(cheats, "panel", panel);
				Set(cheats, "contentTransform", Add<RectTransform>(Obj("Content", panel.transform)));
				foreach (string field in new[] { "ksdkVersionText", "ksdkCoreUserIdText", "ksdkInstallIdText" })
					Set(cheats, field, Add<Text>(Obj(field, panel.transform)));
				foreach (string field in new[] { "guestIDInputField", "itemIDInputField", "itemAmountInputField", "fragmentGuestIDInputField", "fragmentAmountInputField" })
					Set(cheats, field, Add<InputField>(Obj(field, panel.transform)));
				var handlers = new Dictionary<string, string>
				{
					{ "tutorialToggle", "EvalDestroyTutorial" }, { "saveToDBToggle", null }, { "showConsoleToggle", "EvalAppConsoleToggle" }, { "audioToggle", "EvalAudioToggle" },
				};
				foreach (var pair in handlers)
				{
					var toggle = Add<Toggle>(Obj(pair.Key, panel.transform));
					Set(cheats, pair.Key, toggle);
					string handler = pair.Value;
					if (handler != null)
						toggle.onValueChanged.AddListener(_ => Call(cheats, handler));
				}
			}

			GameObject debug = Obj("DebugTools", canvas);
			Add(debug, "DebugOnGUI");
			Add(debug, "FPSDisplay");
			Fill(Add(Obj("VersionLabel", canvas), "VersionComponent"));
		}

		/// <summary>The settings popup prefab: a sound and a music toggle (SettingsToggle on a Toggle, with its on and off
		/// states), as children that GetComponentsInChildren finds.</summary>
		static void SettingsPopupPrefab()
		{
			GameObject prefab = Prefab("SettingsPopup", "SettingsPopup");
			if (prefab == null || prefab.transform.Find("SoundToggle") != null)
				return;
			foreach (var (name, type) in new[] { ("SoundToggle", "SOUND"), ("MusicToggle", "MUSIC") })
			{
				GameObject go = AssetChild(prefab, name);
				Component toggle = Add(go, "SettingsToggle");
				Set(toggle, "toggle", Add<Toggle>(go));
				Set(toggle, "type", type);
				Set(toggle, "onState", AssetChild(go, "On"));
				Set(toggle, "offState", AssetChild(go, "Off"));
			}
		}
	}
}
