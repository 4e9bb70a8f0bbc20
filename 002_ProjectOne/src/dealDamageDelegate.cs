namespace ProjectOne
{
    /// <summary>
    /// Deferred effect of an action on one target, run by the acting battler's sprite when its
    /// animation hits; the argument is the acting battler.
    /// </summary>
    public delegate void dealDamageDelegate(Game_Battler user);
}
