using quarefen.core;
using Xunit;

public class ModelTests : EngineTest
{
	public class Counter : Service
	{
		public int inits;
		protected override void DoInit() { inits++; }
	}

	[Fact]
	public void ServicesKeepOneInitializedInstancePerType()
	{
		var first = Services.GetService<Counter>();

		Assert.Same(first, Services.GetService<Counter>());
		Assert.Equal(1, first.inits);
	}
}
