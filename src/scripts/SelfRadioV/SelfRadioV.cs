/*
 * A ScriptHookVDotNet script that plays audio files from the user's music folder through NAudio,
 * with an on-screen track list drawn by native calls. Each game tick, OnTick checks the
 * configurable toggle key; when the menu is open it blocks most game controls, reads menu input
 * and draws the list, volume bar and button hints. Playback state is shared through the output and
 * reader fields, which PlayIndex creates and StopTrack disposes. Once a track ends, a
 * PlaybackStopped handler moves to the next track and wraps at the end of the list. The hotkey is
 * read from an INI file once, in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GTA;
using GTA.UI;   
using GTA.Native;
using NAudio.Wave;

public class SelfRadio_GTARealUI : Script
{
    /// <summary>
    /// The output device and file reader are created together in PlayIndex and disposed together in
    /// StopTrack; while nothing is loaded, both are null.
    /// </summary>
    private IWavePlayer output;
    private AudioFileReader reader;

    /// <summary>
    /// The scaleform movie for the hint bar is requested once; DrawInstructionalButtons rebuilds
    /// its slots every frame.
    /// </summary>
    private Scaleform instr;

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);
    /// <summary>
    /// GetAsyncKeyState sets its low bit when the key was pressed since the previous call, so this
    /// reports a press once rather than each frame it is held.
    /// </summary>
    private bool IsKeyJustPressed(int vKey) => (GetAsyncKeyState(vKey) & 1) != 0;

    /// <summary>
    /// The folder is resolved under the user's Personal (Documents) folder, and subfolders are
    /// scanned too.
    /// </summary>
    private readonly string musicFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
        "Rockstar Games", "GTA V", "User Music"
    );

    private List<string> tracks = new List<string>();
    /// <summary>
    /// Index into tracks of the highlighted row, which is also the track the next and previous
    /// actions play from.
    /// </summary>
    private int selectedIndex = 0;
    /// <summary>
    /// Index of the first row shown; EnsureVisible keeps it between 0 and tracks.Count minus
    /// VisibleRows.
    /// </summary>
    private int scroll = 0;
    private const int VisibleRows = 8;

    private const int MaxTitleLen = 44;

    private bool isPlaying = false;
    /// <summary>
    /// Volume from 0 to 1 in steps of 0.05, kept across tracks because each new reader is given it.
    /// </summary>
    private float volume = 0.8f;
    private bool menuOpen = false;

    /// <summary>
    /// A relative path, resolved against the process's working directory.
    /// </summary>
    private readonly string iniPath = "scripts\\SelfRadioV.ini";
    private int toggleKey = VK_F5;

    private const int VK_F5 = 0x74;
    private const int VK_MINUS = 0xBD;   // OEM_MINUS
    private const int VK_EQUALS = 0xBB;  // OEM_PLUS / '='
    private const ulong GET_CONTROL_INSTRUCTIONAL_BUTTON_HASH = 0x0499D7B09FC9B407;

    public SelfRadio_GTARealUI()
    {
        // The INI is read before anything else, so toggleKey is set before the first tick.
        LoadIni(); 
        LoadTracks();

        instr = Scaleform.RequestMovie("instructional_buttons");

        Tick += OnTick;
        Aborted += OnAbort;
    }

    /// <summary>
    /// Called at startup and each time the menu opens, so files added while the game runs are
    /// picked up on the next open.
    /// </summary>
    private void LoadTracks()
    {
        if (!Directory.Exists(musicFolder))
        {
            tracks = new List<string>();
            selectedIndex = 0; scroll = 0;
            return;
        }

        // Only .mp3, .wav and .wma files are kept, with case ignored, and they are sorted by file
        // name alone, so files with the same name in different subfolders stay next to each other.
        tracks = Directory.GetFiles(musicFolder, "*.*", SearchOption.AllDirectories)
                          .Where(x => x.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)
                                   || x.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)
                                   || x.EndsWith(".wma", StringComparison.OrdinalIgnoreCase))
                          .OrderBy(x => Path.GetFileName(x))
                          .ToList();

        // If the list shrank, the selection is clamped to the last track, or to 0 when the list is
        // empty, and the scroll is then adjusted to match.
        if (selectedIndex >= tracks.Count) selectedIndex = Math.Max(0, tracks.Count - 1);
        EnsureVisible();
    }

    // ==================== helpers: shorten ====================
    private string Shorten(string s, int max)
    {
        // Trims the text, collapses repeated spaces and truncates to max characters, with the last
        // three being "..."; for example, a 50-character name with max 44 keeps 41 characters plus
        // the dots.
        if (string.IsNullOrEmpty(s)) return "";
        s = s.Trim();
        while (s.Contains("  ")) s = s.Replace("  ", " ");
        if (s.Length <= max) return s;
        return s.Substring(0, max - 3) + "...";
    }

    // ==================== INI HOTKEY ====================
    private int ParseKey(string key)
    {
        // Maps a key name from the INI to a Windows virtual-key code, and any unknown or empty
        // name falls back to F5.
        if (string.IsNullOrEmpty(key)) return VK_F5;
        key = key.Trim().ToUpper();

        // Function keys F1 to F12 map in order from 0x70, so "F5" gives 0x70 + 4 = 0x74; names
        // like "F13" or "FOO" fall through to the checks below.
        if (key.StartsWith("F"))
        {
            if (int.TryParse(key.Substring(1), out int fnum) && fnum >= 1 && fnum <= 12)
                return 0x70 + (fnum - 1);
        }

        // Single letters and digits use their uppercase character code, which matches their
        // virtual-key code.
        if (key.Length == 1 && key[0] >= 'A' && key[0] <= 'Z') return key[0];
        if (key.Length == 1 && key[0] >= '0' && key[0] <= '9') return key[0];

        switch (key)
        {
            case "INSERT": return 0x2D;
            case "DELETE": return 0x2E;
            case "HOME": return 0x24;
            case "END": return 0x23;
            case "PAGEUP": return 0x21;
            case "PAGEDOWN": return 0x22;
            case "TAB": return 0x09;
            case "SPACE": return 0x20;
            case "ENTER": return 0x0D;
            case "ESC": return 0x1B;
            case "BACKSPACE": return 0x08;

            case "-": return VK_MINUS;
            case "=": return VK_EQUALS;

            default: return VK_F5;
        }
    }

    private void LoadIni()
    {
        try
        {
            // A default file that binds the menu to F5 is written on first run, so the read below
            // always finds a file.
            if (!File.Exists(iniPath))
            {
                Directory.CreateDirectory("scripts");
                File.WriteAllText(iniPath, "[Hotkeys]\r\nToggleMenu=F5\r\n");
            }

            string[] lines = File.ReadAllLines(iniPath);
            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                // Comments, blank lines and section headers are skipped, and only the ToggleMenu
                // entry is read; if it appears more than once, the last one wins.
                if (trimmed.StartsWith(";") || trimmed.StartsWith("#") || trimmed == "" || trimmed.StartsWith("["))
                    continue;

                if (trimmed.StartsWith("ToggleMenu", StringComparison.OrdinalIgnoreCase))
                {
                    // A value with more than one '=' splits into more than two parts and is
                    // ignored, leaving the previous key.
                    var parts = trimmed.Split('=');
                    if (parts.Length == 2)
                    {
                        string keystr = parts[1].Trim();
                        toggleKey = ParseKey(keystr);
                    }
                }
            }
        }
        catch
        {
            // Any I/O or parse error leaves the menu on F5.
            toggleKey = VK_F5;
        }
    }

    // ==================== audio control ====================
    private void PlaySelected()
    {
        if (tracks.Count == 0) return;
        PlayIndex(selectedIndex);
    }

    /// <summary>
    /// Out-of-range indexes are ignored. Otherwise the current track is stopped first, so only one
    /// output device is active at a time.
    /// </summary>
    private void PlayIndex(int idx)
    {
        if (idx < 0 || idx >= tracks.Count) return;

        StopTrack();

        try
        {
            // The reader is given the stored volume at creation, so switching tracks keeps the
            // level.
            reader = new AudioFileReader(tracks[idx])
            {
                Volume = volume
            };

            output = new WaveOutEvent();
            output.Init(reader);
            output.Play();
            isPlaying = true;
        }
        catch
        {
            // If the file cannot be opened or played, the half-built objects are disposed and no
            // auto-advance handler is attached.
            StopTrack();
            return;
        }

        // The handler advances only when the reader still exists and its position has reached its
        // length, meaning the track played to its end; the next track then reuses PlayIndex, which
        // wraps past the last index.
        output.PlaybackStopped += (s, e) => {
            if (reader != null && reader.Position >= reader.Length && tracks.Count > 0)
            {
                selectedIndex = (selectedIndex + 1) % tracks.Count;
                EnsureVisible();
                PlayIndex(selectedIndex);
            }
        };
    }


    /// <summary>
    /// The playing flag is cleared first, so the in-vehicle radio is no longer disabled even if
    /// disposal throws, because the catch swallows that error.
    /// </summary>
    private void StopTrack()
    {
        isPlaying = false;
        try
        {
            if (output != null)
            {
                output.Stop();
                output.Dispose();
                output = null;
            }

            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
        catch { }
    }

    /// <summary>
    /// Toggles only between Playing and Paused, and does nothing when nothing is loaded or playback
    /// has stopped.
    /// </summary>
    private void TogglePause()
    {
        if (output == null) return;
        if (output.PlaybackState == PlaybackState.Playing)
            output.Pause();
        else if (output.PlaybackState == PlaybackState.Paused)
            output.Play();
    }

    /// <summary>
    /// Advances with wraparound, so with 5 tracks index 4 moves to 0, then starts that track right
    /// away.
    /// </summary>
    private void NextTrack()
    {
        if (tracks.Count == 0) return;
        selectedIndex = (selectedIndex + 1) % tracks.Count;
        EnsureVisible();
        PlayIndex(selectedIndex);
    }

    private void PrevTrack()
    {
        if (tracks.Count == 0) return;
        // Going back from index 0 wraps to the last track.
        selectedIndex--;
        if (selectedIndex < 0) selectedIndex = tracks.Count - 1;
        EnsureVisible();
        PlayIndex(selectedIndex);
    }

    /// <summary>
    /// Scrolls just far enough to show the selection. With 12 tracks, scroll 0 and selection 10,
    /// scroll becomes 10 - 7 = 3, and the cap of 12 - 8 = 4 leaves it there.
    /// </summary>
    private void EnsureVisible()
    {
        if (selectedIndex < scroll) scroll = selectedIndex;
        if (selectedIndex >= scroll + VisibleRows) scroll = selectedIndex - (VisibleRows - 1);
        if (scroll < 0) scroll = 0;
        int maxScroll = Math.Max(0, tracks.Count - VisibleRows);
        if (scroll > maxScroll) scroll = maxScroll;
    }

    private void DrawRect(float x, float y, float w, float h, int r, int g, int b, int a)
    {
        Function.Call(Hash.DRAW_RECT,
            x, y, w, h,
            r, g, b, a
        );
    }

    /// <summary>
    /// Text is drawn at a screen position given as fractions of the screen, with wrapping set to
    /// the full screen width; the text goes in as a plain string component.
    /// </summary>
    private void DrawText(string text, float x, float y, float scale, int r, int g, int b, int a, int font = 0, bool outline = true)
    {
        Function.Call(Hash.SET_TEXT_FONT, font);
        Function.Call(Hash.SET_TEXT_SCALE, 1.0f, scale);
        Function.Call(Hash.SET_TEXT_COLOUR, r, g, b, a);
        Function.Call(Hash.SET_TEXT_WRAP, 0.0f, 1.0f);
        Function.Call(Hash.SET_TEXT_CENTRE, false);
        if (outline) Function.Call(Hash.SET_TEXT_OUTLINE);
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
    }

    /// <summary>
    /// Rectangles are placed by their centre and text by its top-left corner, so every text
    /// position subtracts half the box size from a centre.
    /// </summary>
    private void DrawSelfRadioMenu()
    {
        float boxCenterX = 0.13f;   
        float boxCenterY = 0.03f;  

        float boxWidth = 0.255f;
        float headerHeight = 0.045f;

        float rowHeight = 0.027f;  
        float rowPadding = 0.012f;

        DrawRect(boxCenterX, boxCenterY, boxWidth, headerHeight, 0, 0, 0, 190);

        DrawText("SELF RADIO V",
            boxCenterX - (boxWidth / 2f) + 0.010f,
            boxCenterY - (headerHeight / 2f) + 0.010f,
            0.38f, 255, 255, 255, 255 
        );

        string countInfo = tracks.Count == 0 ? "0 / 0" : $"{selectedIndex + 1} / {tracks.Count}";
        DrawText(countInfo,
            boxCenterX + (boxWidth / 2f) - 0.040f,
            boxCenterY - (headerHeight / 2f) + 0.012f,
            0.34f, 255, 255, 255, 255 
        );

        // The list background fits 8 rows plus a margin, 0.027 × 8 + 0.018 = 0.234, and it is
        // placed directly under the header.
        float listHeight = (rowHeight * VisibleRows) + 0.018f;
        DrawRect(boxCenterX, boxCenterY + (headerHeight / 2f) + (listHeight / 2f), boxWidth, listHeight, 0, 0, 0, 140);

        int from = scroll;
        // At most VisibleRows rows are drawn, starting at scroll, and fewer when the list ends
        // sooner.
        int to = Math.Min(scroll + VisibleRows, tracks.Count);

        // Centre of the first row: 0.03 + 0.0225 + 0.012 + 0.0135 = 0.078; each later row is 0.027
        // lower.
        float listStartY = boxCenterY + (headerHeight / 2f) + rowPadding + (rowHeight / 2f);
        for (int i = from; i < to; i++)
        {
            int row = i - from;
            float yCenter = listStartY + (row * rowHeight);

            bool selected = (i == selectedIndex);
            if (selected)
                DrawRect(boxCenterX, yCenter, boxWidth, rowHeight, 255, 255, 255, 220);

            string filename = Path.GetFileNameWithoutExtension(tracks[i]);
            string shown = Shorten(filename, MaxTitleLen);

            float x = boxCenterX - (boxWidth / 2f) + 0.012f;
            float y = yCenter - (rowHeight / 2f) + 0.0043f;

            // The selected row gets a white bar with black text, so its text colour is inverted.
            if (selected)
                DrawText(shown, x, y, 0.30f, 0, 0, 0, 255); 
            else
                DrawText(shown, x, y, 0.30f, 255, 255, 255, 255); 
        }

        // A hint is shown in the list area when no tracks were found.
        if (tracks.Count == 0)
        {
            DrawText("Masukkan lagu ke User Music",
                boxCenterX - (boxWidth / 2f) + 0.012f,
                boxCenterY + 0.070f,
                0.30f, 255, 255, 255, 255
            );
        }
    }

    private void DrawVolumeBar()
    {
        float x = 0.92f;
        float y = 0.945f;
        float width = 0.14f;
        float height = 0.012f;

        DrawText("VOLUME", x - (width / 2f) - 0.045f, y - 0.010f, 0.28f, 255, 255, 255, 230);
        DrawRect(x, y, width, height, 0, 0, 0, 170); 
        // The filled part grows from the left edge. At volume 0.8 it is 0.112 wide and centred at
        // 0.92 - 0.07 + 0.056 = 0.906.
        float vol = width * volume;
        float volX = x - (width / 2f) + (vol / 2f);
        DrawRect(volX, y, vol, height - 0.002f, 255, 255, 255, 240);
    }

    // ==================== INSTRUCTIONAL BUTTONS (BAWAH LAYAR) ====================
    private string Glyph(Control c)
    {
        // Asks the game for the button glyph string of a control on the given input group, so the
        // hints match the player's current device.
        return Function.Call<string>(
            (Hash)GET_CONTROL_INSTRUCTIONAL_BUTTON_HASH,
            2, (int)c, 1
        );
    }

    private void DrawInstructionalButtons()
    {
        if (instr == null) return;

        // The movie is cleared and refilled each frame, so the hint slots follow the current
        // glyphs.
        instr.CallFunction("CLEAR_ALL");
        instr.CallFunction("TOGGLE_MOUSE_BUTTONS", 0);

        string left = Glyph(Control.FrontendLeft); 
        string right = Glyph(Control.FrontendRight);

        string playPause = Glyph(Control.Jump); 
        string back = Glyph(Control.FrontendCancel);
        string select = Glyph(Control.FrontendAccept);

        // Slots are numbered in the order they are set; the volume entries use literal key labels
        // rather than looked-up glyphs.
        int slot = 0;
        instr.CallFunction("SET_DATA_SLOT", slot++, "t_=", "Vol+");
        instr.CallFunction("SET_DATA_SLOT", slot++, "t_-", "Vol-");
        instr.CallFunction("SET_DATA_SLOT", slot++, right, "Next");
        instr.CallFunction("SET_DATA_SLOT", slot++, left, "Previous");
        instr.CallFunction("SET_DATA_SLOT", slot++, playPause, "Play/Pause");
        instr.CallFunction("SET_DATA_SLOT", slot++, back, "Back");
        instr.CallFunction("SET_DATA_SLOT", slot++, select, "Select");

        instr.CallFunction("DRAW_INSTRUCTIONAL_BUTTONS", -1);
        instr.CallFunction("SET_BACKGROUND_COLOUR", 0, 0, 0, 80);
        instr.Render2D();
    }

    /// <summary>
    /// Every check runs independently, so several actions can fire in the same frame.
    /// </summary>
    private void HandleMenuInput()
    {
        if (Game.IsControlJustPressed(Control.FrontendUp))
        {
            if (tracks.Count > 0)
            {
                selectedIndex--;
                if (selectedIndex < 0) selectedIndex = tracks.Count - 1;
                EnsureVisible();
            }
        }

        if (Game.IsControlJustPressed(Control.FrontendDown))
        {
            if (tracks.Count > 0)
            {
                selectedIndex++;
                if (selectedIndex >= tracks.Count) selectedIndex = 0;
                EnsureVisible();
            }
        }

        if (Game.IsControlJustPressed(Control.FrontendAccept))
            PlaySelected();

        if (Game.IsControlJustPressed(Control.FrontendCancel))
            menuOpen = false;

        if (Game.IsControlJustPressed(Control.Jump))
            TogglePause();

        if (Game.IsControlJustPressed(Control.FrontendLeft))
            PrevTrack();

        if (Game.IsControlJustPressed(Control.FrontendRight))
            NextTrack();

        // Volume keys are read from the keyboard directly because all game controls are disabled
        // while the menu is open; the new level also goes to the active reader so the change is
        // heard at once.
        if (IsKeyJustPressed(VK_MINUS))
        {
            volume -= 0.05f;
            if (volume < 0f) volume = 0f;
            if (reader != null) reader.Volume = volume;
        }

        if (IsKeyJustPressed(VK_EQUALS))
        {
            volume += 0.05f;
            if (volume > 1f) volume = 1f;
            if (reader != null) reader.Volume = volume;
        }
    }

    private void OnTick(object sender, EventArgs e)
    {
        // The toggle key works whether or not the menu is open, and opening the menu rescans the
        // music folder.
        if (IsKeyJustPressed(toggleKey))
        {
            menuOpen = !menuOpen;
            if (menuOpen) LoadTracks();
        }

        if (menuOpen)
        {
            // All game input is blocked, then only the controls HandleMenuInput reads are enabled
            // again, so menu navigation does not also drive the player.
            Game.DisableAllControlsThisFrame();
            Game.EnableControlThisFrame(Control.FrontendUp);
            Game.EnableControlThisFrame(Control.FrontendDown);
            Game.EnableControlThisFrame(Control.FrontendLeft);
            Game.EnableControlThisFrame(Control.FrontendRight);
            Game.EnableControlThisFrame(Control.FrontendAccept);
            Game.EnableControlThisFrame(Control.FrontendCancel);
            Game.EnableControlThisFrame(Control.Jump);

            HandleMenuInput();

            DrawSelfRadioMenu();
            DrawVolumeBar();
            DrawInstructionalButtons();
        }

        // The vehicle radio is disabled on every tick while a track plays, whether or not the menu
        // is open.
        if (isPlaying && Game.Player.Character.IsInVehicle())
        {
            Vehicle vehicle = Game.Player.Character.CurrentVehicle;
            Function.Call(Hash.SET_VEHICLE_RADIO_ENABLED, vehicle, false);
        }
    }

    /// <summary>
    /// Runs when the script is unloaded; it stops playback and frees the audio devices and the
    /// scaleform movie.
    /// </summary>
    private void OnAbort(object sender, EventArgs e)
    {
        StopTrack();
        try { instr?.Dispose(); } catch { }
    }
}
