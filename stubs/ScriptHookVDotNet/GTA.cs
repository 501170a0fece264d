// Stand-in for ScriptHookVDotNet 3's API (namespaces GTA, GTA.UI, GTA.Native) with only what SelfRadioV.cs calls.
// The game is not here: what a frame draws is kept as readable lines in GTA.UI.Screen, and the host
// (stubs/Host) presses the controls, seats the player in a vehicle and raises Tick and Aborted.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.UI;
using static System.FormattableString;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event EventHandler Aborted;

        // ScriptHookVDotNet's part: Tick once a frame, Aborted when it unloads the script.
        public void RaiseTick()
        {
            Screen.Clear();
            Tick?.Invoke(this, EventArgs.Empty);
            Game.EndFrame();
        }

        public void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public enum Control
    {
        Jump = 22, FrontendDown = 187, FrontendUp = 188, FrontendLeft = 189, FrontendRight = 190, FrontendAccept = 201, FrontendCancel = 202
    }

    public static class Game
    {
        private static readonly HashSet<Control> pressed = new HashSet<Control>();
        private static readonly HashSet<Control> enabled = new HashSet<Control>();
        private static bool allDisabled;

        public static Player Player { get; } = new Player();

        // The host presses a control for the coming frame.
        public static void PressControl(Control control) => pressed.Add(control);

        public static bool IsControlJustPressed(Control control) => pressed.Contains(control) && (!allDisabled || enabled.Contains(control));

        public static void DisableAllControlsThisFrame() => allDisabled = true;

        public static void EnableControlThisFrame(Control control) => enabled.Add(control);

        internal static void EndFrame()
        {
            pressed.Clear();
            enabled.Clear();
            allDisabled = false;
        }
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public sealed class Ped
    {
        // Set by the host when the player gets into or out of a vehicle.
        public Vehicle CurrentVehicle { get; set; }

        public bool IsInVehicle() => CurrentVehicle != null;
    }

    public sealed class Vehicle
    {
    }

    public sealed class Scaleform : IDisposable
    {
        private readonly List<string> buttons = new List<string>();
        private bool released;

        /// <summary>
        /// The name is ignored here; ScriptHookVDotNet asks the game for the named movie.
        /// </summary>
        public static Scaleform RequestMovie(string name) => new Scaleform();

        /// <summary>
        /// Other functions do nothing here, whereas ScriptHookVDotNet passes every call to the
        /// movie.
        /// </summary>
        public void CallFunction(string function, params object[] arguments)
        {
            if (function == "CLEAR_ALL") buttons.Clear();
            if (function == "SET_DATA_SLOT") buttons.Add("button " + string.Join(" ", arguments));
        }

        public void Render2D()
        {
            if (!released) buttons.ForEach(Screen.Draw);
        }

        public void Dispose() => released = true;
    }
}

namespace GTA.UI
{
    // The stand-in's screen: what the current frame drew, a line each.
    public static class Screen
    {
        private static readonly List<string> drawn = new List<string>();

        public static IReadOnlyList<string> Drawn => drawn;

        internal static void Draw(string line) => drawn.Add(line);

        internal static void Clear() => drawn.Clear();
    }
}

namespace GTA.Native
{
    /// <summary>
    /// These take the values 0 to 10 here; in ScriptHookVDotNet each is the game's native hash.
    /// </summary>
    public enum Hash : ulong
    {
        DRAW_RECT, SET_TEXT_FONT, SET_TEXT_SCALE, SET_TEXT_COLOUR, SET_TEXT_WRAP, SET_TEXT_CENTRE, SET_TEXT_OUTLINE,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT, ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, END_TEXT_COMMAND_DISPLAY_TEXT, SET_VEHICLE_RADIO_ENABLED
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Vehicle value) => new InputArgument(value);
    }

    public static class Function
    {
        // The text being composed between SET_TEXT_* and END_TEXT_COMMAND_DISPLAY_TEXT.
        private static object textScale, textColour, text;

        public static void Call(Hash hash, params InputArgument[] arguments) => Call<object>(hash, arguments);

        /// <summary>
        /// Unlisted hashes do nothing and give default(T), unlike ScriptHookVDotNet, which calls
        /// the native.
        /// </summary>
        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object[] a = arguments.Select(x => x.Value).ToArray();
            switch (hash)
            {
                case Hash.DRAW_RECT:
                    Screen.Draw(Invariant($"rect {a[0]:F3},{a[1]:F3} {a[2]:F3}x{a[3]:F3} {a[4]},{a[5]},{a[6]},{a[7]}"));
                    break;
                case Hash.SET_TEXT_SCALE: textScale = a[1]; break;
                case Hash.SET_TEXT_COLOUR: textColour = string.Join(",", a); break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME: text = a[0]; break;
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    Screen.Draw(Invariant($"text \"{text}\" {a[0]:F3},{a[1]:F3} {textScale:F2} {textColour}"));
                    break;
                case Hash.SET_VEHICLE_RADIO_ENABLED: Screen.Draw((bool)a[1] ? "radio on" : "radio off"); break;
                case (Hash)0x0499D7B09FC9B407: return (T)(object)("b_" + a[1]);  // the glyph of control a[1]
            }
            return default(T);
        }
    }
}
