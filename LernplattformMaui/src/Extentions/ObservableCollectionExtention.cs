/*
 * Sets one property on an item held in an ObservableCollection and reports any exception through
 * Context.ReportException instead of throwing it. The property is found by reflection from the
 * member named in a lambda. One overload finds the item by index. The other first checks that the
 * given item is in the collection. Both return silently when the lambda, the property or the item
 * does not fit.
 */
using static Lernplattform.Core.Helper;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Lernplattform.Maui.Extentions;
public static class ObservableCollectionExtention
{
    public static async Task RefreshItemProperty<T, TValue>(this ObservableCollection<T> collection, int index, Expression<Func<T, TValue>> propertyExpression, TValue value)
    {
        try
        {
            // Only the last member's name is looked up, and it is looked up on T itself. So x =>
            // x.Owner.Name sets T's own Name property, or does nothing if T has none.
            if (propertyExpression.Body is not MemberExpression memberExpression) return;
            var propertyInfo = typeof(T).GetProperty(memberExpression.Member.Name);
            if (propertyInfo == null) return;
            if (index < 0 || index >= collection.Count)
            {
                return;
            }
            T item = collection[index];
            propertyInfo.SetValue(item, value);

            await Task.Delay(20);
        }
        catch (Exception ex)
        {
            await Context.ReportException(ex);
        }
    }
    public static async Task RefreshItemProperty<T, TValue>(this ObservableCollection<T> collection, T collectionItem, Expression<Func<T, TValue>> propertyExpression, TValue value)
    {
        try
        {
            if (propertyExpression.Body is not MemberExpression memberExpression) return;
            var propertyInfo = typeof(T).GetProperty(memberExpression.Member.Name);
            if (propertyInfo == null) return;
            if (collection.IndexOf(collectionItem) == -1)
            {
                return;
            }
            propertyInfo.SetValue(collectionItem, value);

            await Task.Delay(20);
        }
        catch (Exception ex)
        {
            await Context.ReportException(ex);
        }
    }
}
