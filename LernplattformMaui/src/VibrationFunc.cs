/*
 * Vibrates only when the thema's VibrationOnIncorrectAnswer setting is on. The method is async
 * void, so callers cannot await it or catch its exceptions.
 */
using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Maui;

public class VibrationFunc : BasisFunc, IVibrationFunc
{
    public async void TriggerVibration(Thema thema, TimeSpan? duration = null)
    {
        var isOn = await Service<ISettingsFunc>().GetSetting(x => x.VibrationOnIncorrectAnswer, thema);
        if (!isOn) return;

        // Without an explicit duration, VibrationTime is read as milliseconds; for example, 250
        // gives 0.25 seconds.
        if (!duration.HasValue) duration = TimeSpan.FromMilliseconds(Helper.Context.GetApplicationInfo(x => x.VibrationTime));
        if (duration.HasValue)
        {
            Microsoft.Maui.Devices.Vibration.Default.Vibrate(duration.Value);
        }
    }
}
