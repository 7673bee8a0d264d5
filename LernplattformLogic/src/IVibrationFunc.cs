/*
 * Declares a device vibration for a Thema, with an optional duration.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic;
public interface IVibrationFunc
{
    void TriggerVibration(Thema thema, TimeSpan? duration = null);
}
