using System;
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
	/// <summary>
	/// Names a type as configurations and resolved references describe it. A nested type keeps
	/// its simple name in EntityName and its outermost enclosing type in DeclaringType.
	/// </summary>
	public class TypeReferenceSpec
	{
		public TypeReferenceSpec(string definingAssembly, string @namespace, string name)
		{
			DefiningAssembly = definingAssembly;
			Namespace = @namespace;
			EntityName = name;
		}

		public string DefiningAssembly { get; private set; }

		public string Namespace { get; private set; }

		public string EntityName { get; private set; }

		public TypeReferenceSpec DeclaringType { get; set; }

		/// <summary>
		/// Type arguments by name; null when the spec does not name them.
		/// </summary>
		public IList<string> GenericArguments { get; set; }

		/// <summary>
		/// The name inside the namespace, nesting written with '+': "Outer+Inner".
		/// </summary>
		public string TypeQualifiedName
		{
			get { return DeclaringType != null ? DeclaringType.TypeQualifiedName + "+" + EntityName : EntityName; }
		}

		/// <summary>
		/// The name as reflection knows it: "UnityEngine.Outer+Inner".
		/// </summary>
		public string FullyQualifiedName
		{
			get { return string.IsNullOrEmpty(Namespace) ? TypeQualifiedName : Namespace + "." + TypeQualifiedName; }
		}

		/// <summary>
		/// The name as source code writes it: "UnityEngine.Outer.Inner".
		/// </summary>
		public string QualifiedName
		{
			get { return FullyQualifiedName.Replace('+', '.'); }
		}

		/// <summary>
		/// Compares what both sides name: namespace and name always, the declaring type when
		/// either has one, generic arguments and assembly only when both give them.
		/// </summary>
		public bool Matches(TypeReferenceSpec other)
		{
			if (other == null)
				return false;
			if ((Namespace ?? string.Empty) != (other.Namespace ?? string.Empty) || EntityName != other.EntityName)
				return false;
			if (DeclaringType == null ? other.DeclaringType != null : !DeclaringType.Matches(other.DeclaringType))
				return false;
			if (GenericArguments != null && other.GenericArguments != null && !GenericArguments.SequenceEqual(other.GenericArguments))
				return false;
			if (string.IsNullOrWhiteSpace(DefiningAssembly) || string.IsNullOrWhiteSpace(other.DefiningAssembly))
				return true;

			return string.Equals(SimpleAssemblyName(DefiningAssembly), SimpleAssemblyName(other.DefiningAssembly), StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return QualifiedName;
		}

		static string SimpleAssemblyName(string assembly)
		{
			var comma = assembly.IndexOf(',');
			return (comma < 0 ? assembly : assembly.Substring(0, comma)).Trim();
		}
	}
}
