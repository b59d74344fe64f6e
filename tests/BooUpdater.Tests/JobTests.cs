using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using Xunit;
using static BooUpdaterTests.Scripts;

namespace BooUpdaterTests
{
	/// <summary>
	/// One test a job: each configured kind of change, run through the updater on a whole script.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Only Changed.boo comes back: Blank.boo holds only whitespace and nothing matches in
		/// Same.boo, so unchanged files are left out. The unresolved 'missing' is logged with its
		/// position and error code, and its line is kept as is, while the line above is still
		/// rewritten. The obsolete-as-error diagnostics carrying (UnityUpgradable) must stay out of
		/// the log.
		/// </summary>
		[Fact]
		public void UpdateScriptsReturnsOnlyChangedFilesAndLogsErrors()
		{
			var configuration = new ConfigurationProvider();
			configuration.PropertiesToReplace.Add(RigidbodyGetter);
			var changed = new SourceFile("Changed.boo", Header + "        rigidbody.mass = 2\n        missing.mass = 2\n");
			SourceFile[] updated = null;

			var log = ErrorOutput(() => updated = Run(configuration, new SourceFile("Blank.boo", "  \n"), new SourceFile("Same.boo", Header + "        transform.Rotate(5)\n"), changed));

			var file = Assert.Single(updated);
			Assert.Equal("Changed.boo", file.FileName);
			Assert.Equal(Header + "        GetComponent[of Rigidbody]().mass = 2\n        missing.mass = 2\n", file.Contents);
			Assert.Contains("Changed.boo(6,9): BCE0005: Unknown identifier: 'missing'.", log);
			Assert.Contains("Failed to resolve 'missing' expression", log);
			Assert.DoesNotContain("(UnityUpgradable)", log);
		}

		/// <summary>
		/// The moved type is written qualified in every position even though UnityEngine is
		/// imported. The now unused UnityEngine.Old import is removed together with its line
		/// ending.
		/// </summary>
		[Fact]
		public void MoveToNamespaceQualifiesTheTypeAndDropsTheUnusedImport()
		{
			var text = "import UnityEngine\nimport UnityEngine.Old\n\nclass Player(MonoBehaviour):\n    tracker as Tracker\n    def Update():\n        t as Tracker = Tracker()\n";

			var updated = Update(text, c => c.MoveToNamespace.Add(new MoveToNamespaceConfig { Source = new TypeReferenceSpec(null, "UnityEngine.Old", "Tracker"), Target = "UnityEngine" }));

			Assert.Equal("import UnityEngine\n\nclass Player(MonoBehaviour):\n    tracker as UnityEngine.Tracker\n    def Update():\n        t as UnityEngine.Tracker = UnityEngine.Tracker()\n", updated);
		}

		[Fact]
		public void DeprecatedComponentPropertyGetterBecomesGetComponent()
		{
			var updated = Update(Header + "        rigidbody.mass = 2\n", c => c.PropertiesToReplace.Add(RigidbodyGetter));

			Assert.Equal(Header + "        GetComponent[of Rigidbody]().mass = 2\n", updated);
		}

		[Fact]
		public void MemberReferencesAreReplaced()
		{
			// Covers five shapes: a rename in place, and a static call moved to another class and
			// written fully qualified. A method becomes a property read, losing its parentheses,
			// and a property becomes a call, gaining them. A method becomes an extension method,
			// which adds an import at the top. The GetComponent line matches no rule and must not
			// change.
			var text = Header + "        transform.RotateOld(5)\n        Application.LoadLevel(\"Main\")\n        active = gameObject.GetActive()\n        children = transform.childCountOld\n        transform.ResetOld()\n        p = GetComponent[of Player]()\n";

			string updated = null;
			var log = ErrorOutput(() => updated = Update(text, c =>
			{
				c.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.Transform", "RotateOld", "System.Single"), Method("UnityEngine.Transform", "Rotate", "System.Single")));
				c.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.Application", "LoadLevel", "System.String"), Method("UnityEngine.SceneManagement.SceneManager", "LoadScene", "System.String")));
				c.MemberReferencesToReplace.Add(Replacement(Method("UnityEngine.GameObject", "GetActive"), new MemberReferenceSpec("UnityEngine.GameObject".ParseType(), "activeSelf")));
				c.MemberReferencesToReplace.Add(Replacement(new MemberReferenceSpec("UnityEngine.Transform".ParseType(), "childCountOld"), Method("UnityEngine.Transform", "GetChildCount")));
				// Only this entry forces another round; its target's first parameter is the
				// Transform the call was made on.
				c.MemberReferencesToReplace.Add(new MemberReferenceReplacementConfig { Source = Method("UnityEngine.Transform", "ResetOld"), Target = Method("UnityEngine.Extensions.TransformExtensions", "Reset", "UnityEngine.Transform"), ForceUpdateRound = true });
			}));

			Assert.Equal("import UnityEngine.Extensions\n" + Header + "        transform.Rotate(5)\n        UnityEngine.SceneManagement.SceneManager.LoadScene(\"Main\")\n        active = gameObject.activeSelf\n        children = transform.GetChildCount()\n        transform.Reset()\n        p = GetComponent[of Player]()\n", updated);
			// The second pass binds the written extension call through the import the first one added.
			Assert.DoesNotContain("BCE0019", log);
		}

		[Fact]
		public void MethodIsRetargetedOntoItsFirstArgument()
		{
			// The first argument, whatever its form (indexer, constructor call, cast,
			// parenthesized as), is copied as written to become the receiver, and gameObject takes
			// its place.
			var updated = Update(Header + "        gameObject.SampleAnimation(clip, 1)\n        gameObject.SampleAnimation(clips[0], 1)\n        gameObject.SampleAnimation(AnimationClip(), 1)\n        gameObject.SampleAnimation(cast(AnimationClip, clips[0]), 1)\n        gameObject.SampleAnimation((clips[0] as AnimationClip), 1)\n", c => c.MethodRetargets.Add(Replacement(Method("UnityEngine.GameObject", "SampleAnimation", "UnityEngine.AnimationClip", "System.Single"), Method("UnityEngine.AnimationClip", "SampleAnimation", "UnityEngine.GameObject", "System.Single"))));

			Assert.Equal(Header + "        clip.SampleAnimation(gameObject, 1)\n        clips[0].SampleAnimation(gameObject, 1)\n        AnimationClip().SampleAnimation(gameObject, 1)\n        cast(AnimationClip, clips[0]).SampleAnimation(gameObject, 1)\n        (clips[0] as AnimationClip).SampleAnimation(gameObject, 1)\n", updated);
		}

		[Fact]
		public void TypeReferencesAreReplaced()
		{
			// Every position OldWidget occupies must be renamed, since the expectation is a plain
			// text replace; the import already covers Widget, so nothing is qualified.
			var text = "import UnityEngine\n\nclass Player(MonoBehaviour):\n    widget as OldWidget\n    def Update(p as OldWidget):\n        x as OldWidget = OldWidget()\n        c = GetComponent[of OldWidget]()\n        t = typeof(OldWidget)\n";

			var updated = Update(text, c => c.TypesToReplace.Add(new TypeReplacementConfig { Source = "UnityEngine.OldWidget".ParseType(), Target = "UnityEngine.Widget".ParseType() }));

			Assert.Equal(text.Replace("OldWidget", "Widget"), updated);
		}

		[Fact]
		public void StringBasedAddComponentIsMadeGenericOrRedirected()
		{
			// A string literal becomes the generic overload. Any other argument redirects the call
			// to APIUpdaterRuntimeHelpers with the receiver, self where it was implicit, and a
			// "file(line,column)" of the statement. The argument text is copied unchanged, even
			// across a \r\n break.
			var text = Header + "        gameObject.AddComponent(\"Rigidbody\")\n        gameObject.AddComponent(name.Trim())\n        t = typeof(Rigidbody)\n        GetComponent(t)\n        gameObject.AddComponent((\r\n            name as string).Trim())\n";

			var updated = Update(text, c =>
			{
				c.StringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = Method("UnityEngine.GameObject", "AddComponent", "System.String") });
				c.StringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = Method("UnityEngine.Component", "GetComponent", "System.Type") });
			});

			Assert.Equal(Header + "        gameObject.AddComponent[of Rigidbody]()\n        UnityEngine.Internal.APIUpdaterRuntimeHelpers.AddComponent(gameObject, \"Player.boo(6,9)\", name.Trim())\n        t = typeof(Rigidbody)\n        UnityEngine.Internal.APIUpdaterRuntimeHelpers.GetComponent(self, \"Player.boo(8,9)\", t)\n        UnityEngine.Internal.APIUpdaterRuntimeHelpers.AddComponent(gameObject, \"Player.boo(9,9)\", (\r\n            name as string).Trim())\n", updated);
		}

		[Fact]
		public void RemovedMemberKeepsReceiverAndArgumentsAsAssignments()
		{
			// Each receiver and argument becomes its own assignment, named member_line_column from
			// the node's recorded position. Per the expected text, gameObject gets 20 (where
			// Legacy starts), Mathf.Abs(count) gets 36 (its parenthesis) and count its own start,
			// 45.
			var updated = Update(Header + "        gameObject.Legacy(Mathf.Abs(count))\n        cast(GameObject, gameObject).Legacy(count)\n", c => c.MemberReferencesToRemove.Add(new MemberReferenceRemovalConfig { Source = Method("UnityEngine.GameObject", "Legacy", "System.Int32") }));

			Assert.Equal(Header + "        Legacy_5_20 = gameObject\n        Legacy_5_36 = Mathf.Abs(count)\n        Legacy_6_38 = cast(GameObject, gameObject)\n        Legacy_6_45 = count\n", updated);
		}

		[Fact]
		public void SignatureChangeDeletesPlainArgumentsAndHoistsOthers()
		{
			// Argument 1 is dropped: literals (2, 0.5) are deleted, and anything else is hoisted
			// into a Move_line_column assignment before the statement. Hoisted text keeps its
			// parentheses, and a "(" inside a string does not disturb the span. The kept (count +
			// 1) is untouched. Dropping both SampleAnimation arguments hoists even gameObject.
			var text = Header + "        transform.Move(1, 2)\n        transform.Move(1, Mathf.Abs(count))\n        transform.Move(1, Fire())\n        transform.Move(1, 0.5)\n        transform.Move(1, name.Length * Mathf.Abs(count))\n        transform.Move(1, (count + 1) * 2)\n        transform.Move(1, count * (count + 2))\n        transform.Move((count + 1), 3)\n        transform.Move(1, count * \"(\".Length)\n        transform.Move(1, cast(single, Mathf.Abs(count)))\n        transform.Move(1, Nothing())\n        clip.SampleAnimation(gameObject, Fire())\n    def Fire():\n        return 1\n";

			var updated = Update(text, c =>
			{
				c.MethodSignatureChanges.Add(new MethodSignatureChangeConfig { Source = Method("UnityEngine.Transform", "Move", "System.Single", "System.Single"), Removals = new[] { 1 } });
				c.MethodSignatureChanges.Add(new MethodSignatureChangeConfig { Source = Method("UnityEngine.AnimationClip", "SampleAnimation", "UnityEngine.GameObject", "System.Single"), Removals = new[] { 0, 1 } });
			});

			Assert.Equal(Header + "        transform.Move(1)\n        Move_6_36 = Mathf.Abs(count)\n        transform.Move(1)\n        Move_7_31 = Fire()\n        transform.Move(1)\n        transform.Move(1)\n        Move_9_27 = name.Length * Mathf.Abs(count)\n        transform.Move(1)\n        Move_10_27 = (count + 1) * 2\n        transform.Move(1)\n        Move_11_27 = count * (count + 2)\n        transform.Move(1)\n        transform.Move((count + 1))\n        Move_13_27 = count * \"(\".Length\n        transform.Move(1)\n        Move_14_27 = cast(single, Mathf.Abs(count))\n        transform.Move(1)\n        Move_15_34 = Nothing()\n        transform.Move(1)\n        SampleAnimation_16_30 = gameObject\n        SampleAnimation_16_46 = Fire()\n        clip.SampleAnimation()\n    def Fire():\n        return 1\n", updated);
		}

		[Fact]
		public void ForcedUpdateRoundRunsAnotherPass()
		{
			// AddComponent("OldWidget") first becomes AddComponent[of OldWidget](); only the
			// forced round lets the type rule rename it.
			var updated = Update(Header + "        gameObject.AddComponent(\"OldWidget\")\n", c =>
			{
				c.StringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = Method("UnityEngine.GameObject", "AddComponent", "System.String"), ForceUpdateRound = true });
				c.TypesToReplace.Add(new TypeReplacementConfig { Source = "UnityEngine.OldWidget".ParseType(), Target = "UnityEngine.Widget".ParseType() });
			});

			Assert.Equal(Header + "        gameObject.AddComponent[of Widget]()\n", updated);

			// Here only the Legacy removal forces, yet Widget still appears: one forcing rule
			// firing sends the whole file round again, while non-forcing RotateOld is applied in
			// the first pass.
			updated = Update(Header + "        gameObject.Legacy(count)\n        transform.RotateOld(5)\n        gameObject.AddComponent(\"OldWidget\")\n", c =>
			{
				c.MemberReferencesToRemove.Add(new MemberReferenceRemovalConfig { Source = Method("UnityEngine.GameObject", "Legacy", "System.Int32"), ForceUpdateRound = true });
				c.MemberReferencesToRemove.Add(new MemberReferenceRemovalConfig { Source = Method("UnityEngine.Transform", "RotateOld", "System.Single") });
				c.StringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = Method("UnityEngine.GameObject", "AddComponent", "System.String") });
				c.TypesToReplace.Add(new TypeReplacementConfig { Source = "UnityEngine.OldWidget".ParseType(), Target = "UnityEngine.Widget".ParseType() });
			});

			Assert.Equal(Header + "        Legacy_5_20 = gameObject\n        Legacy_5_27 = count\n        RotateOld_6_19 = transform\n        RotateOld_6_29 = 5\n        gameObject.AddComponent[of Widget]()\n", updated);
		}
	}
}
