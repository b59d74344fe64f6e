using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
	/// <summary>
	/// The API changes to update scripts for, one list per kind of change, filled by the host.
	/// </summary>
	public class ConfigurationProvider
	{
		public IList<MoveToNamespaceConfig> MoveToNamespace { get; set; } = new List<MoveToNamespaceConfig>();

		public IList<PropertyReplacementConfig> PropertiesToReplace { get; set; } = new List<PropertyReplacementConfig>();

		public IList<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; set; } = new List<MemberReferenceReplacementConfig>();

		/// <summary>
		/// Methods that moved onto the type of their first argument.
		/// </summary>
		public IList<MemberReferenceReplacementConfig> MethodRetargets { get; set; } = new List<MemberReferenceReplacementConfig>();

		public IList<TypeReplacementConfig> TypesToReplace { get; set; } = new List<TypeReplacementConfig>();

		public IList<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get; set; } = new List<StringBasedMethodReplacerConfig>();

		public IList<MemberReferenceRemovalConfig> MemberReferencesToRemove { get; set; } = new List<MemberReferenceRemovalConfig>();

		public IList<MethodSignatureChangeConfig> MethodSignatureChanges { get; set; } = new List<MethodSignatureChangeConfig>();
	}
}
