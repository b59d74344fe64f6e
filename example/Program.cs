/*
 * Reads each script named on the command line into a SourceFile, runs a BooUpdater built from a
 * hand-made ConfigurationProvider, and writes every file the updater returns under a "===" header.
 * The reference list holds the file of the assembly that defines UnityEngine.GameObject. The
 * configuration helpers build member specs from dotted type names through ParseType: Method adds
 * parsed parameter types, while the two-argument MemberReferenceSpec form names members such as
 * rigidbody or activeSelf.
 */
using System;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;

namespace Example
{
	/// <summary>
	/// The host's part: runs the updater with one rule of each kind against the engine stand-in on
	/// the scripts named on the command line, and prints each changed file with its new text.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			// With no scripts it prints usage to standard error and exits with 1 before anything
			// is read or built.
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: example SCRIPT.boo [SCRIPT.boo ...]");
				return 1;
			}

			var updater = new BooUpdater.BooUpdater(CreateConfiguration());
			// ToArray reads every file up front, so a missing path throws here and ends the run
			// before the updater starts.
			var inputs = args.Select(path => new SourceFile(path, File.ReadAllText(path))).ToArray();
			var parameters = new UpdaterParameters { References = new[] { typeof(UnityEngine.GameObject).Assembly.Location } };
			// Each header is followed by the file's whole text, and Write adds no newline of its
			// own.
			foreach (var file in updater.Update(inputs, parameters))
			{
				Console.WriteLine("=== " + file.FileName);
				Console.Write(file.Contents);
			}
			return 0;
		}

		static ConfigurationProvider CreateConfiguration()
		{
			var configuration = new ConfigurationProvider();
			configuration.MoveToNamespace.Add(new MoveToNamespaceConfig { Source = new TypeReferenceSpec(null, "UnityEngine.Old", "Tracker"), Target = "UnityEngine" });
			configuration.PropertiesToReplace.Add(new PropertyReplacementConfig { Source = new MemberReferenceSpec("UnityEngine.Component".ParseType(), "rigidbody"), PropertyType = "Rigidbody" });
			configuration.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.Transform", "RotateOld", "System.Single"), Method("UnityEngine.Transform", "Rotate", "System.Single")));
			configuration.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.Application", "LoadLevel", "System.String"), Method("UnityEngine.SceneManagement.SceneManager", "LoadScene", "System.String")));
			// A method source (GetActive with no parameters) maps to a target built without a
			// parameter list; the next rule goes the other way, from childCountOld to the
			// GetChildCount method.
			configuration.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.GameObject", "GetActive"), new MemberReferenceSpec("UnityEngine.GameObject".ParseType(), "activeSelf")));
			configuration.MemberReferencesToReplace.Add(Replacement(new MemberReferenceSpec("UnityEngine.Transform".ParseType(), "childCountOld"), Method("UnityEngine.Transform", "GetChildCount")));
			// The target lists UnityEngine.Transform as a parameter that the source lacks, and it
			// is declared on TransformExtensions rather than on Transform.
			configuration.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.Transform", "ResetOld"), Method("UnityEngine.Extensions.TransformExtensions", "Reset", "UnityEngine.Transform")));
			// Receiver and argument swap places: the source is
			// GameObject.SampleAnimation(AnimationClip, Single), and the target is
			// AnimationClip.SampleAnimation(GameObject, Single).
			configuration.MethodRetargets.Add(Replacement(Method("UnityEngine.GameObject", "SampleAnimation", "UnityEngine.AnimationClip", "System.Single"), Method("UnityEngine.AnimationClip", "SampleAnimation", "UnityEngine.GameObject", "System.Single")));
			configuration.TypesToReplace.Add(new TypeReplacementConfig { Source = "UnityEngine.OldWidget".ParseType(), Target = "UnityEngine.Widget".ParseType() });
			configuration.StringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = Method("UnityEngine.GameObject", "AddComponent", "System.String"), ForceUpdateRound = true });
			configuration.MemberReferencesToRemove.Add(new MemberReferenceRemovalConfig { Source = Method("UnityEngine.GameObject", "Legacy", "System.Int32") });
			configuration.MethodSignatureChanges.Add(new MethodSignatureChangeConfig { Source = Method("UnityEngine.Transform", "Move", "System.Single", "System.Single"), Removals = new[] { 1 } });
			return configuration;
		}

		/// <summary>
		/// Parses the declaring type and every parameter type with ParseType. With no parameter
		/// types, as for GetActive and ResetOld, the array is empty rather than left out.
		/// </summary>
		static MemberReferenceSpec Method(string declaringType, string name, params string[] parameterTypes)
		{
			return new MemberReferenceSpec(declaringType.ParseType(), name, null, true, parameterTypes.Select(type => type.ParseType()).ToArray());
		}

		static MemberReferenceReplacementConfig Replacement(MemberReferenceSpec source, MemberReferenceSpec target)
		{
			return new MemberReferenceReplacementConfig { Source = source, Target = target };
		}
	}
}
