namespace ProjectOne
{
    public struct Point3 { public int X, Y, Z; }
}
