/*
 * Declares DrawContext's six values; Null is 0, so an unassigned field of this type reads Null.
 */
namespace ProjectOne
{
    public enum DrawContext { Null, Screen, Menu, Map, Present, RenderTarget }
}
