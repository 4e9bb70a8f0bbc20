/*
 * Moving_Sprite places an Absolute sprite on the screen and a Relative one from its parent
 * battler.
 */
namespace ProjectOne
{
    public enum PositionType { Absolute, Relative }
}
