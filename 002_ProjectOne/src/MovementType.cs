/*
 * Motion kinds for Moving_Sprite.moveType, which has Uniform as its only value.
 */
namespace ProjectOne
{
    public enum MovementType { Uniform }
}
