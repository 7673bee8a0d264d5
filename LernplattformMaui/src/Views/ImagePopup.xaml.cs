using CommunityToolkit.Mvvm.Input;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;

namespace Lernplattform.Maui.Views;

public partial class ImagePopup : BasePopup
{
    public ImagePopup()
	{
		this.InitializeComponent();
	}

    #region Zoom / Pan Functionality

    const double MIN_SCALE = 1.0;
    const double MAX_SCALE = 4.0;
    const double OVERSHOOT = 0.15;
    double StartX, StartY, StartScale;
    int pinchDirection;
    /// <summary>
    /// Allows only one gesture at a time: a pinch blocks pans and taps until it ends, and a pan
    /// blocks pinches and taps.
    /// </summary>
    int _lock = 0; // 0 = lock opened, 1 = pinch locked, 2 = pan locked

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (_lock != 0)
            return;

        // A tap toggles between fully zoomed out, with the translation reset, and MAX_SCALE around
        // the centre.
        if (this.Scale > MIN_SCALE)
        {
            await this.ScaleTo(MIN_SCALE, 250, Easing.CubicInOut);
            await this.TranslateTo(0, 0, 250, Easing.CubicInOut);
        }
        else
        {
            this.AnchorX = this.AnchorY = 0.25;

            this.AnchorX = this.AnchorY = 0.5;
            await this.ScaleTo(MAX_SCALE, 250, Easing.CubicInOut);
        }
    }

    private async void PinchGestureRecognizer_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (_lock != 0 && _lock != 1)
            return;

        // limiting the scale between overshoot of min and max
        var limitedScale = Math.Clamp(this.Scale + ((e.Scale - 1) * StartScale), MIN_SCALE, (MAX_SCALE * (1 + OVERSHOOT)));

        switch (e.Status)
        {
            case GestureStatus.Started:
                // Store the current scale factor applied to the wrapped user interface element,
                // and zero the components for the center point of the translate transform.
                _lock = 1;
                // The direction is taken from the first Running update; after that the scale only
                // moves further in that direction, so releasing the pinch slightly does not make
                // it jitter back.
                pinchDirection = 0;
                StartScale = this.Scale;
                // Scales around the point between the fingers for this gesture.
                this.AnchorX = e.ScaleOrigin.X;
                this.AnchorY = e.ScaleOrigin.Y;
                break;
            case GestureStatus.Running:
                // check limits
                if (pinchDirection == 0) // init direction
                {
                    if (this.Scale > limitedScale)
                        pinchDirection = -1;
                    else if (this.Scale < limitedScale)
                        pinchDirection = 1;

                    // setting first direction
                    this.Scale = limitedScale;
                }
                else // block direction change at limits
                {
                    if ((limitedScale > this.Scale) && (pinchDirection == 1)) // zoom in blockade
                    {
                        this.Scale = limitedScale;
                    }

                    if ((limitedScale < this.Scale) && (pinchDirection == -1)) // zoom out blockade
                    {
                        this.Scale = limitedScale;
                    }
                }   
                break;

            case GestureStatus.Completed:
                // Returns an overshoot to the allowed range before gestures are unlocked again.
                if (this.Scale > MAX_SCALE)
                    await this.ScaleTo(MAX_SCALE, 250, Easing.SpringOut);
                else if (this.Scale < MIN_SCALE)
                    await this.ScaleTo(MIN_SCALE, 250, Easing.SpringOut);

                _lock = 0;
                break;
            case GestureStatus.Canceled:
                _lock = 0;
                break;
        }
    }

    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        if (_lock != 0 && _lock != 2)
            return;

        switch (e.StatusType)
        {
            case GestureStatus.Started:
                // Calculate initial element translations
                _lock = 2;
                // Converts the anchor into a pixel offset, e.g. an AnchorX of 0.25 on a width of
                // 400 gives 300, so the drag distance can be added to it in pixels.
                StartX = (1 - this.AnchorX) * this.Width;
                StartY = (1 - this.AnchorY) * this.Height;
                break;

            case GestureStatus.Running:
                // limiting anchor position
                // WARNING: This is not fool proof, as changing AnchorX and AnchorY also moves the elements center
                // a fix for this would be adjusting the elements transition.
                this.AnchorX = Math.Clamp(1 - ((StartX + e.TotalX) / this.Width), 0, 1);
                this.AnchorY = Math.Clamp(1 - ((StartY + e.TotalY) / this.Height), 0, 1);
                break;

            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                _lock = 0;
                break;
        }
    }

    #endregion
}
