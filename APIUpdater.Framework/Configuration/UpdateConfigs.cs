using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
	public abstract class UpdateConfig
	{
		/// <summary>
		/// Asks for another pass over the updated text once this change was applied.
		/// </summary>
		public bool ForceUpdateRound { get; set; }
	}

	public class MoveToNamespaceConfig : UpdateConfig
	{
		public TypeReferenceSpec Source { get; set; }

		/// <summary>
		/// The namespace the type lives in now.
		/// </summary>
		public string Target { get; set; }
	}

	public class PropertyReplacementConfig : UpdateConfig
	{
		public MemberReferenceSpec Source { get; set; }

		/// <summary>
		/// The component type the replacing GetComponent call asks for, "Rigidbody".
		/// </summary>
		public string PropertyType { get; set; }
	}

	public class MemberReferenceReplacementConfig : UpdateConfig
	{
		public MemberReferenceSpec Source { get; set; }

		public MemberReferenceSpec Target { get; set; }

		/// <summary>
		/// The member stays on the same type, so only its name changes.
		/// </summary>
		public bool IsSimpleNameReplacement()
		{
			return Source.DeclaringType.Matches(Target.DeclaringType);
		}

		public override string ToString()
		{
			return Source + " -> " + Target;
		}
	}

	public class TypeReplacementConfig : UpdateConfig
	{
		public TypeReferenceSpec Source { get; set; }

		public TypeReferenceSpec Target { get; set; }
	}

	public class StringBasedMethodReplacerConfig : UpdateConfig
	{
		public MemberReferenceSpec Source { get; set; }
	}

	public class MemberReferenceRemovalConfig : UpdateConfig
	{
		public MemberReferenceSpec Source { get; set; }
	}

	public class MethodSignatureChangeConfig : UpdateConfig
	{
		public MemberReferenceSpec Source { get; set; }

		/// <summary>
		/// Indexes of the arguments that the new signature drops.
		/// </summary>
		public IEnumerable<int> Removals { get; set; }
	}
}
