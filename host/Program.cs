using System;
using UnityEngine;

/// <summary>
/// Starts the game the way Unity would: builds the scene, then runs frames until quit. The text
/// console reads actions from standard input and prints the screen to standard output.
/// Arguments set inspector fields: --mode StartupMode, --corp and --runner deck
/// names, --server address, --port number, --replay saved replay name, --decklist-api address, --test-mode, --test-corp and
/// --test-runner test generator settings.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		var builder = new SceneBuilder(args);
		Player.LoadScene(builder.Build);
		Player.Run(Console.In, Console.Out);
	}
}
