using System;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BooUpdaterTests
{
	/// <summary>
	/// Runs the updater as a host does, through the framework's public entry, against the engine stand-in.
	/// </summary>
	static class Scripts
	{
		public const string Header = "import UnityEngine\n\nclass Player(MonoBehaviour):\n    def Update(clip as AnimationClip, clips as (AnimationClip), count as int, name as string):\n";

		public static SourceFile[] Run(ConfigurationProvider configuration, params SourceFile[] inputs)
		{
			var parameters = new UpdaterParameters { References = new[] { typeof(UnityEngine.GameObject).Assembly.Location } };
			return new BooUpdater.BooUpdater(configuration).Update(inputs, parameters).ToArray();
		}

		/// <summary>
		/// The updated text of one script, or the script itself when nothing changed.
		/// </summary>
		public static string Update(string text, Action<ConfigurationProvider> configure)
		{
			var configuration = new ConfigurationProvider();
			configure(configuration);
			var updated = Run(configuration, new SourceFile("Player.boo", text));
			return updated.Length == 0 ? text : updated.Single().Contents;
		}

		/// <summary>
		/// What the updater logs to standard error while it runs.
		/// </summary>
		public static string ErrorOutput(Action run)
		{
			var original = Console.Error;
			var writer = new StringWriter();
			Console.SetError(writer);
			try
			{
				run();
			}
			finally
			{
				Console.SetError(original);
			}
			return writer.ToString();
		}

		public static PropertyReplacementConfig RigidbodyGetter
		{
			get { return new PropertyReplacementConfig { Source = new MemberReferenceSpec("UnityEngine.Component".ParseType(), "rigidbody"), PropertyType = "Rigidbody" }; }
		}

		public static MemberReferenceSpec Method(string declaringType, string name, params string[] parameterTypes)
		{
			return new MemberReferenceSpec(declaringType.ParseType(), name, null, true, parameterTypes.Select(type => type.ParseType()).ToArray());
		}

		public static MemberReferenceReplacementConfig Replacement(MemberReferenceSpec source, MemberReferenceSpec target)
		{
			return new MemberReferenceReplacementConfig { Source = source, Target = target };
		}
	}
}
