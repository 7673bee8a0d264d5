/*
 * Defines a news view model that adds no state and has an empty constructor.
 */
namespace Lernplattform.Maui.Views;

public class NewsViewModel : BaseViewModel
{

    public NewsViewModel()
    {

    }
}
