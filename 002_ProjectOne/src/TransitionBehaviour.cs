/*
 * Names no transition, the four sides and the four corners.
 */
namespace ProjectOne
{
    public enum TransitionBehaviour { none, left, right, top, bottom, topleft, topright, bottomleft, bottomright }
}
