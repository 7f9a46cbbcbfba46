using System.Collections.Generic;
using quarefen.core;
using quarefen.core.remote;
using Xunit;

public class ModelTests : EngineTest
{
	public class Names : ListModel<string> { }

	public class TuningModel : RemoteModel
	{
		public int lives = 3;
	}

	public class Counter : Service
	{
		public int inits;
		protected override void DoInit() { inits++; }
	}

	[Fact]
	public void ListModelReportsAddsRemovesAndClears()
	{
		var names = new Names();
		var events = new List<string>();
		names.OnElementAdded += n => events.Add("+" + n);
		names.OnElementRemoved += n => events.Add("-" + n);
		names.OnClear += () => events.Add("clear");

		names.Add("a");
		names.Add("b");
		names.Remove("a");
		names.Remove("zz");
		names.Clear();

		Assert.Equal(new[] { "+a", "+b", "-a", "clear" }, events);
	}

	[Fact]
	public void RemoteModelWithoutRemoteValuesKeepsItsDefaultsAndIsShared()
	{
		var model = RemoteModels.GetRemoteModel<TuningModel>();

		Assert.Equal(3, model.lives);
		Assert.Same(model, RemoteModels.GetRemoteModel<TuningModel>());
	}

	[Fact]
	public void ServicesKeepOneInitializedInstancePerType()
	{
		var first = Services.GetService<Counter>();

		Assert.Same(first, Services.GetService<Counter>());
		Assert.Equal(1, first.inits);
	}
}
