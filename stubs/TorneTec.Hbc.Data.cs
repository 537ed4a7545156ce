// Stand-in for the host data kernel TorneTec.Hbc.Data (layers, stored properties and relations,
// entity types, plug-in loading, the helper accessors). Not the host itself: a plain in-memory
// replacement with only the members that the plug-in, the example and the tests use, each doing
// its work for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.ValueType;
using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Generator;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Management;

namespace TorneTec.Hbc.Data
{
	public interface IObjectBase
	{
	}

	public interface IResult
	{
		bool Succeeded { get; }
	}

	public interface IDataAccessor<T>
	{
		T GetValue(IObjectBase t);
		IResult SetValue(IObjectBase t, T v);
	}

	public interface IGenerator<T>
	{
		T Generate(params object[] args);
		IEnumerable<T> GenerateMultiple1(int n, IList args);
	}

	public interface IRelationAccessor : IForest<IObjectBase>
	{
		IRelationAccessor InverseRelation { get; }
		IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower);
		IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower);
		IResult CanAdd(IEnumerable<IObjectBase> eN);
		IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent);
		IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent);
		IResult CanRemove(IEnumerable<IObjectBase> eN);
		IResult RemoveRange(IObjectBase parent, long first, long count);
		IResult CanRemoveRange(IObjectBase parent, long first, long count);
		IResult Set(IObjectBase parent, IEnumerable<IObjectBase> children);
		IResult CanSet(IObjectBase parent, IEnumerable<IObjectBase> children);
		IResult CanClear(IObjectBase parent);

		IResult Add(IObjectBase obj, IObjectBase parent, IObjectBase follower) { return Add(new List<IObjectBase> { obj }, parent, follower); }
		IResult CanAdd(IObjectBase obj, IObjectBase parent, IObjectBase follower) { return CanAdd(new List<IObjectBase> { obj }, parent, follower); }
		IResult CanAdd(IObjectBase obj) { return CanAdd(new List<IObjectBase> { obj }); }
		IResult Remove(IObjectBase obj, IObjectBase parent) { return Remove(new List<IObjectBase> { obj }, parent); }
		IResult CanRemove(IObjectBase obj, IObjectBase parent) { return CanRemove(new List<IObjectBase> { obj }, parent); }
		IResult CanRemove(IObjectBase obj) { return CanRemove(new List<IObjectBase> { obj }); }
	}

	public interface IAccessorAccess
	{
		IDataAccessor<T> GetDataAccessor<T>(string name);
		IRelationAccessor GetRelationAccessor(string name, params object[] args);
		IGenerator<T> GetGenerator<T>(string name);
		IGenerator<T> GetGenerator1<T>(string name, IList args);
	}

	/// <summary>A handle: entries by type (default entries) and by name.</summary>
	public class Container
	{
		readonly List<object> entries = new List<object>();
		readonly Dictionary<string, object> named = new Dictionary<string, object>();

		readonly string name;

		public Container(string name, string description)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>Puts a default entry in (name null) or replaces the entry of that name.</summary>
		public void Add(object value, string name = null)
		{
			if (name == null)
				entries.Add(value);
			else
				named[name] = value;
		}

		public T Get<T>() where T : class
		{
			return entries.OfType<T>().FirstOrDefault();
		}

		public T Get<T>(string name) where T : class
		{
			object value;
			return named.TryGetValue(name, out value) ? value as T : null;
		}
	}

	/// <summary>One data layer; the kernel has no base layer.</summary>
	public class Access
	{
		public Access(string name, Access baseAccess)
		{
			Name = name;
			BaseAccess = baseAccess;
			DataAspect = new DataAspect(this);
		}

		public string Name { get; private set; }
		public Access BaseAccess { get; private set; }
		public DataAspect DataAspect { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// What a layer stores and offers: stored properties, relations and entity types, and the
	/// providers of the plug-ins loaded into it. Lookups fall back to the layer below.
	/// </summary>
	public class DataAspect : IAccessorAccess
	{
		readonly Access access;
		readonly Dictionary<Tuple<string, Type>, object> provided = new Dictionary<Tuple<string, Type>, object>();
		readonly Dictionary<Tuple<string, Type>, IStoredProperty> properties = new Dictionary<Tuple<string, Type>, IStoredProperty>();
		readonly Dictionary<string, StoredRelation> relations = new Dictionary<string, StoredRelation>();
		readonly HashSet<string> entityTypes = new HashSet<string>();
		readonly Dictionary<string, Func<IList, IRelationAccessor>> relationProviders = new Dictionary<string, Func<IList, IRelationAccessor>>();
		readonly Dictionary<string, Func<IList, object>> generatorProviders = new Dictionary<string, Func<IList, object>>();

		internal DataAspect(Access access)
		{
			this.access = access;
		}

		Access Base { get { return access.BaseAccess; } }

		public IDataAccessor<T> DeclareProperty<T>(string name)
		{
			var property = new StoredProperty<T>();
			properties[Tuple.Create(name, typeof(T))] = property;
			return property;
		}

		public IRelationAccessor DeclareRelation(string name)
		{
			var relation = new StoredRelation();
			relations[name] = relation;
			return relation;
		}

		public void DeclareEntityType(string name)
		{
			entityTypes.Add(name);
		}

		/// <summary>
		/// Loads a plug-in into this layer: constructs the named property sets in that order,
		/// registering each one's accessors right after it is constructed, then registers every
		/// relation-accessor and generator provider of the assembly by name.
		/// </summary>
		public void Load(Assembly assembly, params string[] propertySets)
		{
			IInitializationInfo info = new InitializationInfo(access, Base);
			Type[] types = assembly.GetTypes();
			foreach (string name in propertySets)
			{
				Type type = types.Single(t => t.GetCustomAttributes<PropertySetAttribute>().Any(a => a.Name == name));
				object set = type.GetConstructor(new[] { typeof(IInitializationInfo) }).Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { info }, null);
				foreach (MethodInfo method in type.GetMethods())
				{
					var attribute = method.GetCustomAttribute<DataAccessorProviderAttribute>();
					if (attribute == null)
						continue;
					object accessor = Call(method, set, new ArrayList());
					provided[Tuple.Create(attribute.Name ?? method.Name, method.ReturnType.GetGenericArguments()[0])] = accessor;
				}
			}
			foreach (Type type in types)
			{
				object instance = null;
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
				{
					var relation = method.GetCustomAttribute<RelationAccessorProviderAttribute>();
					var generator = method.GetCustomAttribute<GeneratorProviderAttribute>();
					if (relation == null && generator == null)
						continue;
					if (!method.IsStatic && instance == null)
						instance = Activator.CreateInstance(type);
					object target = method.IsStatic ? null : instance;
					if (relation != null)
						relationProviders[relation.Name] = args => (IRelationAccessor)Call(method, target, info, args);
					else
						generatorProviders[generator.Name] = args => Call(method, target, info, args);
				}
			}
		}

		static object Call(MethodInfo method, object target, params object[] args)
		{
			return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		public IDataAccessor<T> GetDataAccessor<T>(string name)
		{
			var key = Tuple.Create(name, typeof(T));
			object accessor;
			IStoredProperty property;
			if (provided.TryGetValue(key, out accessor))
				return (IDataAccessor<T>)accessor;
			if (properties.TryGetValue(key, out property))
				return (IDataAccessor<T>)property;
			return Base == null ? null : Base.DataAspect.GetDataAccessor<T>(name);
		}

		public IRelationAccessor GetRelationAccessor(string name, params object[] args)
		{
			Func<IList, IRelationAccessor> provider;
			StoredRelation relation;
			if (relationProviders.TryGetValue(name, out provider))
				return provider(args);
			if (relations.TryGetValue(name, out relation))
				return relation;
			return Base == null ? null : Base.DataAspect.GetRelationAccessor(name, args);
		}

		public IGenerator<T> GetGenerator<T>(string name)
		{
			return GetGenerator1<T>(name, new object[0]);
		}

		public IGenerator<T> GetGenerator1<T>(string name, IList args)
		{
			Func<IList, object> provider;
			if (generatorProviders.TryGetValue(name, out provider))
				return (IGenerator<T>)provider(args);
			if (entityTypes.Contains(name))
				return new EntityGenerator(this, name) as IGenerator<T>;
			return Base == null ? null : Base.DataAspect.GetGenerator1<T>(name, args);
		}

		class InitializationInfo : IInitializationInfo
		{
			public InitializationInfo(Access access, Access baseAccess)
			{
				Access = access;
				BaseAccess = baseAccess;
			}

			public Access Access { get; private set; }
			public Access BaseAccess { get; private set; }
		}

		class ObjectBase : IObjectBase
		{
			static int count;
			readonly int id = System.Threading.Interlocked.Increment(ref count);

			public override string ToString()
			{
				return "#" + id;
			}
		}

		/// <summary>Creates objects of one entity type; a handed-in object's stored values are copied.</summary>
		class EntityGenerator : GeneratorBase<IObjectBase>
		{
			readonly DataAspect aspect;
			readonly string typeName;

			public EntityGenerator(DataAspect aspect, string typeName)
			{
				this.aspect = aspect;
				this.typeName = typeName;
			}

			public override IEnumerable<IObjectBase> GenerateMultiple1(int n, IList args)
			{
				var generated = new List<IObjectBase>();
				IObjectBase source = args.Count > 0 ? args[0] as IObjectBase : null;
				for (int i = 0; i < n; i++)
				{
					var iObject = new ObjectBase();
					if (source != null)
						foreach (IStoredProperty property in aspect.properties.Values)
							property.Copy(source, iObject);
					aspect.GetDataAccessor<string>("EntityTypeName").SetValue(iObject, typeName);
					generated.Add(iObject);
				}
				return generated;
			}
		}

		interface IStoredProperty
		{
			void Copy(IObjectBase from, IObjectBase to);
		}

		class StoredProperty<T> : DataAccessorBase<T>, IStoredProperty
		{
			readonly Dictionary<IObjectBase, T> values = new Dictionary<IObjectBase, T>();

			public override T GetValue(IObjectBase t)
			{
				T value;
				return values.TryGetValue(t, out value) ? value : default(T);
			}

			public override IResult SetValue(IObjectBase t, T v)
			{
				values[t] = v;
				return Result.Success;
			}

			public void Copy(IObjectBase from, IObjectBase to)
			{
				T value;
				if (values.TryGetValue(from, out value))
					values[to] = value;
			}
		}
	}

	/// <summary>
	/// A stored relation: ordered top nodes and ordered children per parent; one object may stand
	/// under several parents.
	/// </summary>
	class StoredRelation : IRelationAccessor
	{
		readonly List<IObjectBase> topNodes = new List<IObjectBase>();
		readonly Dictionary<IObjectBase, List<IObjectBase>> children = new Dictionary<IObjectBase, List<IObjectBase>>();

		public StoredRelation()
		{
			InverseRelation = new InverseStoredRelation(this);
		}

		public event VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> Changed;

		public IRelationAccessor InverseRelation { get; private set; }

		List<IObjectBase> List(IObjectBase parent)
		{
			if (parent == null)
				return topNodes;
			List<IObjectBase> list;
			if (!children.TryGetValue(parent, out list))
				children[parent] = list = new List<IObjectBase>();
			return list;
		}

		IResult Changing(IResult result, Action<List<IObjectBase>> change, IObjectBase parent)
		{
			if (!result.Succeeded)
				return result;
			change(List(parent));
			if (Changed != null)
				Changed(this, new ForestChangedEventArgs<IObjectBase>());
			return Result.Success;
		}

		public IEnumerable<IObjectBase> TopNodes
		{
			get { return new List<IObjectBase>(topNodes); }
		}

		public IEnumerable<IObjectBase> Children(IObjectBase t)
		{
			List<IObjectBase> list;
			return t != null && children.TryGetValue(t, out list) ? new List<IObjectBase>(list) : new List<IObjectBase>();
		}

		/// <summary>Every object of the relation: top nodes, parents and children, each once.</summary>
		internal IEnumerable<IObjectBase> Objects
		{
			get { return topNodes.Concat(children.Where(p => p.Value.Count > 0).SelectMany(p => new[] { p.Key }.Concat(p.Value))).Distinct(); }
		}

		internal IEnumerable<IObjectBase> Parents(IObjectBase t)
		{
			return children.Where(p => p.Value.Contains(t)).Select(p => p.Key).ToList();
		}

		public IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			var list = List(parent);
			return eN.Any(list.Contains) || !CanAdd(eN).Succeeded ? Result.Error : Result.Success;
		}

		/// <summary>Whether the relation can take these objects at all: none null, none twice.</summary>
		public IResult CanAdd(IEnumerable<IObjectBase> eN)
		{
			return eN.Contains(null) || eN.Distinct().Count() != eN.Count() ? Result.Error : Result.Success;
		}

		public IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			var objects = eN.ToList();
			return Changing(CanAdd(objects, parent, follower), list =>
			{
				int index = follower == null ? -1 : list.IndexOf(follower);
				list.InsertRange(index < 0 ? list.Count : index, objects);
			}, parent);
		}

		public IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			return eN.All(List(parent).Contains) ? Result.Success : Result.Error;
		}

		/// <summary>Whether every object stands somewhere in the relation: at top level or under a parent.</summary>
		public IResult CanRemove(IEnumerable<IObjectBase> eN)
		{
			return eN.All(o => topNodes.Contains(o) || Parents(o).Any()) ? Result.Success : Result.Error;
		}

		public IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			var objects = eN.ToList();
			return Changing(CanRemove(objects, parent), list => list.RemoveAll(objects.Contains), parent);
		}

		public IResult CanRemoveRange(IObjectBase parent, long first, long count)
		{
			return first >= 0 && count >= 0 && first + count <= List(parent).Count ? Result.Success : Result.Error;
		}

		public IResult RemoveRange(IObjectBase parent, long first, long count)
		{
			return Changing(CanRemoveRange(parent, first, count), list => list.RemoveRange((int)first, (int)count), parent);
		}

		public IResult CanSet(IObjectBase parent, IEnumerable<IObjectBase> children)
		{
			return children.Distinct().Count() == children.Count() ? Result.Success : Result.Error;
		}

		public IResult Set(IObjectBase parent, IEnumerable<IObjectBase> children)
		{
			var objects = children.ToList();
			return Changing(CanSet(parent, objects), list => { list.Clear(); list.AddRange(objects); }, parent);
		}

		public IResult CanClear(IObjectBase parent)
		{
			return Result.Success;
		}
	}

	/// <summary>
	/// A stored relation read backwards: the children of x are the parents of x; the top nodes are
	/// the objects with no children. Changes go through the relation itself.
	/// </summary>
	class InverseStoredRelation : IRelationAccessor
	{
		readonly StoredRelation relation;

		public InverseStoredRelation(StoredRelation relation)
		{
			this.relation = relation;
		}

		public event VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> Changed
		{
			add { relation.Changed += value; }
			remove { relation.Changed -= value; }
		}

		public IRelationAccessor InverseRelation { get { return relation; } }

		public IEnumerable<IObjectBase> TopNodes
		{
			get { return relation.Objects.Where(o => !relation.Children(o).Any()).ToList(); }
		}

		public IEnumerable<IObjectBase> Children(IObjectBase t)
		{
			return relation.Parents(t);
		}

		public IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Result.Error; }
		public IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return Result.Error; }
		public IResult CanAdd(IEnumerable<IObjectBase> eN) { return Result.Error; }
		public IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Error; }
		public IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return Result.Error; }
		public IResult CanRemove(IEnumerable<IObjectBase> eN) { return Result.Error; }
		public IResult RemoveRange(IObjectBase parent, long first, long count) { return Result.Error; }
		public IResult CanRemoveRange(IObjectBase parent, long first, long count) { return Result.Error; }
		public IResult Set(IObjectBase parent, IEnumerable<IObjectBase> children) { return Result.Error; }
		public IResult CanSet(IObjectBase parent, IEnumerable<IObjectBase> children) { return Result.Error; }
		public IResult CanClear(IObjectBase parent) { return Result.Error; }
	}
}

namespace TorneTec.Hbc.Data.Management
{
	public interface IInitializationInfo
	{
		Access Access { get; }
		Access BaseAccess { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class PropertySetAttribute : Attribute
	{
		public PropertySetAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	/// <summary>Marks a property provider; without a name the method name is the property name.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class DataAccessorProviderAttribute : Attribute
	{
		public DataAccessorProviderAttribute(string name = null) { Name = name; }
		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RelationAccessorAttribute : Attribute
	{
		public RelationAccessorAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class RelationAccessorProviderAttribute : Attribute
	{
		public RelationAccessorProviderAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class GeneratorAttribute : Attribute
	{
		public GeneratorAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class GeneratorProviderAttribute : Attribute
	{
		public GeneratorProviderAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}
}

namespace TorneTec.Hbc.Data.Helpers.Misc
{
	public class Result : IResult
	{
		public static readonly Result Success = new Result(true, "Success");
		public static readonly Result Error = new Result(false, "Error");

		readonly string message;

		public Result(bool succeeded, string message)
		{
			Succeeded = succeeded;
			this.message = message;
		}

		public bool Succeeded { get; private set; }

		public override string ToString()
		{
			return message;
		}
	}
}

namespace TorneTec.Hbc.Data.Helpers.Function
{
	public static class SettableFunctions
	{
		public static readonly IFunction<IObjectBase, bool> ReadOnly = new Settable(false);
		public static readonly IFunction<IObjectBase, bool> Writable = new Settable(true);

		class Settable : IFunction<IObjectBase, bool>
		{
			readonly bool value;
			public Settable(bool value) { this.value = value; }
			public bool Invoke(IObjectBase arg) { return value; }
		}
	}

	/// <summary>The value type function of T: one instance per T, which is its own type description.</summary>
	public class ValueTypeFunctions<T> : IFunction<IObjectBase, IType>, IType
	{
		public static readonly ValueTypeFunctions<T> Instance = new ValueTypeFunctions<T>();

		ValueTypeFunctions() { }

		public IType Invoke(IObjectBase arg) { return this; }
	}
}

namespace TorneTec.Hbc.Data.Helpers.DataAccessor
{
	using TorneTec.Hbc.Data.Helpers.Function;

	public abstract class DataAccessorBase<T> : IDataAccessor<T>
	{
		IFunction<IObjectBase, IType> valueTypeFunction = ValueTypeFunctions<T>.Instance;

		public abstract T GetValue(IObjectBase t);
		public abstract IResult SetValue(IObjectBase t, T v);

		public virtual IFunction<IObjectBase, IType> ValueTypeFunction
		{
			get { return valueTypeFunction; }
			set { valueTypeFunction = value; }
		}

		public virtual IFunction<IObjectBase, bool> SettableFunction { get; set; } = SettableFunctions.Writable;
	}

	/// <summary>Reads and writes through the functions it is given.</summary>
	public class SimpleDataAccessor<T> : DataAccessorBase<T>
	{
		Functor<IObjectBase, T> getter;
		Functor<Pair<IObjectBase, T>, IResult> setter;

		public void SetGetterFunction(Functor<IObjectBase, T> getter) { this.getter = getter; }
		public void SetSetterFunction(Functor<Pair<IObjectBase, T>, IResult> setter) { this.setter = setter; }

		public override T GetValue(IObjectBase t)
		{
			return getter(t);
		}

		public override IResult SetValue(IObjectBase t, T v)
		{
			if (setter == null || !SettableFunction.Invoke(t))
				return Result.Error;
			return setter(new Pair<IObjectBase, T>(t, v));
		}
	}

	/// <summary>Passes reads and writes on to the accessor it wraps.</summary>
	public class SimpleDecoratorDataAccessor<T> : DataAccessorBase<T>
	{
		readonly IDataAccessor<T> decorated;

		public SimpleDecoratorDataAccessor(IDataAccessor<T> decorated)
		{
			this.decorated = decorated;
		}

		public override T GetValue(IObjectBase t)
		{
			return decorated.GetValue(t);
		}

		public override IResult SetValue(IObjectBase t, T v)
		{
			return SettableFunction.Invoke(t) ? decorated.SetValue(t, v) : Result.Error;
		}
	}
}

namespace TorneTec.Hbc.Data.Helpers.Generator
{
	public abstract class GeneratorBase<T> : IGenerator<T>
	{
		public virtual T Generate(params object[] args)
		{
			return GenerateMultiple1(1, args).FirstOrDefault();
		}

		public abstract IEnumerable<T> GenerateMultiple1(int n, IList args);
	}
}

namespace TorneTec.Hbc.Data.Helpers.RelationAccessor
{
	/// <summary>
	/// Carries a decorator's Changed handlers: the first handler connects to the decorated
	/// relation's Changed and runs ConnectFunctor, the last one removed undoes both.
	/// </summary>
	public class ChangedWrapper
	{
		readonly DecoratorRelationAccessor owner;
		VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> handlers;
		IRelationAccessor connected;

		public ChangedWrapper(DecoratorRelationAccessor owner)
		{
			this.owner = owner;
		}

		public VoidFunctor<object> ConnectFunctor { get; set; }
		public VoidFunctor<object> UnConnectFunctor { get; set; }

		internal void Add(VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> handler)
		{
			bool first = handlers == null;
			handlers += handler;
			if (!first)
				return;
			connected = owner.Decorated;
			if (connected != null)
				connected.Changed += Raise;
			if (ConnectFunctor != null)
				ConnectFunctor(owner);
		}

		internal void Remove(VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> handler)
		{
			if (handlers == null)
				return;
			handlers -= handler;
			if (handlers != null)
				return;
			if (connected != null)
				connected.Changed -= Raise;
			connected = null;
			if (UnConnectFunctor != null)
				UnConnectFunctor(owner);
		}

		internal void Raise(IForest<IObjectBase> sender, ForestChangedEventArgs<IObjectBase> args)
		{
			if (handlers != null)
				handlers(sender, args);
		}
	}

	/// <summary>Passes every member on to the decorated relation; each one can be overridden.</summary>
	public class DecoratorRelationAccessor : IRelationAccessor
	{
		protected IRelationAccessor decorated;

		public DecoratorRelationAccessor()
		{
			ChangedWrapper = new ChangedWrapper(this);
		}

		public virtual IRelationAccessor Decorated
		{
			get { return decorated; }
			set { decorated = value; }
		}

		protected ChangedWrapper ChangedWrapper { get; private set; }

		public virtual event VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> Changed
		{
			add { ChangedWrapper.Add(value); }
			remove { ChangedWrapper.Remove(value); }
		}

		protected void RaiseEvent(IForest<IObjectBase> sender, ForestChangedEventArgs<IObjectBase> args)
		{
			ChangedWrapper.Raise(sender, args);
		}

		// With nothing decorated: no nodes, no inverse, and every check and change refused.
		public virtual IRelationAccessor InverseRelation { get { return decorated == null ? null : decorated.InverseRelation; } }
		public virtual IEnumerable<IObjectBase> TopNodes { get { return decorated == null ? new IObjectBase[0] : decorated.TopNodes; } }
		public virtual IEnumerable<IObjectBase> Children(IObjectBase t) { return decorated == null ? new IObjectBase[0] : decorated.Children(t); }
		public virtual IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return decorated == null ? Result.Error : decorated.Add(eN, parent, follower); }
		public virtual IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) { return decorated == null ? Result.Error : decorated.CanAdd(eN, parent, follower); }
		public virtual IResult CanAdd(IEnumerable<IObjectBase> eN) { return decorated == null ? Result.Error : decorated.CanAdd(eN); }
		public virtual IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return decorated == null ? Result.Error : decorated.Remove(eN, parent); }
		public virtual IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent) { return decorated == null ? Result.Error : decorated.CanRemove(eN, parent); }
		public virtual IResult CanRemove(IEnumerable<IObjectBase> eN) { return decorated == null ? Result.Error : decorated.CanRemove(eN); }
		public virtual IResult CanRemoveRange(IObjectBase parent, long first, long count) { return decorated == null ? Result.Error : decorated.CanRemoveRange(parent, first, count); }
		public virtual IResult Set(IObjectBase parent, IEnumerable<IObjectBase> children) { return decorated == null ? Result.Error : decorated.Set(parent, children); }
		public virtual IResult CanSet(IObjectBase parent, IEnumerable<IObjectBase> children) { return decorated == null ? Result.Error : decorated.CanSet(parent, children); }
		public virtual IResult CanClear(IObjectBase parent) { return decorated == null ? Result.Error : decorated.CanClear(parent); }

		/// <summary>Asks this accessor's own CanRemoveRange first and refuses when it fails.</summary>
		public virtual IResult RemoveRange(IObjectBase parent, long first, long count)
		{
			IResult check = CanRemoveRange(parent, first, count);
			if (!check.Succeeded)
				return check;
			return decorated == null ? Result.Error : decorated.RemoveRange(parent, first, count);
		}

		public virtual IResult Add(IObjectBase obj, IObjectBase parent, IObjectBase follower) { return Add(new List<IObjectBase> { obj }, parent, follower); }
		public virtual IResult CanAdd(IObjectBase obj, IObjectBase parent, IObjectBase follower) { return CanAdd(new List<IObjectBase> { obj }, parent, follower); }
		public virtual IResult CanAdd(IObjectBase obj) { return CanAdd(new List<IObjectBase> { obj }); }
		public virtual IResult Remove(IObjectBase obj, IObjectBase parent) { return Remove(new List<IObjectBase> { obj }, parent); }
		public virtual IResult CanRemove(IObjectBase obj, IObjectBase parent) { return CanRemove(new List<IObjectBase> { obj }, parent); }
		public virtual IResult CanRemove(IObjectBase obj) { return CanRemove(new List<IObjectBase> { obj }); }
	}
}
