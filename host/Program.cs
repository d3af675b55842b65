using System;
using System.IO;

/// <summary>
/// The start: does the engine player's part. Registers the scenes and prefabs, loads the main
/// menu and runs frames as the typed commands (from the file named by the first argument, else
/// standard input) ask.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		UnityEngine.EngineHost.LoadLevelNow("main menu");

		var commands = new Commands(Console.Out);
		commands.Frames(1);

		using (TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				if (!commands.Execute(line))
					break;
			}
		}
		return 0;
	}
}
