/*
 * Pins down what the job tests rest on: spec matching, how ReplacementCollector combines inserts,
 * replacements and moves, hoist order, and when a type is qualified or an import kept. Apply
 * records edits on a one-line a.boo and returns the applied text. Range and At use 1-based
 * columns, and a range includes its end column.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using Boo.Lang.Compiler.Ast;
using BooUpdater;
using Xunit;
using static BooUpdaterTests.Scripts;

namespace BooUpdaterTests
{
	/// <summary>
	/// The rules the jobs rest on: spec matching, the collector's edit semantics, qualification and
	/// import removal.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void TypeSpecsCompareWhatBothSidesName()
		{
			// A null first field on the matching spec accepts any value; a set one must be equal.
			// A nested type matches only a spec naming its declaring type.
			var rigidbody = new TypeReferenceSpec(null, "UnityEngine", "Rigidbody");

			Assert.True(rigidbody.Matches(new TypeReferenceSpec("UnityEngine", "UnityEngine", "Rigidbody")));
			Assert.False(new TypeReferenceSpec("Other", "UnityEngine", "Rigidbody").Matches(new TypeReferenceSpec("UnityEngine", "UnityEngine", "Rigidbody")));
			Assert.False(rigidbody.Matches(new TypeReferenceSpec(null, "UnityEngine.Old", "Rigidbody")));
			Assert.False(rigidbody.Matches(null));
			Assert.True("A.Outer+Inner".ParseType().Matches(new TypeReferenceSpec(null, "A", "Inner") { DeclaringType = new TypeReferenceSpec(null, "A", "Outer") }));
			Assert.False("A.Outer+Inner".ParseType().Matches(new TypeReferenceSpec(null, "A", "Inner")));
		}

		[Fact]
		public void MemberSpecsMatchWildcardsAndNamedParameters()
		{
			var move = Method("UnityEngine.Transform", "Move", "System.Single", "System.Single");

			// "*" with null parameters and true matches any member of the type. Otherwise the
			// parameter count, the parameter list and the declaring type must agree.
			Assert.True(new MemberReferenceSpec("UnityEngine.Transform".ParseType(), "*", null, true).Matches(move));
			Assert.False(Method("UnityEngine.Transform", "Move", "System.Single").Matches(move));
			Assert.False(new MemberReferenceSpec("UnityEngine.Transform".ParseType(), "Move").Matches(move));
			Assert.False(Method("UnityEngine.Rigidbody", "Move", "System.Single", "System.Single").Matches(move));
		}

		[Fact]
		public void WildcardReplacementKeepsTheMemberName()
		{
			var updated = Update(Header + "        Application.LoadLevel(\"Main\")\n", c => c.MemberReferencesToReplace.Add(Replacement(new MemberReferenceSpec("UnityEngine.Application".ParseType(), "*", null, true), new MemberReferenceSpec("UnityEngine.SceneManagement.SceneManager".ParseType(), "*", null, true))));

			// Only the type changes; LoadLevel keeps its name and the new type is qualified.
			Assert.Equal(Header + "        UnityEngine.SceneManagement.SceneManager.LoadLevel(\"Main\")\n", updated);
		}

		static string Apply(string text, Action<ReplacementCollector, LexicalInfo> record)
		{
			var collector = new ReplacementCollector(4);
			record(collector, new LexicalInfo("a.boo"));
			return collector.ApplyOn(new[] { new SourceFile("a.boo", text) }).Single().Contents;
		}

		static SourceRange Range(int start, int end)
		{
			return new SourceRange(1, start, 1, end);
		}

		static SourcePosition At(int column)
		{
			return new SourcePosition(1, column);
		}

		[Fact]
		public void InsertsKeepTheirOrderAndComeBeforeAReplacementAtTheirPosition()
		{
			// Columns 2 to 3 ("bc") become X, and both inserts land before it in recording order.
			var updated = Apply("abcdef", (c, id) =>
			{
				c.Replace(Range(2, 3), "X", id);
				c.Insert(At(2), "1", id);
				c.Insert(At(2), "2", id);
			});

			Assert.Equal("a12Xdef", updated);
		}

		[Fact]
		public void MovedTextCarriesTheEditsInsideIt()
		{
			// Columns 5 to 8 ("two ") move before the period. The "<" insert, recorded before the
			// move, stays put. The "[" insert, recorded after, travels with the text, as does W.
			var updated = Apply("one two three.", (c, id) =>
			{
				c.Insert(At(5), "<", id);
				c.Move(Range(5, 8), At(14), id);
				c.Insert(At(5), "[", id);
				c.Replace(Range(6, 6), "W", id);
			});

			Assert.Equal("one <three[tWo .", updated);
		}

		[Fact]
		public void TwoAdjacentHoistedArgumentsBecomeTwoStatements()
		{
			var updated = Update(Header + "        transform.Move(Mathf.Abs(1), Mathf.Abs(2))\n", c => c.MethodSignatureChanges.Add(new MethodSignatureChangeConfig { Source = Method("UnityEngine.Transform", "Move", "System.Single", "System.Single"), Removals = new[] { 0, 1 } }));

			// Hoists keep argument order; 33 and 47 are the columns of each call's parenthesis.
			Assert.Equal(Header + "        Move_5_33 = Mathf.Abs(1)\n        Move_5_47 = Mathf.Abs(2)\n        transform.Move()\n", updated);
		}

		[Fact]
		public void ReplacementTypeIsQualifiedWhenNotImportedOrHiddenByAScriptClass()
		{
			Action<ConfigurationProvider> widgetRule = c => c.TypesToReplace.Add(new TypeReplacementConfig { Source = "UnityEngine.OldWidget".ParseType(), Target = "UnityEngine.Widget".ParseType() });

			// No import covers Widget here, and below, the script's own Widget would win, so both
			// are qualified.
			Assert.Equal("class Player(UnityEngine.MonoBehaviour):\n    widget as UnityEngine.Widget\n", Update("class Player(UnityEngine.MonoBehaviour):\n    widget as UnityEngine.OldWidget\n", widgetRule));
			Assert.Equal("import UnityEngine\n\nclass Widget:\n    size as int\n\nclass Player(MonoBehaviour):\n    widget as UnityEngine.Widget\n", Update("import UnityEngine\n\nclass Widget:\n    size as int\n\nclass Player(MonoBehaviour):\n    widget as OldWidget\n", widgetRule));
		}

		[Fact]
		public void ImportStaysWhileAnotherTypeOfItsNamespaceIsUsed()
		{
			var text = "import UnityEngine\nimport UnityEngine.SceneManagement\n\nclass Player(MonoBehaviour):\n    def Update():\n        t as Tracker = Tracker()\n        SceneManager.LoadScene(\"Main\")\n";

			var updated = Update(text, c => c.MoveToNamespace.Add(new MoveToNamespaceConfig { Source = new TypeReferenceSpec(null, "UnityEngine.SceneManagement", "Tracker"), Target = "UnityEngine" }));

			// SceneManager still needs the SceneManagement import, so it stays.
			Assert.Equal(text.Replace("as Tracker = Tracker()", "as UnityEngine.Tracker = UnityEngine.Tracker()"), updated);
		}
	}
}
