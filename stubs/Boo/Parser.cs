// Stand-in for the Boo compiler: lexer and parser for the subset of Boo that the updater meets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Boo.Lang.Compiler.Ast;

namespace Boo.Lang.Compiler.Steps
{
	// Parses each input into a module; a syntax error (BCE0043) skips its line.
	public class Parsing : AbstractCompilerStep
	{
		public override void Run()
		{
			foreach (var input in Context.Parameters.Input)
			{
				using (var reader = input.Open())
					Context.CompileUnit.Modules.Add(new Parser(input.Name, reader.ReadToEnd(), Context.Errors).ParseModule());
			}
		}
	}

	enum TokenKind
	{
		Name, Integer, Double, String, Symbol, Newline, Indent, Dedent, End
	}

	sealed class Token
	{
		public TokenKind Kind;
		public string Text;
		public int Line, Column;
		public override string ToString() => Kind == TokenKind.String ? "string" : Text ?? Kind.ToString();
	}

	sealed class ParseException : Exception
	{
		public ParseException(Token token, string message) : base(message)
		{
			Token = token;
		}

		public Token Token { get; }
	}

	sealed class Parser
	{
		/// <summary>
		/// Boo reserves more words than these, such as while, unless, elif, try, raise and yield;
		/// this stub treats them as plain names, so they parse as references or identifiers.
		/// </summary>
		static readonly HashSet<string> Keywords = new HashSet<string>
		{
			"and", "as", "class", "def", "else", "for", "if", "import", "in", "not", "or", "pass", "return", "cast", "typeof", "of"
		};

		static readonly string[] Operators = { "=", "+", "-", "*", "/", "==", "!=", "<", ">", "<=", ">=", "and", "or" };

		readonly string _fileName;
		readonly string _text;
		readonly CompilerErrorCollection _errors;
		readonly List<Token> _tokens = new List<Token>();
		int _position;

		public Parser(string fileName, string text, CompilerErrorCollection errors)
		{
			_fileName = fileName;
			_text = text ?? string.Empty;
			_errors = errors;
		}

		void Error(int line, int column, string message) => _errors.Add(new CompilerError("BCE0043", new LexicalInfo(_fileName, line, column), message));

		LexicalInfo At(Token token) => new LexicalInfo(_fileName, token.Line, token.Column);

		void Add(TokenKind kind, string text, int line, int column) => _tokens.Add(new Token { Kind = kind, Text = text, Line = line, Column = column });

		/// <summary>
		/// Boo also lexes hex literals and triple-quoted and interpolated strings, which this regex
		/// does not. "0x10" becomes the integer 0 followed by the name x10. A "%" matches only the
		/// final catch-all branch, which sets no named group, so Tokenize reports it as an
		/// unexpected char.
		/// </summary>
		static readonly Regex Lexer = new Regex(@"(?<nl>\r\n?|\n)|(?<ws>[ \t]+)|(?<c>(#|//)[^\r\n]*)|(?<Name>[\p{L}_][\p{L}\d_]*)|(?<Double>\d+\.\d+[fF]?|\d+[fF])|(?<Integer>\d+)|(?<String>'(\\.|[^'\\\r\n])*'?|""(\\.|[^""\\\r\n])*""?)|(?<Symbol>[=!<>]=|[()\[\],.:=+*/<>-])|.");

		// INDENT/DEDENT come from the leading whitespace of lines outside brackets; a tab jumps to the next stop of 4.
		void Tokenize()
		{
			var indents = new Stack<int>();
			indents.Push(0);
			int line = 1, column = 1, depth = 0;
			var lineStart = true;
			for (var match = Lexer.Match(_text); match.Success; match = match.NextMatch())
			{
				var text = match.Value;
				if (match.Groups["nl"].Success)
				{
					if (depth == 0 && !lineStart)
						Add(TokenKind.Newline, null, line, column);
					lineStart = depth == 0;
					line++;
					column = 1;
					continue;
				}
				var start = column;
				foreach (var c in text)
					column = c == '\t' ? ((column - 1) / 4 + 1) * 4 + 1 : column + 1;
				if (match.Groups["ws"].Success || match.Groups["c"].Success)
					continue;
				if (lineStart)
				{
					lineStart = false;
					while (start - 1 < indents.Peek())
					{
						indents.Pop();
						Add(TokenKind.Dedent, null, line, start);
					}
					if (start - 1 > indents.Peek())
					{
						indents.Push(start - 1);
						Add(TokenKind.Indent, null, line, start);
					}
				}
				var kind = Enum.GetNames<TokenKind>().FirstOrDefault(name => match.Groups[name].Success);
				if (kind == null)
				{
					Error(line, start, "Unexpected char: '" + text + "'.");
					continue;
				}
				if (kind == "String")
				{
					if (text.Length < 2 || text[text.Length - 1] != text[0])
						Error(line, start, "Unterminated string literal.");
					text = Regex.Replace(text.Substring(1, Math.Max(0, text.Length - 2)), @"\\(.)", m => Escapes.TryGetValue(m.Groups[1].Value[0], out var e) ? e.ToString() : m.Groups[1].Value);
				}
				if (kind == "Symbol")
					depth = Math.Max(0, depth + (text == "(" || text == "[" ? 1 : text == ")" || text == "]" ? -1 : 0));
				Add(Enum.Parse<TokenKind>(kind), kind == "Double" ? text.TrimEnd('f', 'F') : text, line, start);
			}
			if (!lineStart)
				Add(TokenKind.Newline, null, line, column);
			for (; indents.Count > 1; indents.Pop())
				Add(TokenKind.Dedent, null, line, column);
			Add(TokenKind.End, null, line, column);
		}

		static readonly Dictionary<char, char> Escapes = new Dictionary<char, char> { { 'n', '\n' }, { 't', '\t' }, { 'r', '\r' }, { '0', '\0' }, { 'a', '\a' }, { 'b', '\b' }, { 'f', '\f' }, { 'v', '\v' } };


		Token Peek(int offset = 0) => _tokens[Math.Min(_position + offset, _tokens.Count - 1)];

		Token Next()
		{
			var token = Peek();
			if (_position < _tokens.Count - 1)
				_position++;
			return token;
		}

		bool IsSymbol(string symbol, int offset = 0) => Peek(offset).Kind == TokenKind.Symbol && Peek(offset).Text == symbol;
		bool IsKeyword(string keyword, int offset = 0) => Peek(offset).Kind == TokenKind.Name && Peek(offset).Text == keyword;
		bool IsIdentifier(int offset = 0) => Peek(offset).Kind == TokenKind.Name && !Keywords.Contains(Peek(offset).Text);

		ParseException Unexpected() => new ParseException(Peek(), "Unexpected token: " + Peek() + ".");

		Token Expect(string symbol)
		{
			if (!IsSymbol(symbol) && !IsKeyword(symbol))
				throw Unexpected();
			return Next();
		}

		bool Accept(string symbol)
		{
			if (!IsSymbol(symbol) && !IsKeyword(symbol))
				return false;
			Next();
			return true;
		}

		// Parses comma-separated items up to the closing symbol, which it consumes.
		void ParseList(string close, Action parseItem)
		{
			while (!Accept(close))
			{
				parseItem();
				if (!IsSymbol(close))
					Expect(",");
			}
		}

		Token ExpectIdentifier()
		{
			if (!IsIdentifier())
				throw Unexpected();
			return Next();
		}

		void ExpectIndent()
		{
			if (Peek().Kind != TokenKind.Indent)
				throw Unexpected();
			Next();
		}

		void ExpectEndOfLine()
		{
			if (Peek().Kind == TokenKind.Newline)
				Next();
			else if (Peek().Kind != TokenKind.End && Peek().Kind != TokenKind.Dedent)
				throw Unexpected();
		}

		// Reports the error and skips the line with any block under it.
		void Recover(ParseException e)
		{
			Error(e.Token.Line, e.Token.Column, e.Message);
			var depth = 0;
			while (Peek().Kind != TokenKind.End)
			{
				var kind = Peek().Kind;
				if (kind == TokenKind.Dedent && depth == 0)
					return;
				Next();
				if (kind == TokenKind.Indent)
					depth++;
				else if (kind == TokenKind.Dedent && --depth == 0)
					return;
				else if (kind == TokenKind.Newline && depth == 0 && Peek().Kind != TokenKind.Indent)
					return;
			}
		}


		public Module ParseModule()
		{
			Tokenize();
			var module = new Module { Name = _fileName, LexicalInfo = new LexicalInfo(_fileName, 1, 1) };
			ParseLines(true, () =>
			{
				if (IsKeyword("import"))
					module.Imports.Add(ParseImport());
				else if (Peek().Kind != TokenKind.Newline)
					module.Members.Add(ParseClass(ParseModifiers()));
			});
			return module;
		}

		// Parses lines up to the end of the block or text.
		void ParseLines(bool topLevel, Action parseLine)
		{
			while (Peek().Kind != TokenKind.End && (topLevel || Peek().Kind != TokenKind.Dedent))
			{
				var before = _position;
				try
				{
					parseLine();
				}
				catch (ParseException e)
				{
					Recover(e);
				}
				if (_position == before)
					Next();
			}
			Next();
		}

		Import ParseImport()
		{
			var keyword = Next();
			var name = ExpectIdentifier().Text;
			while (IsSymbol("."))
			{
				Next();
				name += "." + ExpectIdentifier().Text;
			}
			ExpectEndOfLine();
			return new Import { Namespace = name, LexicalInfo = At(keyword) };
		}

		TypeMemberModifiers ParseModifiers()
		{
			var modifiers = TypeMemberModifiers.None;
			while (Peek().Kind == TokenKind.Name && Enum.TryParse(Peek().Text, true, out TypeMemberModifiers modifier) && char.IsLower(Peek().Text[0]) && modifier != TypeMemberModifiers.None)
			{
				modifiers |= modifier;
				Next();
			}
			return modifiers;
		}

		ClassDefinition ParseClass(TypeMemberModifiers modifiers)
		{
			Expect("class");
			var name = ExpectIdentifier();
			var type = new ClassDefinition { Name = name.Text, Modifiers = modifiers, LexicalInfo = At(name) };
			if (Accept("("))
				ParseList(")", () => type.BaseTypes.Add(ParseTypeReference()));
			Expect(":");
			ExpectEndOfLine();
			ExpectIndent();
			ParseLines(false, () => ParseMember(type));
			return type;
		}

		void ParseMember(ClassDefinition type)
		{
			if (Peek().Kind == TokenKind.Newline || IsKeyword("pass"))
			{
				Next();
				return;
			}
			var modifiers = ParseModifiers();
			if (IsKeyword("def"))
			{
				type.Members.Add(ParseMethod(modifiers));
				return;
			}
			if (IsKeyword("class"))
			{
				type.Members.Add(ParseClass(modifiers));
				return;
			}
			var name = ExpectIdentifier();
			var field = new Field { Name = name.Text, Modifiers = modifiers, LexicalInfo = At(name) };
			if (Accept("as"))
				field.Type = ParseTypeReference();
			if (Accept("="))
				field.Initializer = ParseExpression();
			ExpectEndOfLine();
			type.Members.Add(field);
		}

		Method ParseMethod(TypeMemberModifiers modifiers)
		{
			Next();
			var name = ExpectIdentifier();
			var method = new Method { Name = name.Text, Modifiers = modifiers, LexicalInfo = At(name) };
			Expect("(");
			ParseList(")", () =>
			{
				var parameterName = ExpectIdentifier();
				var parameter = new ParameterDeclaration { Name = parameterName.Text, LexicalInfo = At(parameterName) };
				if (Accept("as"))
					parameter.Type = ParseTypeReference();
				method.Parameters.Add(parameter);
			});
			if (Accept("as"))
				method.ReturnType = ParseTypeReference();
			method.Body = ParseBlock();
			return method;
		}

		TypeReference ParseTypeReference()
		{
			if (IsSymbol("("))
			{
				var open = Next();
				var element = ParseTypeReference();
				Expect(")");
				return new ArrayTypeReference { ElementType = element, LexicalInfo = At(open) };
			}
			var first = ExpectIdentifier();
			var name = first.Text;
			while (IsSymbol(".") && Peek(1).Kind == TokenKind.Name)
			{
				Next();
				name += "." + Next().Text;
			}
			if (!IsSymbol("[") || !IsKeyword("of", 1))
				return new SimpleTypeReference { Name = name, LexicalInfo = At(first) };
			var generic = new GenericTypeReference { Name = name, LexicalInfo = At(first) };
			ParseGenericArguments(generic.GenericArguments);
			return generic;
		}

		void ParseGenericArguments(NodeCollection<TypeReference> arguments)
		{
			Next();
			Next();
			ParseList("]", () => arguments.Add(ParseTypeReference()));
		}


		Block ParseBlock()
		{
			Expect(":");
			var block = new Block();
			if (Peek().Kind != TokenKind.Newline)
			{
				ParseStatement(block);
				return block;
			}
			Next();
			ExpectIndent();
			ParseLines(false, () => ParseStatement(block));
			return block;
		}

		void ParseStatement(Block block)
		{
			var token = Peek();
			if (token.Kind == TokenKind.Newline)
			{
				Next();
			}
			else if (Accept("pass"))
			{
				ExpectEndOfLine();
			}
			else if (IsKeyword("return"))
			{
				Next();
				var statement = new ReturnStatement { LexicalInfo = At(token) };
				if (Peek().Kind != TokenKind.Newline && Peek().Kind != TokenKind.End && Peek().Kind != TokenKind.Dedent)
					statement.Expression = ParseExpression();
				ExpectEndOfLine();
				block.Statements.Add(statement);
			}
			else if (IsKeyword("if"))
			{
				Next();
				var statement = new IfStatement { LexicalInfo = At(token), Condition = ParseExpression() };
				statement.TrueBlock = ParseBlock();
				// Boo's elif has no branch here. An "elif y:" line after the true block is parsed
				// as a new statement, where elif is a reference and y then fails ExpectEndOfLine,
				// giving BCE0043.
				if (Accept("else"))
					statement.FalseBlock = ParseBlock();
				block.Statements.Add(statement);
			}
			else if (IsKeyword("for"))
			{
				Next();
				var name = ExpectIdentifier();
				var statement = new ForStatement { LexicalInfo = At(token) };
				statement.Declarations.Add(new Declaration { Name = name.Text, LexicalInfo = At(name) });
				Expect("in");
				statement.Iterator = ParseExpression();
				statement.Block = ParseBlock();
				block.Statements.Add(statement);
			}
			else if (IsIdentifier() && IsKeyword("as", 1))
			{
				Next();
				Next();
				var statement = new DeclarationStatement { LexicalInfo = At(token) };
				statement.Declaration = new Declaration { Name = token.Text, Type = ParseTypeReference(), LexicalInfo = At(token) };
				if (IsSymbol("="))
				{
					statement.AssignLexicalInfo = At(Next());
					statement.Initializer = ParseExpression();
				}
				ExpectEndOfLine();
				block.Statements.Add(statement);
			}
			else
			{
				// Statements Boo supports but this stub does not end up here. With "while x:",
				// while is a reference expression, and ExpectEndOfLine then meets x and throws.
				// Recover reports BCE0043 "Unexpected token: x." and skips the line together with
				// the indented block under it.
				var expression = ParseExpression();
				ExpectEndOfLine();
				block.Statements.Add(new ExpressionStatement { Expression = expression, LexicalInfo = expression.LexicalInfo });
			}
		}

		Expression ParseExpression()
		{
			var left = ParseBinary(0);
			if (!IsSymbol("="))
				return left;
			var op = Next();
			return new BinaryExpression { Operator = BinaryOperatorType.Assign, Left = left, Right = ParseExpression(), LexicalInfo = At(op) };
		}

		// Levels: or, and, comparisons, + - (and `e as T`), * /.
		Expression ParseBinary(int level)
		{
			if (level == 5)
				return ParsePostfix(ParsePrimary());
			var left = ParseBinary(level + 1);
			while (true)
			{
				var token = Peek();
				var op = (BinaryOperatorType)Array.IndexOf(Operators, token.Kind == TokenKind.String ? null : token.Text);
				if (level == 3 && IsKeyword("as"))
				{
					Next();
					left = new TryCastExpression { Target = left, Type = ParseTypeReference(), LexicalInfo = At(token) };
					continue;
				}
				if (op < 0 || level != new[] { 0, 3, 3, 4, 4, 2, 2, 2, 2, 2, 2, 1, 0 }[(int)op] || op == 0)
					return left;
				Next();
				left = new BinaryExpression { Operator = op, Left = left, Right = ParseBinary(level + 1), LexicalInfo = At(token) };
			}
		}

		Expression ParsePostfix(Expression expression)
		{
			while (true)
			{
				var token = Peek();
				if (IsSymbol("."))
				{
					Next();
					var name = Peek().Kind == TokenKind.Name ? Next() : throw Unexpected();
					expression = new MemberReferenceExpression { Target = expression, Name = name.Text, LexicalInfo = At(name) };
				}
				else if (IsSymbol("("))
				{
					Next();
					var invocation = new MethodInvocationExpression { Target = expression, LexicalInfo = At(token) };
					ParseList(")", () => invocation.Arguments.Add(ParseExpression()));
					expression = invocation;
				}
				else if (IsSymbol("[") && IsKeyword("of", 1))
				{
					var generic = new GenericReferenceExpression { Target = expression, LexicalInfo = At(token) };
					ParseGenericArguments(generic.GenericArguments);
					expression = generic;
				}
				else if (IsSymbol("["))
				{
					Next();
					expression = new SlicingExpression { Target = expression, Index = ParseExpression(), LexicalInfo = At(token) };
					Expect("]");
				}
				else
				{
					return expression;
				}
			}
		}

		Expression ParsePrimary()
		{
			var token = Peek();
			var at = At(token);
			switch (token.Kind)
			{
				case TokenKind.String:
					Next();
					return new StringLiteralExpression { Value = token.Text, LexicalInfo = at };
				case TokenKind.Integer:
				case TokenKind.Double:
					Next();
					return Number(token.Text, token.Kind == TokenKind.Double, at);
				case TokenKind.Symbol when token.Text == "-" && (Peek(1).Kind == TokenKind.Integer || Peek(1).Kind == TokenKind.Double):
					Next();
					return Number("-" + Peek().Text, Next().Kind == TokenKind.Double, at);
				case TokenKind.Symbol when token.Text == "(":
					Next();
					var inner = ParseExpression();
					Expect(")");
					return inner;
				case TokenKind.Symbol when token.Text == "[":
					Next();
					var list = new ListLiteralExpression { LexicalInfo = at };
					ParseList("]", () => list.Items.Add(ParseExpression()));
					return list;
				case TokenKind.Name:
					switch (token.Text)
					{
						case "self":
							Next();
							return new SelfLiteralExpression { LexicalInfo = at };
						case "true":
						case "false":
							Next();
							return new BoolLiteralExpression { Value = token.Text == "true", LexicalInfo = at };
						case "null":
							Next();
							return new NullLiteralExpression { LexicalInfo = at };
						case "typeof":
							Next();
							Expect("(");
							var type = ParseTypeReference();
							Expect(")");
							return new TypeofExpression { Type = type, LexicalInfo = at };
						case "cast":
							Next();
							Expect("(");
							var cast = new CastExpression { Type = ParseTypeReference(), LexicalInfo = at };
							Expect(",");
							cast.Target = ParseExpression();
							Expect(")");
							return cast;
					}
					Next();
					if (Keywords.Contains(token.Text))
						throw new ParseException(token, "Unexpected token: " + token + ".");
					return new ReferenceExpression(at, token.Text);
			}
			throw Unexpected();
		}

		Expression Number(string text, bool isDouble, LexicalInfo at)
		{
			if (isDouble)
				return new DoubleLiteralExpression { Value = double.Parse(text, CultureInfo.InvariantCulture), LexicalInfo = at };
			if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
				return new IntegerLiteralExpression { Value = value, LexicalInfo = at };
			Error(at.Line, at.Column, "Integer literal out of range: " + text + ".");
			return new IntegerLiteralExpression { LexicalInfo = at };
		}

	}
}
