namespace ProjectOne
{
    /// <summary>
    /// Which unit a battler belongs to; Party is 0, which Game_BattleAction tests for.
    /// </summary>
    public enum Unit_Type
    {
        Party,
        Troop
    }
}
