/*
 * Empty type used only as the key of a localization resource.
 */
namespace Zalvotia.Ics.Roller.Localization;

public class RollerResource
{
}
