/*
 * Plain data types for custom maps. MapItem describes a browsable map entry and can load its
 * preview image. CustomMapData and its [Serializable] children hold players, ground tiles and
 * trees, placed objects, bot waypoints, creep camps and publish metadata. List fields start as
 * empty lists, so a freshly built instance has no null collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assemblies.Common
{
    public class MapItem
    {
        public string SceneName;
        public string Title;
        public string Description;
        public ulong PublishedIdentifier;
        public string CustomIdentifier;
        public int NumberOfPlayers;
        public string MapType;
        public Sprite PreviewSprite;
        public string PreviewUrl;
        /// <summary>
        /// Defaults to -1, a value no zero-based slot index takes; PublishedMetadata carries the
        /// same field with the same default.
        /// </summary>
        public int LockedActivePlayerSlotIndex = -1;
        public int Version = 1;

        /// <summary>
        /// Coroutine that hands the preview to fetchAction. It does so at once if PreviewSprite is
        /// set, passes null if there is no URL, and otherwise waits until WWW has downloaded
        /// PreviewUrl. The downloaded sprite is not stored in PreviewSprite, so each run downloads
        /// again; its pivot (0, 0) is the bottom-left corner.
        /// </summary>
        public System.Collections.IEnumerator GetSprite(Action<Sprite> fetchAction)
        {
            if (PreviewSprite != null)
            {
                fetchAction.Invoke(PreviewSprite);
            }
            else if (string.IsNullOrEmpty(PreviewUrl))
            {
                fetchAction.Invoke(null);
            }
            else
            {
                var www = new WWW(PreviewUrl);

                yield return www;

                fetchAction.Invoke(Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0)));
            }
        }
    }

    [Serializable]
    public class CustomMapData
    {
        /// <summary>
        /// Delegates to GroundData, so the default 40 by 40 map gives 1.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                return GroundData.AspectRatio;
            }
        }

        public List<PlayerData> PlayerData = new List<PlayerData>();
        public GroundData GroundData = new GroundData();
        public List<PlaceableData> PlaceableData = new List<PlaceableData>();
        public List<MapWaypoint> BotWaypoints = new List<MapWaypoint>();
        public List<CreepCampData> CreepCamps = new List<CreepCampData>();
        public PublishedMetadata PublishedMetadata = new PublishedMetadata();
    }

    [Serializable]
    public class GroundData
    {
        public string Environment;

        public int Columns = 40;

        public int Rows = 40;

        public List<TileData> Tiles = new List<TileData>();

        public List<TreeData> Trees = new List<TreeData>();

        public float AspectRatio
        {
            get
            {
                // Width over height: 60 columns by 40 rows gives 1.5, and the float cast keeps
                // that from truncating to 1. Rows of zero or less returns 1 instead of dividing by
                // zero.
                return Rows > 0 ? (float)Columns / Rows : 1f;
            }
        }
    }

    [Serializable]
    public class TileData
    {
        public int Index;

        public short Type;

        public bool Decoration;
    }

    [Serializable]
    public class TreeData
    {
        public Vector2 Position;

        public short Type;
    }

    [Serializable]
    public class PlaceableData
    {
        public string Identifier;
        public Vector2 Position;
        public Enums.Direction Direction;
        public string State;
    }

    [Serializable]
    public class PlayerData
    {
        public SkirmishPlacement SkirmishPlacement;
        public string Color;
        public Enums.Race Race;
        public bool Active;
        public string PlayerName;
        public List<UnitData> Units = new List<UnitData>();
        public List<BuildingData> Buildings = new List<BuildingData>();
    }

    [Serializable]
    public class UnitData
    {
        public PlaceableData PlaceableData;
        public List<string> ItemContainer = new List<string>();
    }

    [Serializable]
    public class BuildingData
    {
        public PlaceableData PlaceableData;
        public int Resources;
        public List<ShopItemData> ShopItems = new List<ShopItemData>();
    }

    [Serializable]
    public class ShopItemData
    {
        public string Identifier;
        public int Cooldown;
    }

    [Serializable]
    public class MapWaypoint
    {
        public Vector2 Position;
        public List<int> Connections = new List<int>();
    }

    [Serializable]
    public class CreepCampData
    {
        public Vector2 Position;

        public float Distance;

        public List<string> Spawns = new List<string>();

        public List<string> DropItems = new List<string>();

        public string PlayerObjectName;

        public int RandomDropItemCount;

        public List<string> RandomDropItems = new List<string>();

        public int RespawnInterval;

        public Enums.Direction Direction;

        public CampSpawnerFormation Formation;
    }

    [Serializable]
    public class PublishedMetadata
    {
        public string Identifier
        {
            get
            {
                // A nonzero PublishedIdentifier wins and is written in decimal, so 123 becomes
                // "123". Only when it is 0 does CustomIdentifier, which may be null, serve as the
                // identity.
                return PublishedIdentifier > 0 ? PublishedIdentifier + string.Empty : CustomIdentifier;
            }
        }

        public ulong PublishedIdentifier;
        public string CustomIdentifier;
        public string Name;
        public string Description;
        public string ContentFolderName;
        public int NumberOfPlayers;
        public string MapType;
        public int LockedActivePlayerSlotIndex = -1;
    }

    [Serializable]
    public class SkirmishPlacement
    {
        public Vector2 Player;
        public Vector2 Peasants;
        public Vector2 Squad;
        public List<int> Team = new List<int>();
    }

    public enum CampSpawnerFormation
    {
        Square,
        Circle,
        Random
    }
}
