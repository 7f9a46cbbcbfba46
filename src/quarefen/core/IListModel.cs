using System;
using System.Collections.Generic;

namespace quarefen.core
{
	/// <summary>
	/// An observable list: listeners hear of each element added or removed and of a clear.
	/// </summary>
	public interface IListModel<T> : IList<T>, IModel
	{
		event Action<T> OnElementAdded;

		event Action<T> OnElementRemoved;

		event Action OnClear;
	}
}
