// Stand-in for Script Hook V .NET (v2) and GTA V: native calls. The natives whose results the mod reads, or that
// change what it reads back, act on the world; every call is recorded with its arguments.
using System;
using System.Globalization;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        /// <summary>
        /// Members are numbered in sequence here, whereas the library's Hash values are the game's
        /// own 64-bit native hashes.
        /// </summary>
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME = 1, APPLY_PED_DAMAGE_PACK, ATTACH_ENTITY_TO_ENTITY, BEGIN_TEXT_COMMAND_THEFEED_POST,
        CLEAR_PED_BLOOD_DAMAGE, CLEAR_PED_TASKS_IMMEDIATELY, CLEAR_PLAYER_WANTED_LEVEL, DISPLAY_HUD, DISPLAY_RADAR, DO_SCREEN_FADE_IN,
        DO_SCREEN_FADE_OUT, DRAW_MARKER, DRAW_RECT, END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, END_TEXT_COMMAND_THEFEED_POST_TICKER,
        GET_ENTITY_COORDS, GET_PLAYER_GROUP, GIVE_PED_HELMET, IGNORE_NEXT_RESTART, IS_PLAYER_BEING_ARRESTED, PAUSE_DEATH_ARREST_RESTART,
        PLAY_MISSION_COMPLETE_AUDIO, PLAY_SOUND_FRONTEND, REMOVE_IPL, REMOVE_PED_FROM_GROUP, REMOVE_PED_HELMET, REQUEST_IPL,
        SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, SET_CLOCK_TIME, SET_CUTSCENE_PED_COMPONENT_VARIATION, SET_ENTITY_HEALTH,
        SET_FADE_OUT_AFTER_DEATH, SET_PED_AS_GROUP_LEADER, SET_PED_AS_GROUP_MEMBER, SET_PED_COMPONENT_VARIATION,
        SET_PED_DEFAULT_COMPONENT_VARIATION, SET_PED_HELMET_PROP_INDEX, SET_PED_INTO_VEHICLE, SET_PED_PROP_INDEX, SET_PED_TO_RAGDOLL,
        SET_PLAYER_CONTROL, SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, SET_TIME_SCALE, SET_VEHICLE_DOOR_OPEN, SET_VEHICLE_UNDRIVEABLE,
        START_SCREEN_EFFECT, TASK_COMBAT_HATED_TARGETS_AROUND_PED_TIMED, TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, _SET_CAM_EFFECT,
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(double value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Player value) => new InputArgument(value);

        public override string ToString()
        {
            switch (Value)
            {
                case null: return "null";
                case Player _: return "player";
                case string s: return "\"" + s + "\"";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Value.ToString();
            }
        }
    }

    public static class Function
    {
        static string feedText;

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Call<object>(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object[] a = arguments.Select(x => x.Value).ToArray();
            switch (hash)
            {
                case Hash.GET_ENTITY_COORDS:
                    return (T)(object)(a[0] is Entity e && e.Exists() ? e.Position : default(Vector3));
                case Hash.IS_PLAYER_BEING_ARRESTED:
                    return (T)(object)Game.Player.arrested;
                case Hash.GET_PLAYER_GROUP:
                    // Always 1 in this stub, where the game returns the player's own group handle.
                    return (T)(object)1;
                case Hash.SET_ENTITY_HEALTH:
                    ((Entity)a[0]).Health = (int)a[1];
                    break;
                case Hash.SET_PED_INTO_VEHICLE:
                    ((Ped)a[0]).SetIntoVehicle((Vehicle)a[1], (int)a[2]);
                    return default(T);
                case Hash.CLEAR_PLAYER_WANTED_LEVEL:
                    Game.Player.WantedLevel = 0;
                    break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    // Only the last substring added is kept, where the game joins every component
                    // added to a text command.
                    feedText = (string)a[0];
                    return default(T);
                case Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT:
                    ScriptHost.Current.Show("text message from " + a[4] + " (" + a[5] + "): " + feedText);
                    return default(T);
                case Hash.BEGIN_TEXT_COMMAND_THEFEED_POST:
                case Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER:
                    return default(T);
            }
            ScriptHost.Current.Called(hash, "native " + (Enum.IsDefined(typeof(Hash), hash) ? hash.ToString() : "0x" + ((ulong)hash).ToString("X16"))
                + "(" + string.Join(", ", arguments.Select(x => x.ToString())) + ")");
            // Natives not handled above change nothing and give default(T) (0, false or null),
            // where the game would run them.
            return default(T);
        }
    }
}
