/*
 * Scene kinds reported through scene_type: options says Menu, the shop says Shop.
 */
namespace ProjectOne
{
    public enum Scene_Type { Map, Menu, Battle, Shop }
}
