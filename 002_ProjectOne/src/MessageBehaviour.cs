/*
 * Ways a gameplay message moves or fades; the map's pop-up numbers use StayFade.
 */
namespace ProjectOne
{
    public enum MessageBehaviour { Stay, StayFade, StayFrom, StayParent, ExitTop, BalloonFollower, ThrowBounceLeft, ThrowBounceRight }
}
