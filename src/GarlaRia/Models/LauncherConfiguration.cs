/*
 * Declares an empty class that has no members or settings.
 */
namespace GarlaRia.Models
{
    public class LauncherConfiguration
    {
    }
}
