/*
 * Subclasses NavigationPage; both constructors just defer to the base.
 */
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views;

public class BaseNavigationPage : NavigationPage
{
    public BaseNavigationPage()
    {
    }

    public BaseNavigationPage(Page root) : base(root)
    {
    }
}
