namespace ProjectOne
{
    /// <summary>
    /// The phone edition's activity: Activity1 with push requests registered once the game has
    /// started (Activity1.start_game checks for this type).
    /// </summary>
    public class PhoneActivity : Activity1
    {
    }
}
