/*
 * Three exception types that record view and view-model type names in Data. One takes Type
 * arguments at runtime, while the generic ones take them as type parameters.
 */
using System;

namespace Lernplattform.Core
{
    public class NavigationException : Exception
    {
        public NavigationException(Type? viewType = null, Type? viewModel = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            // When no type is given, the null-conditional stores null under the key.
            Data.Add("ViewType", viewType?.Name);
            Data.Add("ViewModelType", viewModel?.Name);
        }
    }
    public class NavigationException<TView> : Exception
    {
        public NavigationException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            // Name gives only the short type name, without namespace.
            Data.Add("ViewType", typeof(TView).Name);
        }
    }
    public class NavigationException<TView, TViewModel> : Exception
    {
        public NavigationException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            Data.Add("ViewType", typeof(TView).Name);
            Data.Add("ViewModelType", typeof(TViewModel).Name);
        }
    }
}
