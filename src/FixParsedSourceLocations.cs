/*
 * Walks a Boo syntax tree depth first and gives each handled node an EndSourceLocation, and some
 * expressions a new start, by measuring token lengths or by searching the file's text for closing
 * characters. That text comes from a BooDocument that EnsureDocumentInitialized rebuilds whenever
 * the visited node belongs to a different file than the cached one, so handlers that read doc call
 * it first. Most handlers call base before their own work, so the ends of child expressions are
 * already set when a parent reads them. For a call, LastArgumentPositionResolver walks the call to
 * find a position past its last argument, and the first ')' after that position becomes the call's
 * end.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.SourceCode;
using APIUpdater.Framework.Util;
using Boo.Lang.Compiler;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Compiler.TypeSystem.Internal;
using Boo.Lang.Compiler.TypeSystem.Reflection;
using ArrayTypeReference = Boo.Lang.Compiler.Ast.ArrayTypeReference;
using Node = Boo.Lang.Compiler.Ast.Node;

namespace BooUpdater
{
	/// <summary>
	/// End locations set here are inclusive: the end column is that of the last character, computed
	/// as start column plus length minus one.
	/// </summary>
	public class FixParsedSourceLocations : FastDepthFirstVisitor
	{
		/// <summary>
		/// The document for the file currently being visited. It is shared with subclasses and
		/// replaced whenever a node from another file is reached.
		/// </summary>
		protected BooDocument doc;

		/// <summary>
		/// Handed to every BooDocument built from a source file.
		/// </summary>
		readonly int tabSize;
		/// <summary>
		/// Keyed by LexicalInfo.FileName. A node whose file has no entry makes the dictionary
		/// indexer throw KeyNotFoundException.
		/// </summary>
		readonly Dictionary<string, SourceFile> sources;
		IAPIUpdaterListener listener;
		/// <summary>
		/// Supplies the separators and the array type naming used when locating type names in the
		/// text.
		/// </summary>
		protected BooBasedLanguageTraits traits = new BooBasedLanguageTraits();
		// A double literal as written: "2.0", "1.5f", "-1.5".
		static readonly Regex WrittenDouble = new Regex(@"\G-?\d+(\.\d+)?[fF]?");

		/// <summary>
		/// No document is built here. The first handler that needs text builds it from the node it
		/// visits.
		/// </summary>
		public FixParsedSourceLocations(int tabSize, Dictionary<string, SourceFile> sources, IAPIUpdaterListener listener)
		{
			this.tabSize = tabSize;
			this.sources = sources;
			this.listener = listener;
		}

		public override void OnImport(Import node)
		{
			EnsureDocumentInitialized(node);
			// The search starts "Import".Length plus the namespace length columns past the node
			// start, so it skips the keyword and the name. The separator found there becomes the
			// import's end. No base call is made, so children of the import are not visited.
			var namespacePos = doc.FindNext(node.LexicalInfo.OffsetedBy(0, "Import".Length + node.Namespace.Length), traits.ImportSeparator);
			node.EndSourceLocation = namespacePos;
		}

		public override void OnMethodInvocationExpression(MethodInvocationExpression node)
		{
			// Visiting children first lets the resolver rely on the ends already fixed for binary
			// and cast arguments.
			base.OnMethodInvocationExpression(node);
			// Eval calls are left alone. Their positions come from other handlers.
			if(node.Target.Entity == BuiltinFunction.Eval)
				return;
			// Calls bound to InitValueType are skipped as well and keep whatever end they had.
			if(node.Target.Entity == BuiltinFunction.InitValueType)
				return;
			EnsureDocumentInitialized(node);
			// This is just past the last argument, or the call's own start when the call has no
			// arguments or targets a constructor.
			var start = StartPointFor(doc, node);
			// Null means no resolver handler matched the last argument. The node is annotated so
			// later steps can tell that its end was not fixed, and its end is left unchanged.
			if(start == null)
			{
				listener.Log(LogLevel.Info, "Could not find position to start search for ')' in expression: '{0} {1}'",
					node.LexicalInfo.FileName, node.ParentNode.ToString());
				node.Annotate(BooUpdaterAnnotations.SourceLocationFixFailure);
				return;
			}
			// Because the start is already past the last argument, including that argument's own
			// parentheses, the first ')' found is this call's closing parenthesis.
			node.EndSourceLocation = doc.FindNext(start, ')');
		}


		public override void OnCastExpression(CastExpression node)
		{
			base.OnCastExpression(node);
			// cast(T, e) starts at its keyword and ends at the ')' after its target.
			if (!node.Target.EndSourceLocation.IsValid)
				return;
			EnsureDocumentInitialized(node);
			// For example, a target ending at column 12 starts the search at column 13, and the
			// first ')' found there ends the cast.
			node.EndSourceLocation = doc.FindNext(new LexicalInfo("", node.Target.EndSourceLocation.Line, node.Target.EndSourceLocation.Column + 1), ')');
		}

		public override void OnTryCastExpression(TryCastExpression node)
		{
			base.OnTryCastExpression(node);
			// e as T starts where its target's root starts and ends where its type ends.
			var targetRoot = node.Target.FindExpressionRoot();
			// For a.b as T the start becomes that of a. When there is no root, the target's own
			// start is used.
			node.LexicalInfo = targetRoot != null ? targetRoot.LexicalInfo : node.Target.LexicalInfo;
			if (!node.Type.EndSourceLocation.IsValid)
			{
				// With no end for the type, only the start can be adjusted, and only when the cast
				// is the target of a member reference.
				FixCastLexicalInfo(node, node.Target.LexicalInfo);
				return;
			}
			node.EndSourceLocation = node.Type.EndSourceLocation;
			TakeInParentheses(node);
		}

		public override void OnSimpleTypeReference(SimpleTypeReference node)
		{
			// Unbound type references get no end.
			if (node.Entity == null) return;

			string normalizedName = node.Name;
			// Entity is only ExternalType when the type is in a referenced .dll
			var externalType = node.Entity as ExternalType;
			if (externalType != null)
				normalizedName = externalType.ActualType.FullName.NormalizedAsCSharpInnerClassName();

			EnsureDocumentInitialized(node);
			var typeNameComparisonStart = node.LexicalInfo;
			// The full name is tried first and then shorter suffixes of it, so both qualified and
			// unqualified spellings in the source are found.
			var endSourceLocation = EndSourceLocationForTypeName(normalizedName, typeNameComparisonStart, 0);
			if (endSourceLocation == null)
			{
				return;
			}
			node.EndSourceLocation = endSourceLocation;
		}

		public override void OnReferenceExpression(ReferenceExpression node)
		{
			// A reference that is a value type instantiation gets its start and end from
			// HandleValueTypeInstantiation, and the plain length rule is skipped.
			if (HandleValueTypeInstantiation(node)) return;
			// For example, "foo" at column 5 ends at column 7.
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + node.Name.Length - 1);
		}

		public override void OnLocal(Local node)
		{
			base.OnLocal(node);
			var internalLocal = (InternalLocal)node.Entity;
			// Only locals declared with an explicit type have type text to locate.
			if (!internalLocal.IsExplicit) return;

			EnsureDocumentInitialized(node);
			// The type text starts at the token after the declaration separator that follows the
			// name. If there is no such token, nothing is annotated.
			var typeNameComparisonStart = doc.TokenSourceLocationFollowing(node.LexicalInfo.OffsetedBy( 0, node.Name.Length), traits.VarDeclarationSeparator);
			if(typeNameComparisonStart == null) return;
			// Each helper returns null when it does not apply: an external type's full name comes
			// first, then an array element name, then the declared text when type resolution
			// failed. The last fallback is an empty name.
			var externalTypeName = ExternalTypeName(internalLocal) 
				?? ArrayElementTypeName(internalLocal) 
				?? OriginalDeclarationTypeName(internalLocal)
				?? string.Empty;
			// For array declarations, the found end is shifted by the traits' array offset.
			var columnOffset = internalLocal.OriginalDeclaration.Type is ArrayTypeReference ? traits.ArrayReferenceTypeNameOffset : 0;
			var endSourceLocation = EndSourceLocationForTypeName(externalTypeName, 
				new LexicalInfo(string.Empty, typeNameComparisonStart.Line, typeNameComparisonStart.Column), columnOffset);
			// The type's span is stored as an annotation on the local rather than as the local's
			// own end, and its end may be null when no spelling of the name was found.
			node.Annotate(node, new TokenSourceLocation(typeNameComparisonStart, endSourceLocation));
		}

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			base.OnMemberReferenceExpression(node);
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + node.Name.Length - 1);
		}

		public override void OnIntegerLiteralExpression(IntegerLiteralExpression node)
		{
			// The printed value gives the width: 42 at column 10 ends at column 11. A minus sign
			// counts toward the width.
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + node.Value.ToString().Length - 1);
		}

		public override void OnDoubleLiteralExpression(DoubleLiteralExpression node)
		{
			// The value prints shorter than it may be written ("2.0", "1.5f"), so the end is
			// measured on the text.
			EnsureDocumentInitialized(node);
			// \G anchors the match at the literal's offset. If the text there does not match,
			// Length is 0 and the end lands one column before the start.
			var written = WrittenDouble.Match(doc.Text, doc.GetOffset(node.LexicalInfo.Line, node.LexicalInfo.Column)).Length;
			// For example, "1.5f" at column 8 has a written length of 4 and ends at column 11.
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + written - 1);
		}

		public override void OnStringLiteralExpression(StringLiteralExpression node)
		{
			// The value's length plus two quote characters: the value ab at column 3 ends at
			// column 3+2-1+2 = 6, which covers the columns from the opening quote to the closing
			// one.
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + node.Value.Length - 1 + 2);
		}

		public override void OnNullLiteralExpression(NullLiteralExpression node)
		{
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + "null".Length - 1);
		}

		public override void OnBoolLiteralExpression(BoolLiteralExpression node)
		{
			// bool.ToString() gives True or False, which have the same lengths as the keywords
			// true and false.
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + node.Value.ToString().Length - 1);
		}

		public override void OnSelfLiteralExpression(SelfLiteralExpression node)
		{
			base.OnSelfLiteralExpression(node);
			//if 'self' is the only expression inside a member reference expression
			//a hack to make some kind of source location
			if (node.ParentNode.LexicalInfo != node.LexicalInfo)
			{
				// When the parent has the same LexicalInfo, self gets no end here.
				node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, node.LexicalInfo.Column + "self".Length - 1);
			}
		}

		public override void OnListLiteralExpression(ListLiteralExpression node)
		{
			base.OnListLiteralExpression(node);
			EnsureDocumentInitialized(node);
			// The search for ']' starts from the last item's end, whose end base has already set,
			// so brackets inside the items are passed over. An empty literal searches from its own
			// start.
			var start = node.Items.Last != null ?
				new LexicalInfo("", node.Items.Last.EndSourceLocation.Line, node.Items.Last.EndSourceLocation.Column) : node.LexicalInfo;
			node.EndSourceLocation = doc.FindNext(start, ']');
		}

		public override void OnSlicingExpression(SlicingExpression node)
		{
			base.OnSlicingExpression(node);
			EnsureDocumentInitialized(node);
			// The search starts past the index, so brackets inside it are not matched.
			node.EndSourceLocation = doc.FindNext(new LexicalInfo("", node.Index.EndSourceLocation.Line, node.Index.EndSourceLocation.Column + 1), ']');
		}


		public override void OnBinaryExpression(BinaryExpression node)
		{
			base.OnBinaryExpression(node);
			var leftmost = node;
			var current = node;
			// The loop follows Left links only while they are binary expressions. For (a+b)+c, the
			// walk stops at a+b, whose Left operand a starts the whole expression.
			while (current.Left != null)
			{
				current = current.Left as BinaryExpression; 
				if(current == null) break;
				leftmost = current;
			}
			// The expression start is the start of the left operand in the deepest left-nested
			// binary expression: for a.b() + c, that is the start of a. Parentheses are taken in
			// below.
			var leftRoot = leftmost.Left.FindExpressionRoot();
			node.LexicalInfo = leftRoot != null ? leftRoot.LexicalInfo : leftmost.Left.LexicalInfo;

			// This mirrors the left walk: the end is the end of the right operand in the deepest
			// right-nested binary expression.
			var rightmost = node;
			current = node;
			while (current.Right != null)
			{
				current = current.Right as BinaryExpression;
				if (current == null) break;
				rightmost = current;
			}
			node.EndSourceLocation = rightmost.Right.EndSourceLocation;
			// Widening needs both ends, so it runs only when the right operand's end is known.
			if (node.EndSourceLocation.IsValid)
				TakeInParentheses(node);
		}

		public override void OnIfStatement(IfStatement node)
		{
			base.OnIfStatement(node);
			// The else block comes last in the text when there is one, so its end ends the whole
			// if.
			var blockAfterCondition = node.FalseBlock ?? node.TrueBlock;
			// Line -1 marks a block whose end has not been set.
			if (blockAfterCondition.EndSourceLocation.Line != -1)
			{
				node.EndSourceLocation = blockAfterCondition.EndSourceLocation;
				return;
			}

			EnsureDocumentInitialized(node);
			if (blockAfterCondition.LastStatement != null)
				node.EndSourceLocation = blockAfterCondition.LastStatement.GetAncestorOrSelf<Statement>().EndSourceLocation;
			else
				node.EndSourceLocation = doc.FindNext(node.Condition.LexicalInfo, ';');
		}

		public override void OnForStatement(ForStatement node)
		{
			base.OnForStatement(node);
			var statement = node.Block.LastStatement;
			// A loop with an empty body keeps its end unchanged.
			if (statement != null)
				node.EndSourceLocation = statement.EndSourceLocation;
		}

		protected void EnsureDocumentInitialized(Node targetNode)
		{
			// Documents are compared by FullPath but looked up in sources by FileName, so both
			// must belong to the same file.
			if (doc == null || doc.FullPath != targetNode.LexicalInfo.FullPath)
			{
				doc = new BooDocument(sources[targetNode.LexicalInfo.FileName].Contents, tabSize)
					{
						FullPath = targetNode.LexicalInfo.FullPath,
					};
			}
		}

		string ArrayElementTypeName(InternalLocal local)
		{
			var arrayReferenceExpression = local.OriginalDeclaration.Type as ArrayTypeReference;
			return arrayReferenceExpression != null ? traits.ArrayTypeReferenceTypeName(arrayReferenceExpression) : null;
		}

		string OriginalDeclarationTypeName(InternalLocal local)
		{
			// The declared text is used only when type resolution produced an error type.
			return local.Type is Error ? local.OriginalDeclaration.Type.ToString() : null;
		}

		string ExternalTypeName(InternalLocal local)
		{
			var externalType = local.Type as ExternalType;
			return externalType != null ? externalType.ActualType.FullName : null;
		}

		bool HandleValueTypeInstantiation(ReferenceExpression node)
		{
			var valueType = node.ValueTypeInstantiation();
			if (valueType == null) return false;
			var col = node.LexicalInfo.Column;
			EnsureDocumentInitialized(node);
			var offset = doc.GetOffset(node.LexicalInfo.Line, node.LexicalInfo.Column);
			// A '(' at the recorded position means it points at the call's parenthesis rather than
			// at the type name. The name is found by backing up over blanks to the name's last
			// character and then subtracting the name length minus one. For a 7-letter name, "("
			// at offset 20 and a space at 19, the name's last character is at 18 and it starts at
			// 12, so col drops by 8.
			if (doc[offset] == '(')
			{
				var nameStart = doc.FirstNonSpaceBefore(offset - 1) - (valueType.ActualType.Name.Length - 1);
				col = col - (offset - nameStart);
				offset = nameStart;
			}
			var rawReferencePosition = offset;
			var fullName = valueType.ActualType.FullName.NormalizedAsCSharpInnerClassName();
			var lastDot = fullName.LastIndexOf('.');
			// Each written qualifier is stepped over by the length of the matching segment of the
			// full name plus its dot. With full name A.B.C and "B.C" written at offset 10 after a
			// '.' at 9, lastDot is 3 and previousDot is 1, so offset becomes 8, the start of B.
			while (offset > 0 && doc[offset - 1] == '.')
			{
				var previousDot = fullName.LastIndexOf('.', lastDot - 1);
				offset = offset - (lastDot - previousDot);
				lastDot = previousDot;
			}
			// The start moves left by as many columns as the offset moved back over qualifiers.
			node.LexicalInfo = new LexicalInfo(node.LexicalInfo.FileName, node.LexicalInfo.Line, col - (rawReferencePosition - offset));
			// The end is measured from the simple name's column, so it falls on the last character
			// of the type name.
			node.EndSourceLocation = new SourceLocation(node.LexicalInfo.Line, col + valueType.Name.Length - 1);
			return true;
		}

		void FixCastLexicalInfo(Node node, LexicalInfo toBeFixed)
		{
			var parent = node.ParentNode as MemberReferenceExpression;
			if (parent == null) return;
			EnsureDocumentInitialized(node);
			// For (x as T).Foo, the start moves back to the '(' before x.
			var expressionStart = doc.FindPrevious(toBeFixed, '(');
			node.LexicalInfo = new LexicalInfo(node.LexicalInfo.FileName, expressionStart.Line, expressionStart.Column);
		}

		/// <summary>
		/// The parser makes no node for parentheses, so a parenthesized operand at either end of a
		/// binary or try-cast expression leaves its '(' before the start or its ')' past the end.
		/// The range is widened to the pair of each parenthesis in it that has none there, then to
		/// each pair that encloses it, except the '(' of the call that the expression is an
		/// argument of. Parentheses inside string literals are not counted.
		/// </summary>
		void TakeInParentheses(Expression node)
		{
			EnsureDocumentInitialized(node);
			// Both offsets are inclusive, so the scan covers every character of the current range.
			var start = doc.GetOffset(node.LexicalInfo.Line, node.LexicalInfo.Column);
			var end = doc.GetOffset(node.EndSourceLocation.Line, node.EndSourceLocation.Column);
			// open counts '(' in the range not yet closed inside it. close counts ')' in the range
			// that have no '(' inside it.
			int open = 0, close = 0;
			for (var i = start; i <= end; i++)
			{
				if (doc[i] == '"' || doc[i] == '\'')
				{
					// Quoted text is skipped up to its closing quote, and a backslash skips the
					// character after it, so parentheses inside literals are not counted.
					for (var quote = doc[i++]; i < end && doc[i] != quote; i++)
						if (doc[i] == '\\') i++;
				}
				else if (doc[i] == '(')
					open++;
				else if (doc[i] == ')' && open > 0)
					open--;
				else if (doc[i] == ')')
					close++;
			}
			// Between a range and the pairs of its unpaired parentheses stand only blanks and
			// other parentheses.
			for (; close > 0; close--)
				start = doc.Text.LastIndexOf('(', start - 1);
			// Each unclosed '(' is matched by the next ')' after the end. For example, for (a + b)
			// * c the range starts at a, the ')' after b has no '(' in the range, and the start
			// moves back to the '(' before a.
			for (; open > 0; open--)
				end = doc.Text.IndexOf(')', end + 1);
			// The call's start offset is the one '(' that the loop below must not take in.
			var call = node.ParentNode as MethodInvocationExpression;
			var callStart = call != null ? doc.GetOffset(call.LexicalInfo.Line, call.LexicalInfo.Column) : -1;
			// The range grows one pair at a time while a '(' stands just before it, past blanks,
			// and only blanks stand between its end and the next ')'. So ((a + b)) ends up with
			// both pairs taken in.
			while (true)
			{
				var before = doc.FirstNonSpaceBefore(start - 1);
				var after = doc.Text.IndexOf(')', end + 1);
				if (before == callStart || doc[before] != '(' || after == -1 || !string.IsNullOrWhiteSpace(doc.Substring(end + 1, after - end - 1)))
					break;
				start = before;
				end = after;
			}
			// Offsets are converted back to line and column only after all widening, so the start
			// and the end change together.
			var startLocation = doc.OffsetToSourceLocation(start);
			node.LexicalInfo = new LexicalInfo(node.LexicalInfo.FileName, startLocation.Line, startLocation.Column);
			node.EndSourceLocation = doc.OffsetToSourceLocation(end);
		}

		static LexicalInfo StartPointFor(BooDocument document, MethodInvocationExpression node)
		{
			return LastArgumentPositionResolver.Resolve(document, node);
		}

		/// <summary>
		/// Leading qualifiers are dropped one at a time: A.B.C is tried, then B.C, then C. Null
		/// means no suffix was found after comparisonStart. A found end is shifted right by
		/// offsetFoundColumnBy columns.
		/// </summary>
		SourceLocation EndSourceLocationForTypeName(string unnormalizedName, LexicalInfo comparisonStart, int offsetFoundColumnBy)
		{
			var csharpTypeName = unnormalizedName.NormalizedAsCSharpInnerClassName();
			var firstDot = -1;
			do
			{
				csharpTypeName = csharpTypeName.Substring(firstDot + 1);
				var sourceLocation = doc.EndSourceLocationFor(comparisonStart, csharpTypeName);
				if (sourceLocation != null) return sourceLocation.OffsetedBy( 0, offsetFoundColumnBy);
				firstDot = csharpTypeName.IndexOf('.');
			} while (firstDot != -1);
			return null;
		}
	}

	/// <summary>
	/// Every handler overwrites LexicalInfo, so the last assignment made during a walk is the
	/// result. That result points just past the last argument, or at a place from which the next
	/// ')' or ']' closes it. It stays null if no handler runs.
	/// </summary>
	class LastArgumentPositionResolver : FastDepthFirstVisitor
	{
		private readonly BooDocument document;

		public LexicalInfo LexicalInfo {get; private set;}

		/// <summary>
		/// A new resolver is made for each call, so no position carries over between calls. Accept
		/// enters OnMethodInvocationExpression first.
		/// </summary>
		public static LexicalInfo Resolve(BooDocument document, MethodInvocationExpression node)
		{
			var resolver = new LastArgumentPositionResolver(document);
			node.Accept(resolver);
			return resolver.LexicalInfo;
		}

		public override void OnCharLiteralExpression(CharLiteralExpression node)
		{
			base.OnCharLiteralExpression(node);
			this.LexicalInfo = node.LexicalInfo;
		}

		public override void OnHashLiteralExpression(HashLiteralExpression node)
		{
			base.OnHashLiteralExpression(node);
			// The base walk visits the items, but the literal's own start then replaces any
			// position they set.
			this.LexicalInfo = node.LexicalInfo;
		}

		public override void OnArrayLiteralExpression(ArrayLiteralExpression node)
		{
			base.OnArrayLiteralExpression(node);
			// Base has already visited the items. The helper then visits the last item again, or,
			// when there are none, moves past the first ')' after the literal's start.
			HandleArrayAndListLiteralExpression(node, node.Items, ')');
			// An empty literal's position is already past its ')'.
			if (node.Items.Count > 0) this.LexicalInfo = FindPositionAfterClosingParenthesis(this.LexicalInfo);
		}

		public override void OnListLiteralExpression(ListLiteralExpression node)
		{
			// Base is not called here. Only the last item is visited, or an empty list moves past
			// its ']'.
			HandleArrayAndListLiteralExpression(node, node.Items, ']');
		}

		public override void OnBoolLiteralExpression(BoolLiteralExpression node)
		{
			this.LexicalInfo = LiteralEndSourceLocation(node);
		}

		public override void OnStringLiteralExpression (StringLiteralExpression node)
		{
			this.LexicalInfo = LiteralEndSourceLocation(node);
		}

		public override void OnIntegerLiteralExpression (IntegerLiteralExpression node)
		{
			this.LexicalInfo = LiteralEndSourceLocation(node);
		}

		public override void OnDoubleLiteralExpression (DoubleLiteralExpression node)
		{
			this.LexicalInfo = LiteralEndSourceLocation(node);
		}

		public override void OnNullLiteralExpression (NullLiteralExpression node)
		{
			this.LexicalInfo = node.LexicalInfo.OffsetedBy(0, "null".Length);
		}

		public override void OnTypeofExpression (TypeofExpression node)
		{
			this.LexicalInfo = FindPositionAfterClosingParenthesis(node.LexicalInfo);
		}

		public override void OnSelfLiteralExpression (SelfLiteralExpression node)
		{
			this.LexicalInfo = node.LexicalInfo.OffsetedBy (0, "self".Length);
		}

		public override void OnTimeSpanLiteralExpression (TimeSpanLiteralExpression node)
		{
			// The width is that of the literal as printed back as code.
			this.LexicalInfo = node.LexicalInfo.OffsetedBy (0, node.ToCodeString().Length);
		}

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			this.LexicalInfo = node.LexicalInfo.OffsetedBy(0, node.Name.Length);
		}

		public override void OnMethodInvocationExpression(MethodInvocationExpression node)
		{
			// With no arguments, or with a constructor target, the call's start is returned, and
			// the caller's ')' search then begins there.
			if ( node.Arguments.Count == 0 || (node.Target.Entity != null && node.Target.Entity.EntityType == EntityType.Constructor))
			{
				this.LexicalInfo = node.LexicalInfo;
				return;
			}
			var lastArgument = node.Arguments[node.Arguments.Count - 1];
			// A binary or cast expression whose end is known ends past its parentheses and calls.
			if ((lastArgument is BinaryExpression || lastArgument is CastExpression || lastArgument is TryCastExpression) && lastArgument.EndSourceLocation.IsValid)
			{
				// The position is one column past the argument's known end, which already includes
				// any parentheses around it.
				this.LexicalInfo = new LexicalInfo(lastArgument.LexicalInfo.FileName, lastArgument.EndSourceLocation.Line, lastArgument.EndSourceLocation.Column + 1);
				return;
			}
			// The last argument sets the position itself. A nested call in it runs this same
			// method again.
			lastArgument.Accept(this);
			// The loop reaches the rightmost operand, so a trailing nested call is found even when
			// it sits inside a binary expression.
			while (lastArgument is BinaryExpression)
				lastArgument = ((BinaryExpression)lastArgument).Right;
			// A nested call that ends the last argument, alone or as the right operand of a binary
			// expression whose end is not known, ends at its own ')', so the position is moved past
			// it. Otherwise the outer search would stop at the inner parenthesis.
			if(lastArgument is MethodInvocationExpression)
			{
				this.LexicalInfo = FindPositionAfterClosingParenthesis(this.LexicalInfo);
			}
		}

		public override void OnCastExpression(CastExpression node)
		{
			// The search for ')' starts at the cast's type, and the position moves one column past
			// the ')' it finds.
			this.LexicalInfo = FindPositionAfterClosingParenthesis(node.Type.LexicalInfo);
		}

		public override void OnTryCastExpression(TryCastExpression node)
		{
			this.LexicalInfo = FindPositionAfterClosingParenthesis(node.Type.LexicalInfo);
		}

		public override void OnReferenceExpression (ReferenceExpression node)
		{
			this.LexicalInfo = node.LexicalInfo.OffsetedBy(0, node.Name.Length);
		}

		LexicalInfo FindPositionAfterClosingParenthesis(LexicalInfo start)
		{
			return FindPositionAfter(start, ')');
		}

		LexicalInfo FindPositionAfter(LexicalInfo start, char toBeFound)
		{
			var closingPosition = document.FindNext(start, toBeFound);
			// The position returned is one column past the character found.
			return new LexicalInfo(start.FileName, closingPosition.Line, closingPosition.Column + 1);
		}

		private static LexicalInfo LiteralEndSourceLocation(LiteralExpression node)
		{
			// The width is that of the value's printed form, measured from the literal's start.
			return node.LexicalInfo.OffsetedBy(0, node.ValueObject.ToString().Length);
		}

		/// <summary>
		/// Private: resolvers are only made through Resolve.
		/// </summary>
		LastArgumentPositionResolver(BooDocument document)
		{
			this.document = document;
		}

		void HandleArrayAndListLiteralExpression(Node node, ExpressionCollection expressionCollection, char lookFor)
		{
			// With items, the last item sets the position. An empty literal moves past the first
			// lookFor character after its start.
			if(expressionCollection.Count > 0) expressionCollection[expressionCollection.Count - 1].Accept(this);
			else this.LexicalInfo = FindPositionAfter(node.LexicalInfo, lookFor);
		}

	}
}
