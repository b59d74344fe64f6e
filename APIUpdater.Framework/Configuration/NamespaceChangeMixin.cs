using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
	/// <summary>
	/// Finds the namespace move that a type name written in source denotes, bare ("Tracker") or
	/// qualified by the old namespace ("UnityEngine.Old.Tracker"), and the name that replaces it.
	/// </summary>
	public class NamespaceChangeMixin
	{
		public NamespaceChangeMixin(string typeName, IList<MoveToNamespaceConfig> configs)
		{
			Config = configs.FirstOrDefault(config => typeName == SourceName(config.Source) || typeName == config.Source.QualifiedName);
		}

		public MoveToNamespaceConfig Config { get; private set; }

		/// <summary>
		/// The type qualified by its new namespace, "UnityEngine.Tracker"; null without Config.
		/// </summary>
		public string Replacement
		{
			get
			{
				if (Config == null)
					return null;

				var name = SourceName(Config.Source);
				return string.IsNullOrEmpty(Config.Target) ? name : Config.Target + "." + name;
			}
		}

		static string SourceName(TypeReferenceSpec type)
		{
			return type.TypeQualifiedName.Replace('+', '.');
		}
	}
}
