// Stand-in for OnlineMaps' enums: tile status, marker alignment, render target and tile provider.
public enum OnlineMapsTileStatus { none, loading, loaded, error }

public enum OnlineMapsAlign { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

public enum OnlineMapsTarget { texture, tileset }

public enum OnlineMapsProviderEnum { arcGis, google, mapQuest, nokia, openStreetMap, sputnik, virtualEarth, custom }
