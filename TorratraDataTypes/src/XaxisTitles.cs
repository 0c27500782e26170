/*
 * Two x-axis choices: Pixels (0, the default) and Wavenumbers (1).
 */
namespace Torratra.DataTypes
{
    public enum XaxisTitles
    {
        Pixels,
        Wavenumbers
    }
}
