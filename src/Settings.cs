/*
 * Stores the hint preference in PlayerPrefs as 1 or 0, shown by default.
 */
using UnityEngine;

public static class Settings {
	public static bool ShowHints {
		get { return PlayerPrefs.GetInt("ShowHints", 1) != 0; }
		set {
			if(value != ShowHints) {
				PlayerPrefs.SetInt("ShowHints", value ? 1 : 0);
			}
		}
	}
}
