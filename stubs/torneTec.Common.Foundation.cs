// Stand-in for the outside library torneTec.Common.Foundation (basic types, functors, forest
// interfaces). Not the library itself: only the members that the plug-in, the example and the
// tests use, written from their calls.
using System.Collections.Generic;

namespace torneTec.Common.Foundation.FundamentalTypes
{
	public class Pair<T1, T2>
	{
		public Pair(T1 first, T2 second) { First = first; Second = second; }
		public T1 First { get; private set; }
		public T2 Second { get; private set; }
	}

	public class Quadruple<T1, T2, T3, T4>
	{
		public Quadruple(T1 first, T2 second, T3 third, T4 fourth) { First = first; Second = second; Third = third; Fourth = fourth; }
		public T1 First { get; private set; }
		public T2 Second { get; private set; }
		public T3 Third { get; private set; }
		public T4 Fourth { get; private set; }
	}

	/// <summary>A three-state flag; an unset value is Undefined.</summary>
	public enum Bool3 { Undefined = 0, False, True }
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	public delegate TResult Functor<T, TResult>(T arg);
	public delegate void VoidFunctor<T>(T arg);
	public delegate void VoidFunctor<T1, T2>(T1 arg1, T2 arg2);

	public interface IFunction<T, TResult>
	{
		TResult Invoke(T arg);
	}

	public class ForestChangedEventArgs<T> : System.EventArgs
	{
	}

	public interface IForest<T>
	{
		IEnumerable<T> TopNodes { get; }
		IEnumerable<T> Children(T t);
		event VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> Changed;
	}
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.ValueType
{
	/// <summary>Describes the value type of a data accessor.</summary>
	public interface IType
	{
	}
}
