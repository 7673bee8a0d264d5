/*
 * Keeps a source list and an observable list of views built from it by ConvertFunction, one item
 * at a time. ShowList clears the views and starts a new cancellation token, then converts items in
 * order, optionally sorted, capped by max and paced by delay. Each converted view is appended to
 * ViewList. A later Clear or ShowList cancels the earlier run, so its pending results are dropped.
 * Count follows the source list's length through the SourceList setter and Add.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lernplattform.Maui
{
    public partial class ViewBindingList<TSource, TView> : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public ObservableCollection<TView> viewList = new ObservableCollection<TView>();

        public List<TSource> sourceList = new List<TSource>();

        public List<TSource> SourceList
        {
            get
            {
                return sourceList;
            }
            set
            {
                sourceList = value;
                // Count is reset to the new list's length here and changes otherwise only in Add.
                Count = value.Count;
            }
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        public int count = 0;

        public Func<TSource, Task<TView>>? ConvertFunction;
        private CancellationTokenSource? cancellationTokenSource;

        public async void ShowList(int delay = -1, int max = -1, Func<TSource, int>? orderByFunc = null)
        {
            Clear();
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            int counter = 0;
            IEnumerable<TSource> sourceEnumerable;
            if (orderByFunc != null) sourceEnumerable = SourceList.OrderBy(orderByFunc);
            else sourceEnumerable = SourceList.ToList();
            foreach (var source in sourceEnumerable)
            {
                if (token.IsCancellationRequested) break;
                // A max of -1 means no limit; for example, max 3 shows the first three items and
                // then stops.
                if (max != -1 && counter >= max) break;
                counter++;
                if (ConvertFunction != null)
                {
                    var view = await ConvertFunction(source);
                    // This is checked again after the await because Clear may have run in the
                    // meantime; the stale view is then discarded.
                    if (token.IsCancellationRequested) break;
                    ViewList.Add(view);
                }
                if (delay != -1) await Task.Delay(delay);
            }
        }
        public void Clear()
        {
            cancellationTokenSource?.Cancel();
            // A new collection replaces the old one instead of being emptied in place.
            ViewList = new();
        }


        public async void Add(TSource item, bool addToView = false)
        {
            SourceList.Add(item);
            Count++;
            if (ConvertFunction is null || !addToView) return;
            var view = await ConvertFunction(item);
            ViewList.Add(view);

        }
    }
}
