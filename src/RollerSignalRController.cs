/*
 * Base class for this module's controllers, taking localized text from RollerResource.
 */
using Zalvotia.Ics.Roller.Localization;
using Volo.Abp.AspNetCore.Mvc;

namespace Zalvotia.Ics.Roller;

public abstract class RollerSignalRController : AbpController
{
    protected RollerSignalRController()
    {
        LocalizationResource = typeof(RollerResource);
    }
}
