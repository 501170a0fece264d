using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GTA;
using NAudio.Wave;
using Xunit;

// Each test drives the script as the host does: a frame for each line of controls and keys (Host.Frame),
// reading what the frame drew and what reached the sound card (waveout.raw).
public class SelfRadioVTests : IDisposable
{
    private const string Ini = "scripts\\SelfRadioV.ini";
    private static readonly string Music = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Rockstar Games", "GTA V", "User Music");

    private SelfRadio_GTARealUI script;

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    public SelfRadioVTests()
    {
        // The check comes before the Delete below, so if it fails no folder has been removed yet.
        Assert.Equal("home", Environment.GetEnvironmentVariable("HOME"));  // tests.runsettings: never the real home
        if (Directory.Exists(Music)) Directory.Delete(Music, true);
        Directory.CreateDirectory(Path.Combine(Music, "Album"));
        File.Delete(Ini);
        // Calling GetAsyncKeyState once for every virtual-key code reads off any press reported
        // since an earlier call, so a key pressed in an earlier test does not count as new here.
        for (int vKey = 0; vKey < 256; vKey++) GetAsyncKeyState(vKey);
        // Game.Player is static, so a vehicle left by an earlier test would otherwise carry over.
        Game.Player.Character.CurrentVehicle = null;
    }

    /// <summary>
    /// Aborting stops playback, so a later test's reads of waveout.raw see only its own song.
    /// </summary>
    public void Dispose() => script?.RaiseAborted();

    private void Start()
    {
        script?.RaiseAborted();
        // The script reads or writes the settings file while it is being constructed, so a test
        // writes its ini before calling Start.
        script = new SelfRadio_GTARealUI();
    }

    private string Frame(string line = "") => Host.Frame(script, line);

    // "i / n" and the rows of the menu, the highlighted one in brackets.
    private static string Menu(string frame)
    {
        var texts = frame.Split('\n').Where(x => x.StartsWith("text ")).ToList();
        // Skips the first text line (the title) and the last one, and keeps only the quoted text
        // of each row; the row drawn in black, 0,0,0,255, is the highlighted one.
        return string.Join("|", texts.Skip(1).Take(texts.Count - 2)
            .Select(x => x.EndsWith(" 0,0,0,255") ? "[" + x.Split('"')[1] + "]" : x.Split('"')[1]));
    }

    // A song whose samples all stand at the given level.
    private static void Song(string name, float level, double seconds = 3)
    {
        // 8000 mono samples a second, so the default 3 seconds gives 24000 samples, all at the
        // same level.
        float[] samples = Enumerable.Repeat(level, (int)(8000 * seconds)).ToArray();
        using (var writer = new WaveFileWriter(Path.Combine(Music, name), WaveFormat.CreateIeeeFloatWaveFormat(8000, 1)))
            writer.WriteSamples(samples, 0, samples.Length);
    }

    private static float[] Card()
    {
        byte[] bytes = File.Exists("waveout.raw") ? File.ReadAllBytes("waveout.raw") : new byte[0];
        // The card holds 32-bit floats; a missing file gives no samples, and a trailing partial
        // float is dropped.
        return Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToSingle(bytes, i * 4)).ToArray();
    }

    // The loudest sample that reaches the sound card in the next half second.
    private static float PeakOfNext()
    {
        int from = Card().Length;
        Thread.Sleep(500);
        // Only the samples added during the sleep count; the test fails with an exception if none
        // arrive.
        return Card().Skip(from).Max(x => Math.Abs(x));
    }

    [Fact]
    public void AMissingSettingsFileIsWrittenWithF5()
    {
        Start();
        Assert.Equal("[Hotkeys]\r\nToggleMenu=F5\r\n", File.ReadAllText(Ini));
        Assert.Contains("SELF RADIO V", Frame("F5"));
    }

    [Theory]
    [InlineData("F7", "F7")]
    [InlineData(" k ", "K")]
    [InlineData("-", "-")]
    [InlineData("F13", "F5")]
    public void TheHotkeyComesFromToggleMenu(string setting, string hotkey)
    {
        File.WriteAllText(Ini, "[Hotkeys]\r\n; the menu\r\nToggleMenu=" + setting + "\r\n");
        Start();
        // With another hotkey set, F5 must draw nothing.
        if (hotkey != "F5") Assert.Equal("", Frame("F5"));
        Assert.Contains("SELF RADIO V", Frame(hotkey));
    }

    [Fact]
    public void OpeningListsTheSongsOfUserMusicAndCancelCloses()
    {
        Start();
        // Expected: e.txt is left out, Album's song is included, the double space in "b  c" shows
        // as one, the .MP3 extension is matched whatever its case, and the 50-character name is
        // cut to 41 characters plus "...".
        foreach (string name in new[] { "d.wma", "b  c.MP3", "e.txt", "Album/a.wav", "Album/" + new string('x', 50) + ".wav" })
            File.WriteAllText(Path.Combine(Music, name), "");
        // Songs written after Start still appear, because the list is read when the menu opens.
        Assert.Equal("", Frame());
        string menu = Frame("F5");
        Assert.Equal("1 / 4|[a]|b c|d|" + new string('x', 41) + "...", Menu(menu));
        Assert.StartsWith("rect 0.130,0.030 0.255x0.045 0,0,0,190\ntext \"SELF RADIO V\"", menu);
        Assert.EndsWith("button 0 t_= Vol+\nbutton 1 t_- Vol-\nbutton 2 b_190 Next\nbutton 3 b_189 Previous\n"
            + "button 4 b_22 Play/Pause\nbutton 5 b_202 Back\nbutton 6 b_201 Select\n", menu);
        Frame("FrontendCancel");
        Assert.Equal("", Frame());
    }

    [Fact]
    public void WithoutSongsTheMenuSaysWhereTheyGo()
    {
        Start();
        // With no songs, the menu shows a message row instead.
        Assert.Equal("0 / 0|Masukkan lagu ke User Music", Menu(Frame("F5")));
        Directory.Delete(Music, true);
        // This F5 closes the menu, and the next one reopens it with the folder gone.
        Frame("F5");
        Assert.Equal("0 / 0|Masukkan lagu ke User Music", Menu(Frame("F5")));
    }

    [Fact]
    public void BrowsingWrapsAndTheRowsFollow()
    {
        for (int i = 1; i <= 9; i++) File.WriteAllText(Path.Combine(Music, i + ".mp3"), "");
        Start();
        Assert.Equal("1 / 9|[1]|2|3|4|5|6|7|8", Menu(Frame("F5")));
        // Eight rows fit: Up from song 1 wraps to 9, and the rows shift to show 2 through 9.
        Assert.Equal("9 / 9|2|3|4|5|6|7|8|[9]", Menu(Frame("FrontendUp")));
        Assert.Equal("8 / 9|2|3|4|5|6|7|[8]|9", Menu(Frame("FrontendUp")));
        Frame("FrontendDown");
        Assert.Equal("1 / 9|[1]|2|3|4|5|6|7|8", Menu(Frame("FrontendDown")));
    }

    [Fact]
    public void AcceptPlaysTheSelectedSongAtVolume08()
    {
        File.WriteAllText(Path.Combine(Music, "a.wav"), "not a song");
        Song("b.wav", 0.5f);
        Start();
        Frame("F5");
        Frame("FrontendAccept");  // a song that does not read plays nothing, and the script goes on
        Frame("FrontendDown");
        Frame("FrontendAccept");
        // 0.5 × 0.8 = 0.4, compared to four decimal places.
        Assert.Equal(0.5f * 0.8f, PeakOfNext(), 4);
    }

    [Fact]
    public void JumpPausesAndResumes()
    {
        Song("a.wav", 0.5f);
        Start();
        Frame("F5");
        Frame("FrontendAccept");
        Frame("Jump");
        // The pause lets the sound card finish what it had already queued before the length is
        // read.
        Thread.Sleep(300);
        int paused = Card().Length;
        Thread.Sleep(500);
        Assert.Equal(paused, Card().Length);
        Frame("Jump");
        Assert.Equal(0.5f * 0.8f, PeakOfNext(), 4);
    }

    [Fact]
    public void RightAndLeftPlayTheNextAndPreviousSongWrapping()
    {
        Song("a.wav", 0.1f);
        Song("b.wav", 0.2f);
        Song("c.wav", 0.3f);
        Start();
        Frame("F5");
        // Left from the first song wraps to the last, starts playing it, and moves the highlight
        // to it.
        Assert.Equal("3 / 3|a|b|[c]", Menu(Frame("FrontendLeft")));
        Assert.Equal(0.3f * 0.8f, PeakOfNext(), 4);
        Assert.Equal("1 / 3|[a]|b|c", Menu(Frame("FrontendRight")));
        Assert.Equal(0.1f * 0.8f, PeakOfNext(), 4);
        Assert.Equal("2 / 3|a|[b]|c", Menu(Frame("FrontendRight")));
        Assert.Equal(0.2f * 0.8f, PeakOfNext(), 4);
    }

    [Fact]
    public void AtTheEndOfASongTheNextPlays()
    {
        Song("a.wav", 0.1f, 0.2);
        Song("b.wav", 0.2f);
        Start();
        Frame("F5");
        Frame("FrontendAccept");
        // The 0.2-second song ends well within this second.
        Thread.Sleep(1000);
        Assert.Equal("2 / 2|a|[b]", Menu(Frame()));
        Assert.Equal(0.2f * 0.8f, PeakOfNext(), 4);
    }

    [Fact]
    public void TheEqualsAndMinusKeysChangeTheVolumeWithin0And1()
    {
        Song("a.wav", 0.5f);
        Start();
        Frame("F5");
        // The volume bar is 0.140 wide at volume 1, so 0.8 gives 0.112; each = adds 0.05, so 0.85
        // gives 0.119, and four more presses reach 1.0.
        Assert.Contains(" 0.112x0.010 ", Frame("FrontendAccept"));
        Assert.Contains(" 0.119x0.010 ", Frame("="));
        Assert.Equal(0.5f * 0.85f, PeakOfNext(), 4);
        for (int i = 0; i < 3; i++) Frame("=");
        Assert.Contains(" 0.140x0.010 ", Frame("="));
        Assert.Equal(0.5f, PeakOfNext(), 4);
        // Twenty-one steps of 0.05 from 1.0 reach 0, and the volume stays there.
        for (int i = 0; i < 20; i++) Frame("-");
        Assert.Contains(" 0.000x0.010 ", Frame("-"));
        Assert.Equal(0f, PeakOfNext());
    }

    [Fact]
    public void WhileASongPlaysTheVehicleRadioIsOff()
    {
        Song("a.wav", 0.5f);
        Start();
        Assert.Equal("", Frame("vehicle"));
        Frame("F5");
        Frame("FrontendAccept");
        // With the menu closed, the frame draws only the radio being switched off while the song
        // plays.
        Assert.Equal("radio off\n", Frame("F5"));
        Assert.Equal("", Frame("vehicle"));
    }

    [Fact]
    public void AbortStopsTheMusicAndReleasesTheMovie()
    {
        Song("a.wav", 0.5f);
        Start();
        Frame("F5");
        Frame("FrontendAccept");
        Thread.Sleep(100);
        script.RaiseAborted();
        int played = Card().Length;
        Thread.Sleep(500);
        Assert.True(played > 0);
        Assert.Equal(played, Card().Length);
        // Aborting releases the scaleform, so no button lines are drawn after it.
        Assert.DoesNotContain("button", Frame());  // a released movie draws nothing
    }
}
