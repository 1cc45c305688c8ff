using System;
using System.IO;

/// <summary>
/// Starts the game and runs the commands read from standard input, or from the file named first.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		LobbyHost.Start();
		string line;
		while ((line = input.ReadLine()) != null && LobbyHost.Execute(line))
		{
		}
	}
}
