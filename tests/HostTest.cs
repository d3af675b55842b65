using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of the tests that play the program through the host's scenes and commands, in a scratch
/// working directory (ship files and preferences live there).
/// </summary>
public abstract class HostTest : IDisposable
{
	private readonly string _oldDir = Directory.GetCurrentDirectory();
	private readonly string _dir = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
	protected readonly Commands _host = new Commands(TextWriter.Null);

	protected HostTest()
	{
		Directory.CreateDirectory(_dir);
		Directory.SetCurrentDirectory(_dir);
		Scenes.Register();
	}

	public virtual void Dispose()
	{
		Directory.SetCurrentDirectory(_oldDir);
		Directory.Delete(_dir, true);
	}

	protected void Run(params string[] lines)
	{
		foreach (var line in lines)
			_host.Execute(line);
	}

	/// <summary>
	/// The text of the first control drawn last frame that starts with the prefix, or null.
	/// </summary>
	protected static string Label(string prefix)
	{
		return GUI.Drawn.Select(c => c.Text).FirstOrDefault(t => t != null && t.StartsWith(prefix));
	}

	protected static bool IsEnabled(string text)
	{
		return GUI.Drawn.First(c => c.Text == text).Enabled;
	}
}
