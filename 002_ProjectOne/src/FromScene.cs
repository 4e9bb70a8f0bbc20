/*
 * Declares FromScene's five values; NotSet is 0, so an unassigned field of this type reads NotSet.
 */
namespace ProjectOne
{
    public enum FromScene { NotSet, Title, Map, Pause, Event }
}
