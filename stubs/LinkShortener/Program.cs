// Runs the link-shortener stand-in: dotnet run --project stubs/LinkShortener -- [port]
using System;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		var server = new LinkShortener.LinkShortenerServer(args.Length > 0 ? int.Parse(args[0]) : 8010).Start();
		Console.WriteLine("link shortener on http://127.0.0.1:" + server.port);
		Thread.Sleep(Timeout.Infinite);
	}
}
