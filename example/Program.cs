// The host: starts the game as the engine would and reads the command language of README.md from standard input.
using System;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var host = new Host();
			host.Start();
			string line;
			while (!host.Finished && (line = Console.ReadLine()) != null)
				host.Execute(line);
			return 0;
		}
	}
}
