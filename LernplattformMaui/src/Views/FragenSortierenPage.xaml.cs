/*
 * Highlights a drop target's border while something is dragged over it, and accepts the drag as a
 * move.
 */
namespace Lernplattform.Maui.Views;


public partial class FragenSortierenPage : BasePage
{
	public FragenSortierenPage()
	{
        InitializeComponent();
        InitializeMuch();
    }
   

    private void DropGestureRecognizer_DragOver(object sender, DragEventArgs e)
    {
        SetDropDownColor((DropGestureRecognizer)sender, ColorExtension.GetColor("cloudWhiteSelected"));

        e.AcceptedOperation = DataPackageOperation.Move;
    }

    /// <summary>
    /// Every cast assumes the recognizer is attached directly to a Border; any other parent throws
    /// InvalidCastException.
    /// </summary>
    private void SetDropDownColor(DropGestureRecognizer sender, Color color)
    {
        ((Border)sender.Parent).StrokeThickness = 1.5;
        ((Border)sender.Parent).StrokeDashArray = [ 20, 2, 0 ];

        ((Border)sender.Parent).BackgroundColor = color;
        ((Border)sender.Parent).Stroke = color;
    }

}
