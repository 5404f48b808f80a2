// Replacement for SlugBase, the character framework: reads the active mods' slugbase/*.json characters, answers their player colours and keeps per-save data.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;

namespace SlugBase
{
    public class SlugBaseCharacter
    {
        public class CustomColor { public string Name; public Color Story; }
        static readonly Dictionary<SlugcatStats.Name, SlugBaseCharacter> characters = new();

        public SlugcatStats.Name Name;
        public string DisplayName, Description, StartRoom;
        public List<CustomColor> CustomColors = new();

        public static bool TryGet(SlugcatStats.Name name, out SlugBaseCharacter character) => characters.TryGetValue(name, out character);

        /// <summary>What SlugBase does at mods-init: every character file of the active mods is read and registered.</summary>
        internal static void LoadAll()
        {
            foreach (var file in ModManager.ActiveMods.Select(m => Path.Combine(m.path, "slugbase")).Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.json")))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                var chara = new SlugBaseCharacter { Name = new SlugcatStats.Name(root.GetProperty("id").GetString(), true), DisplayName = root.GetProperty("name").GetString(), Description = root.GetProperty("description").GetString() };
                if (root.TryGetProperty("features", out var features))
                {
                    if (features.TryGetProperty("start_room", out var room)) chara.StartRoom = room.ValueKind == JsonValueKind.Array ? room[0].GetString() : room.GetString();
                    if (features.TryGetProperty("custom_colors", out var colors))
                        chara.CustomColors = colors.EnumerateArray().Select(c => new CustomColor { Name = c.GetProperty("name").GetString(), Story = RWCustom.Custom.hexToColor(c.GetProperty("story").GetString()) }).ToList();
                }
                characters[chara.Name] = chara;
            }
        }
    }
}

namespace SlugBase.DataTypes
{
    public class PlayerColor
    {
        public readonly string Name;
        public PlayerColor(string name) { Name = name; }

        /// <summary>The player's colour of this name: in Jolly Co-op's CUSTOM mode the colour chosen for that slot, else the character's story colour; null when the character has none.</summary>
        public Color? GetColor(PlayerGraphics pg)
        {
            if (!SlugBaseCharacter.TryGet(pg.player.SlugCatClass, out var chara)) return null;
            int slot = chara.CustomColors.FindIndex(c => c.Name == Name);
            if (slot < 0) return null;
            var chosen = PlayerGraphics.jollyColors?.ElementAtOrDefault(pg.player.playerState.playerNumber);
            if (RWCustom.Custom.rainWorld.options.jollyColorMode == Options.JollyColorMode.CUSTOM && chosen != null && slot < chosen.Length && chosen[slot].HasValue) return chosen[slot];
            return chara.CustomColors[slot].Story;
        }
    }
}

namespace SlugBase.SaveData
{
    public class SlugBaseSaveData
    {
        readonly Dictionary<string, object> data = new();
        public bool TryGet<T>(string key, out T value)
        {
            bool found = data.TryGetValue(key, out var v) && v is T;
            value = found ? (T)v : default;
            return found;
        }
        public void Set<T>(string key, T value) => data[key] = value;
    }

    public static class SaveDataExtension
    {
        static readonly ConditionalWeakTable<MiscWorldSaveData, SlugBaseSaveData> data = new();
        public static SlugBaseSaveData GetSlugBaseData(this MiscWorldSaveData save) => data.GetValue(save, _ => new SlugBaseSaveData());
    }
}
