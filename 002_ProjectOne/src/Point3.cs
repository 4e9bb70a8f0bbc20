/*
 * A struct with no members, so it holds no data.
 */
namespace ProjectOne
{
    public struct Point3 { }
}
