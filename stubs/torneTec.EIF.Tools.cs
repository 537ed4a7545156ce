// Stand-in for the outside library torneTec.EIF.Tools (argument schema check, relation accessor
// cache). Not the library itself: only the members that the plug-in uses, written from its calls.
using System;
using System.Collections;
using System.Collections.Generic;
using TorneTec.Hbc.Data;

namespace torneTec.EIF.Tools
{
	public static class ArgumentParser
	{
		/// <summary>
		/// Index of the first schema with as many types as args where each arg is an instance of its
		/// type (null fits a reference type), else -1.
		/// </summary>
		public static int CheckArgumentSchema(IList args, Type[][] schemas)
		{
			for (int i = 0; i < schemas.Length; i++)
			{
				Type[] schema = schemas[i];
				if (schema.Length != args.Count)
					continue;
				bool fits = true;
				for (int j = 0; j < schema.Length && fits; j++)
					fits = args[j] == null ? !schema[j].IsValueType : schema[j].IsInstanceOfType(args[j]);
				if (fits)
					return i;
			}
			return -1;
		}
	}

	public static class RelationAccessorCache
	{
		static readonly List<Tuple<string, object[], IRelationAccessor>> byArguments = new List<Tuple<string, object[], IRelationAccessor>>();
		static readonly Dictionary<string, IRelationAccessor> byName = new Dictionary<string, IRelationAccessor>();

		/// <summary>
		/// One accessor per name and argument list, the arguments compared element by element from
		/// index n on; the factory gets the name and a copy of args.
		/// </summary>
		public static IRelationAccessor CacheByArgumentObject(string name, IList args, int n, Func<string, IList, IRelationAccessor> factory)
		{
			object[] key = new object[args.Count];
			args.CopyTo(key, 0);
			lock (byArguments)
			{
				foreach (var entry in byArguments)
					if (entry.Item1 == name && Same(entry.Item2, key, n))
						return entry.Item3;
				IRelationAccessor accessor = factory(name, (object[])key.Clone());
				byArguments.Add(Tuple.Create(name, key, accessor));
				return accessor;
			}
		}

		static bool Same(object[] a, object[] b, int n)
		{
			if (a.Length != b.Length)
				return false;
			for (int i = n; i < a.Length; i++)
				if (!Equals(a[i], b[i]))
					return false;
			return true;
		}

		/// <summary>One accessor per name, whatever the arguments.</summary>
		public static IRelationAccessor CacheAsDefaultObject(string name, IList args, int n, Func<string, IList, IRelationAccessor> factory)
		{
			lock (byArguments)
			{
				IRelationAccessor accessor;
				if (!byName.TryGetValue(name, out accessor))
				{
					object[] copy = new object[args.Count];
					args.CopyTo(copy, 0);
					byName[name] = accessor = factory(name, copy);
				}
				return accessor;
			}
		}
	}
}
