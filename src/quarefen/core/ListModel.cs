/*
 * Observable list model: reads go straight to the wrapped List<T>, while each mutator changes the
 * list and then raises events, mostly Model's update via TriggerUpdate followed by per-item added
 * or removed events. Clear raises only OnClear, and replacing an element by index raises only
 * OnElementChanged with that index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace quarefen.core
{
	[Serializable]
	public abstract class ListModel<T> : Model, IListModel<T>
	{
		[SerializeField]
		List<T> items;

		public ListModel()
		{
			items = new List<T>();
		}

		public ListModel(List<T> list)
		{
			// Copies the given list, so later changes to the caller's list do not reach this
			// model.
			items = new List<T>(list);
		}

		public int Count => items.Count;

		public bool IsReadOnly => false;

		public T this[int index]
		{
			get => items[index];
			set
			{
				items[index] = value;
				OnElementChanged?.Invoke(index);
			}
		}

		public event Action<T> OnElementRemoved;
		public event Action<T> OnElementAdded;
		public event Action OnClear;
		public event Action<int> OnElementChanged;

		public virtual void Add(T item)
		{
			items.Add(item);
			TriggerUpdate();
			OnElementAdded?.Invoke(item);
		}
		public virtual void AddRange(IEnumerable<T> collection)
		{
			items.AddRange(collection);
			TriggerUpdate();
			// collection is enumerated twice, once by AddRange and once for the events, so it must
			// yield the same items both times.
			if (OnElementAdded != null)
				foreach (var item in collection)
					OnElementAdded(item);
		}

		public virtual void Clear()
		{
			items.Clear();
			OnClear?.Invoke();
		}

		public virtual bool Remove(T item)
		{
			if (items.Remove(item))
			{
				TriggerUpdate();
				OnElementRemoved?.Invoke(item);
				return true;
			}
			return false;
		}

		public virtual int RemoveAll(Predicate<T> match)
		{
			// The events fire per match from inside the predicate, before RemoveAll compacts
			// items, so handlers run while the list is mid-removal and TriggerUpdate fires once
			// per removed item.
			return items.RemoveAll(item =>
			{
				if (match(item))
				{
					TriggerUpdate();
					OnElementRemoved?.Invoke(item);
					return true;
				}
				return false;
			});
		}

		public virtual void RemoveAt(int index)
		{
			try
			{
				// Reading the item first lets the event pass it on; a bad index throws here before
				// anything changes.
				T item = items[index];
				items.RemoveAt(index);
				TriggerUpdate();
				OnElementRemoved?.Invoke(item);
			}
			catch (Exception e)
			{
				throw e;
			}
		}


		public virtual void RemoveRange(int index, int count)
		{
			try
			{
				List<T> removedItems = new List<T>();
				// Removed items are gathered first so each can be reported; an invalid range
				// throws before items changes.
				for (int i = index; i < index + count; ++i)
				{
					removedItems.Add(items[i]);
				}

				items.RemoveRange(index, count);
				TriggerUpdate();
				foreach (var item in removedItems)
					OnElementRemoved?.Invoke(item);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		#region List interface
		public virtual void ForEach(Action<T> action)
		{
			items.ForEach(action);
		}

		public virtual List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
		{
			return items.ConvertAll(converter);
		}

		public virtual T Find(Predicate<T> match)
		{
			return items.Find(match);
		}

		public virtual bool Exists(Predicate<T> match)
		{
			return items.Exists(match);
		}

		public virtual int FindIndex(Predicate<T> match)
		{
			return items.FindIndex(match);
		}

		public virtual List<T> FindAll(Predicate<T> match)
		{
			return items.FindAll(match);
		}

		public virtual void Sort()
		{
			// Sorting raises only the general update, with no per-item events.
			items.Sort();
			TriggerUpdate();
		}

		public virtual void Sort(Comparison<T> comparison)
		{
			items.Sort(comparison);
			TriggerUpdate();
		}

		public virtual void Sort(System.Collections.Generic.IComparer<T> comparer)
		{
			items.Sort(comparer);
			TriggerUpdate();
		}

		public virtual void Sort(int index, int count, System.Collections.Generic.IComparer<T> comparer)
		{
			items.Sort(index, count, comparer);
			TriggerUpdate();
		}

		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			items.Insert(index, item);
			TriggerUpdate();
			OnElementAdded?.Invoke(item);
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
		#endregion

		public static implicit operator bool(ListModel<T> listModel)
		{
			// True for any non-null instance, so a model can be tested as if (list).
			return !(listModel == null);
		}
	}
}
