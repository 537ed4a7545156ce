using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using System.Collections;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Collections.Generic;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;
using System.Linq;
using TorneTec.Hbc.Data.Helpers.Misc;


namespace torneTec.EIF.Datamanager.Base.Relation
{
/// <summary>
/// Inheriting of <see cref="TorneTec.Hbc.Data.Helpers.RelationAccessor.DecoratorRelationAccessor"/> and assorting of the objects by their names.
/// </summary>
public class NameableAccessor : DecoratorRelationAccessor {
	/// <summary>
	/// Caches results per name filter; child results also per parent object.
	/// </summary>
	Access access;
	Access kernel;
	System.Func<string> NameGetter;
	System.Func<bool> FlushGetter;
	IDataAccessor<string> iDatName;
	private Dictionary<string, IEnumerable<IObjectBase>> cacheTopNodes = new Dictionary<string, IEnumerable<IObjectBase>> ();
	private Dictionary<System.Tuple<string, IObjectBase>, IEnumerable<IObjectBase>> cacheChilds = new Dictionary<System.Tuple<string, IObjectBase>, IEnumerable<IObjectBase>> ();

	#region Constructors
	/// <summary>
	/// Constructor method that initializes <c>NameableAccessor</c> instance. Assorting objects by RegEx.
    /// </summary>
    /// <param name="args">List of arguments containing a \Container Handle. (<c>Container!</c>)\n
    ///                       This Container holds the references to both \a Data Base \a Access Modules (<c>Access!</c>).\n
	///                       The \a DataKernel Access will always be determined.\n
	///                       The \a Use Object Specific Functions Override Access will be determined if available. Otherwise the same Modules as of the <c>DataKernel Access</c> will be used \n
	///                       \param Namefilter Regex of the corresponding objects
	///             </param>
	public NameableAccessor (System.Collections.IList args) : base () {
		// Four accepted argument shapes: the name is given as a string or a Func<string>,
		// optionally followed by a flush predicate; the last element is always a flags container.
		switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema)) {
		        case 0: 
		// A constant string is wrapped in a lambda so every shape is read through NameGetter.
		InitMembers ((Container)args[0],() => (string)(args[1]),null,(Container)args[2]);
		            break;
		        case 1: 
		InitMembers ((Container)args[0],() => (string)(args[1]),(System.Func<bool>)args[2],(Container)args[3]);
		            break;
		        case 2: 
		InitMembers ((Container)args[0],(System.Func<string>)args[1], null,(Container)args[2]);
		            break;
		        case 3: 
		InitMembers ((Container)args[0],(System.Func<string>)args[1],(System.Func<bool>)args[2],(Container)args[3]);
		            break;
		        default: throw new System.NotSupportedException();
		};
	}

	private void InitMembers (Container Handle, System.Func<string> NameGetter, System.Func<bool> FlushGetter, Container Flags) {
			kernel = Handle.Get<Access> ("DataKernel");
			access = Handle.Get<Access> ();
			// Prefers a relation accessor registered as torneTec_EIF_Nameable and otherwise falls
			// back to the container's default.
			Decorated = Handle.Get<IRelationAccessor> ("torneTec_EIF_Nameable") ?? Handle.Get<IRelationAccessor> ();
			iDatName = Handle.Get<IDataAccessor<string>> ("Name") ?? access.DataAspect.GetDataAccessor<string> ("Name");
			this.NameGetter = NameGetter;
			// With no flush predicate the caches are flushed on every read, so caching only takes
			// effect when a predicate that returns false is supplied.
			this.FlushGetter = FlushGetter ?? (() => true);
	}

	/// <summary>
	/// Order matters: the index matched by CheckArgumentSchema selects the case in the constructor
	/// switch.
	/// </summary>
	private System.Type[][] ArgumentSchema =new System.Type[][] { new System.Type[]{ typeof(Container), typeof(string), typeof(Container) }, new System.Type[]{typeof(Container),typeof(string),typeof(System.Func<bool>),typeof(Container)}, new System.Type[]{typeof(Container),typeof(System.Func<string>),typeof(Container)},new System.Type[]{typeof(Container),typeof(System.Func<string>),typeof(System.Func<bool>),typeof(Container)} };

	#endregion
	#region Overridden/virtual methods
	/// <summary>
	/// Creates a list with all available top nodes of 
	/// the decorated <see cref="TorneTec.Hbc.Data.IRelationAccessor"/> that match a predefined RegEx.
	/// </summary>
	public override IEnumerable<IObjectBase> TopNodes {
		get {
			// The name filter is read again on every call, so a Func<string> can change the filter
			// between calls.
			var name = NameGetter();
			if (FlushGetter()) {
				Flush ();
			}
			if (!cacheTopNodes.ContainsKey (name)) {
				cacheTopNodes.Add (name, Function.Nameable.GetObjects (Decorated.TopNodes, iDatName, name));
			}
			return cacheTopNodes [name];
		}
	}

	///<summary>
	/// Creates list with all available children of an object in
	/// the decorated <see cref="TorneTec.Hbc.Data.IRelationAccessor"/>. 
	/// Only child objects are selected by the corresponding RegEx.
	///</summary>
	public override IEnumerable<IObjectBase> Children (IObjectBase t) {
		var name = NameGetter();
		if (FlushGetter()) {
			Flush ();
		}
		// The child cache is keyed by filter name and parent t.
		var key = System.Tuple.Create (name, t);
		if (!cacheChilds.ContainsKey (key)) {
			IEnumerable<IObjectBase> originalList = Decorated.Children(t);
			var newList = Function.Nameable.GetObjects (originalList, iDatName, name);
			cacheChilds.Add (key, newList);
		}
		return cacheChilds [key];
	}
	#endregion
	#region Adding/Removing
	/// <summary>
	/// Add an object to the <see cref="TorneTec.EIF.Datamanager.TopNodes">TopNodes</see> if it 
	/// matches the predefined RegEx.
	/// </summary>
	/// 
	/// <param name="obj"></param>
	/// <param name="parent"></param>
	/// <param name="follower"></param>
	/// <returns></returns>
	public IResult Add (IObjectBase obj, IObjectBase parent, IObjectBase follower) {
		// Only the cache entry for the object's own name is dropped before the decorated accessor
		// changes.
		string name = iDatName.GetValue (obj);
		Flush (name);
		return Decorated.Add (obj,parent, follower);
		}

	/// <summary>
	/// Add all objects to the <see cref="TorneTec.EIF.Datamanager.TopNodes">TopNodes</see> if 
	/// their names matches the predefined RegEx.
	/// </summary>
	/// <param name="eN"></param>
	/// <param name="parent"></param>
	/// <param name="follower"></param>
	/// <returns></returns>
	public override IResult Add (IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower) {
		// Every element is still attempted after a failure; any failure makes the overall result
		// Error.
		IResult result = Result.Success;
		foreach (var n in eN) {
			var temp = Add (n, parent, follower);
			if (temp != Result.Success) {
				result = Result.Error;
			}
		}
		return result;
	}

	/// <summary>
	/// Removes an object from the <see cref="TorneTec.EIF.Datamanager.TopNodes">TopNodes</see> if 
	/// it matches the predefined RegEx.
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="parent"></param>
	/// <returns></returns>
	public IResult Remove (IObjectBase obj, IObjectBase parent) {
		// Mirrors Add: the entry for the object's own name is dropped before removal.
		string name = iDatName.GetValue (obj);
		Flush (name);
		return Decorated.Remove (obj, parent);
	}

	/// <summary>
	/// Removes an <see cref="System.Collections.Generic.IEnumerable">IEnumerable of type IObjectBase</see> 
	/// from <see cref="TorneTec.EIF.Datamanager.TopNodes">TopNodes</see> if regEx is matched.
	/// </summary>
	/// <param name="eN"></param>
	/// <param name="parent"></param>
	/// <returns></returns>
	public override IResult Remove (IEnumerable<IObjectBase> eN, IObjectBase parent) {
		// As with Add, all elements are processed and a single failure yields Error.
		IResult result = Result.Success;
		foreach (var n in eN) {
			var temp = Remove (n, parent);
			if (temp != Result.Success) {
				result = Result.Error;
			}
		}
		return result;
	}

	#endregion

	#region Functions

	/// <summary>
	/// Removes all cached <see cref="torneTec.EIF.Datamanager.RelationAccessor">RelationAccessor</see> 
	/// data.
	/// </summary>
	private void Flush () {
		// New dictionaries replace the old ones, so enumerables already handed out stay
		// unaffected.
		cacheChilds = new Dictionary<System.Tuple<string, IObjectBase>, IEnumerable<IObjectBase>>();
		cacheTopNodes = new Dictionary<string, IEnumerable<IObjectBase>> ();
	}

	/// <summary>
	/// Removes a single value from the cached <see cref="torneTec.EIF.Datamanager.RelationAccessor">RelationAccessor</see> 
	/// data.
	/// </summary>
	/// <param name="name">Name of the <see cref="TorneTec.Hbc.Data.IObjectBase">object</see> to be flushed from cache.</param>
	private void Flush (string name) {
		// Removes only entries keyed by this exact name; entries cached under other filter names
		// remain.
		foreach (var key in cacheChilds.Keys.Where(k => k.Item1 == name).ToList()) {
			cacheChilds.Remove(key);
		}
		if (cacheTopNodes.ContainsKey(name)) {
			cacheTopNodes.Remove(name);
		}
	}
	#endregion
}
}
