using System.IO;
using Halfling;
using UnityEngine;

/// <summary>
/// The main menu: opens the builder, or plays a ship saved in the working directory.
/// </summary>
[AddComponentMenu("Menu/Main Menu UI")]
public class MainMenuUI : UIBase
{
	public override void OnGUI()
	{
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));

		if (GUILayout.Button("Builder"))
		{
			SceneLoader.LoadBuilder(null);
		}

		foreach (var filepath in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.ship"))
		{
			AbsolutePath path = new AbsolutePath(filepath);

			if (GUILayout.Button("Play " + path.FilenameWithoutExtension))
			{
				SceneLoader.LoadGame(path, false);
			}
		}

		GUILayout.EndArea();

		base.OnGUI();
	}
}
