using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
	/// <summary>
	/// Names a field, property or method. The member name "*" stands for any name.
	/// </summary>
	public class MemberReferenceSpec
	{
		public const string Wildcard = "*";

		public enum ReferenceSubcomponent
		{
			MemberName
		}

		readonly TypeReferenceSpec[] _parameterTypes;

		public MemberReferenceSpec(TypeReferenceSpec declaringType, string memberName, TypeReferenceSpec type = null, bool isMethod = false, TypeReferenceSpec[] parameterTypes = null)
		{
			DeclaringType = declaringType;
			MemberName = memberName;
			Type = type;
			IsMethod = isMethod;
			_parameterTypes = parameterTypes;
		}

		public TypeReferenceSpec DeclaringType { get; private set; }

		public string MemberName { get; private set; }

		/// <summary>
		/// The member's type, or a method's return type; null when not named.
		/// </summary>
		public TypeReferenceSpec Type { get; private set; }

		public bool IsMethod { get; private set; }

		/// <summary>
		/// Empty when the spec does not name them.
		/// </summary>
		public IEnumerable<TypeReferenceSpec> ParameterTypes
		{
			get { return _parameterTypes ?? Enumerable.Empty<TypeReferenceSpec>(); }
		}

		public IList<string> GenericArguments { get; set; }

		public bool IsWildcard(ReferenceSubcomponent subcomponent)
		{
			return subcomponent == ReferenceSubcomponent.MemberName && MemberName == Wildcard;
		}

		/// <summary>
		/// Compares what both sides name: declaring type, member name (unless either is the
		/// wildcard) and kind always; type, parameter types and generic arguments only when both
		/// name them.
		/// </summary>
		public bool Matches(MemberReferenceSpec other)
		{
			if (other == null)
				return false;
			if (DeclaringType == null ? other.DeclaringType != null : !DeclaringType.Matches(other.DeclaringType))
				return false;
			if (MemberName != other.MemberName && !IsWildcard(ReferenceSubcomponent.MemberName) && !other.IsWildcard(ReferenceSubcomponent.MemberName))
				return false;
			if (IsMethod != other.IsMethod)
				return false;
			if (Type != null && other.Type != null && !Type.Matches(other.Type))
				return false;
			if (_parameterTypes != null && other._parameterTypes != null)
			{
				if (_parameterTypes.Length != other._parameterTypes.Length)
					return false;
				if (_parameterTypes.Where((parameterType, i) => !parameterType.Matches(other._parameterTypes[i])).Any())
					return false;
			}

			return GenericArguments == null || other.GenericArguments == null || GenericArguments.SequenceEqual(other.GenericArguments);
		}

		public override string ToString()
		{
			return (DeclaringType != null ? DeclaringType + "." : string.Empty) + MemberName;
		}
	}
}
