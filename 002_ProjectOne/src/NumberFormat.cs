/*
 * Three ways to format a number: normal, integer and milliseconds.
 */
namespace ProjectOne
{
    public enum NumberFormat { normal, integer, milliseconds }
}
