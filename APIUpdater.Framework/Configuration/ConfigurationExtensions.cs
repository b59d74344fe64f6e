using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
	public static class ConfigurationExtensions
	{
		public static string NonWildcardOrDefault(this string value, string fallback)
		{
			return value == MemberReferenceSpec.Wildcard ? fallback : value;
		}

		/// <summary>
		/// Reads a type's full name: "UnityEngine.Rigidbody"; a nested type with '+',
		/// "A.B+C" being C nested in B of namespace A.
		/// </summary>
		public static TypeReferenceSpec ParseType(this string fullName)
		{
			var parts = fullName.Split('+');
			var outer = parts[0];
			var lastDot = outer.LastIndexOf('.');
			var @namespace = lastDot < 0 ? null : outer.Substring(0, lastDot);
			var outerName = outer.Substring(lastDot + 1);

			if (parts.Length == 1)
				return new TypeReferenceSpec(null, @namespace, outerName);

			return new TypeReferenceSpec(null, @namespace, parts[parts.Length - 1])
			{
				DeclaringType = new TypeReferenceSpec(null, @namespace, outerName)
			};
		}

		/// <summary>
		/// The spec of the parameter's type (of its element type for arrays and by-ref
		/// parameters), naming the defining assembly only when asked.
		/// </summary>
		public static TypeReferenceSpec AsTypeReferenceSpec(this ParameterInfo parameter, bool includeAssembly)
		{
			var type = parameter.ParameterType;
			while (type.HasElementType)
				type = type.GetElementType();

			var assembly = includeAssembly ? type.Assembly.GetName().Name : null;
			var spec = SpecFor(type, assembly);
			for (var declaring = type.DeclaringType; declaring != null; declaring = declaring.DeclaringType)
				spec.DeclaringType = SpecFor(declaring, assembly);

			return spec;
		}

		/// <summary>
		/// The first configuration whose source matches the spec, or null.
		/// </summary>
		public static MemberReferenceReplacementConfig FindMatch(this IEnumerable<MemberReferenceReplacementConfig> configs, MemberReferenceSpec spec)
		{
			return configs.FirstOrDefault(config => config.Source.Matches(spec));
		}

		static TypeReferenceSpec SpecFor(Type type, string assembly)
		{
			return new TypeReferenceSpec(assembly, type.Namespace, type.Name.RemoveRankInformation())
			{
				GenericArguments = type.IsGenericType
					? type.GetGenericArguments().Select(argument => argument.IsGenericParameter || argument.FullName == null ? argument.Name : argument.FullName.NormalizedAsILInnerClassName()).ToList()
					: null
			};
		}
	}
}
