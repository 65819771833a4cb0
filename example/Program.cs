// The start: dotnet run --project example -- Story 3 (or Challenge), then commands on standard input,
// one a line: "wait SECONDS" or "click X Y". A status line follows each.
using System;
using System.Globalization;

public static class Program
{
    public static void Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "Story";
        int lv = args.Length > 1 ? int.Parse(args[1]) : 1;
        GameScene.Build(mode, lv);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "wait")
            {
                GameScene.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
            }
            else if (words.Length == 3 && words[0] == "click")
            {
                GameScene.Click(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
            }
            else
            {
                Console.WriteLine("commands: wait SECONDS | click X Y");
            }
            Console.WriteLine(GameScene.Status());
        }
    }
}
