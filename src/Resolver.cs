/*
 * Resolves a fully qualified type name by asking each registered assembly in list order; the first
 * match wins, and null means no assembly knows the name.
 */
using System;
using Boo.Lang.Compiler.Ast;
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using System.Reflection;

namespace BooUpdater
{
	public class Resolver
	{
		public Resolver ()
		{
			Assemblies = new List<Assembly>();
		}
		
		public Type ResolveType(string typeFQN)
		{
			foreach (var assembly in Assemblies) {
				var type = assembly.GetType (typeFQN, false);
				if (type != null)
					return type;
			}
			return null;
		}
		
		public IList<Assembly> Assemblies { get; private set; }
	}
}
