namespace ProjectOne
{
    /// <summary>
    /// Terrain of a world-map tile, as its autotile kind (tile_id - 2048) / 48. The world ground
    /// tiles are the A2 sheet, whose kinds start at 16.
    /// </summary>
    public enum TileBehaviour
    {
        Road = 16, Grass, Forest1, GrassHill, Mountain1, Swamp, SwampHill, Cliff, Dungeon
    }
}
