// The start: does the engine's part. Loads LoadingScene through the engine stand-in, runs frames at a
// fixed step, and reads typed input from standard input, one command a line:
//   tap NAME | drag FROM TO | type NAME TEXT | call TYPE METHOD [ARG...] | wait SECONDS | show | quit
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		if (!EngineHost.LoadScene("LoadingScene")) {
			Console.Error.WriteLine("LoadingScene is not in the build yet.");
			return 1;
		}
		EngineHost.Step();

		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) {
				continue;
			}
			switch (words[0]) {
			case "tap":
				if (words.Length < 2 || !EngineHost.Tap(string.Join(" ", words, 1, words.Length - 1))) {
					Console.WriteLine("no active object to tap: " + line);
				}
				break;
			case "drag":
				if (words.Length != 3 || !EngineHost.Drag(words[1], words[2])) {
					Console.WriteLine("no active object to drag, or no place to drop: " + line);
				}
				break;
			case "type":
				if (words.Length < 2 || !EngineHost.Type(words[1], string.Join(" ", words, 2, words.Length - 2))) {
					Console.WriteLine("no active input field: " + line);
				}
				break;
			case "call":
				if (words.Length < 3 || !EngineHost.Call(words[1], words[2], words[3..])) {
					Console.WriteLine("no active component and method for: " + line);
				}
				break;
			case "wait":
				float seconds;
				if (words.Length < 2 || !float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) {
					Console.WriteLine("usage: wait SECONDS");
				}
				else {
					EngineHost.Wait(seconds);
				}
				break;
			case "show":
				Console.Write(EngineHost.Show());
				break;
			case "quit":
				return 0;
			default:
				Console.WriteLine("unknown command: " + words[0] + " (tap, drag, type, call, wait, show, quit)");
				break;
			}
		}
		return 0;
	}
}
