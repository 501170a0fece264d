// Stand-in for the game running ScriptHookVDotNet: it creates the script, then runs one frame for each line
// of standard input. Each word of the line is pressed for that frame: a Control name, a key (F1-F12, A-Z, 0-9,
// - or =) or "vehicle" (the player gets into, or out of, a vehicle). Then Tick is raised and what the frame drew
// is printed. At the end of the input the script is aborted.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GTA;
using GTA.UI;

public static class Host
{
    [DllImport("user32.dll")]
    private static extern void PressKey(int vKey);

    public static void Main()
    {
        var script = new SelfRadio_GTARealUI();
        for (int frame = 1; Console.ReadLine() is string line; frame++)
        {
            Console.WriteLine($"-- frame {frame}: {line}");
            Console.Write(Frame(script, line));
            Thread.Sleep(1000 / 60);
        }
        script.RaiseAborted();
        Console.WriteLine("-- aborted");
    }

    public static string Frame(Script script, string line)
    {
        foreach (string word in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (Enum.IsDefined(typeof(Control), word)) Game.PressControl((Control)Enum.Parse(typeof(Control), word));
            else if (word == "vehicle") Game.Player.Character.CurrentVehicle = Game.Player.Character.IsInVehicle() ? null : new Vehicle();
            else PressKey(word == "-" ? 0xBD : word == "=" ? 0xBB : word.Length == 1 ? char.ToUpper(word[0]) : 0x6F + int.Parse(word.Substring(1)));
        }
        script.RaiseTick();
        return string.Concat(Screen.Drawn.Select(x => x + "\n"));
    }
}
