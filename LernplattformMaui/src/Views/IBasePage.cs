/*
 * Contract for a page that tracks whether it has appeared, exposes its dispatcher and takes a view
 * model as its binding context.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;

namespace Lernplattform.Maui.Views
{
    public interface IBasePage
    {
        public bool Appeared { get; set; }
        public new IDispatcher GetDispatcher();

        public void SetBindingContext(IBaseViewModel viewModel);
    }
}
