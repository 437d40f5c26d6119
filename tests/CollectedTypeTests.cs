/*
 * Checks that CollectedType.CollectClasses finds classes carrying CollectMarkAttribute together
 * with the attribute's instance, and that given a base class it keeps only the subclasses.
 */
using System;
using System.Linq;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class CollectMarkAttribute : Attribute
	{
		public CollectMarkAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public abstract class CollectBase { }

	[CollectMark("a")]
	public class CollectA : CollectBase { }

	[CollectMark("b")]
	public class CollectB { }

	public class CollectC : CollectA { }

	public class CollectedTypeTests
	{
		[Fact]
		public void FindsClassesByAttributeAndBaseClass()
		{
			// CollectC is not found, since the attribute is not inherited.
			var all = CollectedType.CollectClasses(typeof(CollectMarkAttribute)).ToDictionary(c => c.Type, c => ((CollectMarkAttribute)c.Attribute).Name);
			Assert.Equal(2, all.Count);
			Assert.Equal("a", all[typeof(CollectA)]);
			Assert.Equal("b", all[typeof(CollectB)]);

			var derived = CollectedType.CollectClasses(typeof(CollectMarkAttribute), typeof(CollectBase)).ToArray();
			Assert.Equal(typeof(CollectA), Assert.Single(derived).Type);
		}
	}
}
