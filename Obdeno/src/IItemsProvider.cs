/*
 * Generic paged item source. Load takes a page size and page number and returns no items, so items
 * reach callers through the loaded, added, removed and disposed events; ItemsReloaded carries no
 * item list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obdeno
{
    public interface IItemsProvider<T>
    {
        event EventHandler<IEnumerable<T>> ItemsLoaded;
		event EventHandler<IEnumerable<T>> ItemsAdded;
		event EventHandler<IEnumerable<T>> ItemsRemoved;
		event EventHandler ItemsReloaded;
		event EventHandler<IEnumerable<T>> ItemsDisposed;
        Task Load(int pageSize, int pageNumber);
    }
}
