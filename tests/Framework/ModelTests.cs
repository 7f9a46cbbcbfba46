/*
 * Tests of the model layer: views bound to a model, ListModel's events and the Services registry.
 * Each nested class only counts or records the hooks it receives. The tests can then check how
 * often, and in what order, the framework calls them.
 */
using System.Collections.Generic;
using quarefen.core;
using UnityEngine;
using Xunit;

public class ModelTests : EngineTest
{
	public class Counter : Service
	{
		public int inits;
		protected override void DoInit() { inits++; }
	}

	public class Item : Model { public int value; }

	public class Items : ListModel<Item> { }

	public class ItemView : ModelBehaviour<Item>
	{
		public int updates;
		protected override void OnModelUpdated() { updates++; }
	}

	public enum Phase { Shown }

	public class ItemMachine : ModelStateMachine<Phase, Item>
	{
		public int updates;
		protected override void OnModelUpdated() { updates++; }
	}

	public class ItemsView : ListModelBehaviour<Items, Item>
	{
		public readonly List<Item> added = new List<Item>();
		protected override void OnElementAdded(Item model) { added.Add(model); }
		protected override void OnElementRemoved(Item model) { }
		protected override void OnListDestroyed() { }
		protected override void OnListCleared() { }
	}

	[Fact]
	public void BoundViewsHearTheModelsGeneralUpdate()
	{
		var item = new Item();
		var view = new GameObject("view").AddComponent<ItemView>();
		var machine = new GameObject("machine").AddComponent<ItemMachine>();
		view.Model = item;
		machine.Model = item;

		// One general update reaches both kinds of bound view, and each gets exactly one
		// OnModelUpdated.
		item.TriggerUpdate();

		Assert.Equal(1, view.updates);
		Assert.Equal(1, machine.updates);
	}

	[Fact]
	public void ListModelAnnouncesElementsOnceTheyAreInTheList()
	{
		var items = new Items();
		var first = new Item { value = 1 };
		items.Add(first);
		var seen = new List<int>();
		int updates = 0;
		// The handlers are attached after the first item is added, so only the three later changes
		// are recorded. OnElementChanged passes an index, and OnElementAdded passes the item.
		items.OnElementChanged += i => seen.Add(items[i].value);
		items.OnElementAdded += item => seen.Add(items.IndexOf(item));
		items.OnUpdated += () => updates++;

		items[0] = new Item { value = 2 };
		items.Insert(1, new Item { value = 3 });
		items.Insert(0, new Item { value = 4 });

		// Trace: replacing index 0 reports the new value 2. Insert at 1 reports IndexOf 1, and
		// insert at 0 reports 0, so an added element is already in the list when announced. The
		// three changes raise OnUpdated twice.
		Assert.Equal(new[] { 2, 1, 0 }, seen);
		Assert.Equal(2, updates);
	}

	[Fact]
	public void ADestroyedListViewNoLongerHearsItsList()
	{
		var items = new Items();
		var view = new GameObject("view").AddComponent<ItemsView>();
		view.ListModel = items;
		// Destroy only takes effect at the Step. After that the view must have unsubscribed, so
		// the later Add reaches nothing.
		Object.Destroy(view.gameObject);
		Engine.Step();

		items.Add(new Item());

		Assert.Empty(view.added);
	}

	[Fact]
	public void ServicesKeepOneInitializedInstancePerType()
	{
		// The first GetService creates and initialises the Counter. The second returns the same
		// instance without another DoInit.
		var first = Services.GetService<Counter>();

		Assert.Same(first, Services.GetService<Counter>());
		Assert.Equal(1, first.inits);
	}
}
