/*
 * Compiles a small typed script language into a DraranorScript.Function. Compiler.FromSource
 * tokenizes the source, parses each statement into an AstNode tree by precedence climbing, folds
 * constant subtrees by running them on a scratch DraranorScript.VM, then has each tree emit
 * postfix bytecode into one CodeBuilder. The builder pools deduplicated constants and packs
 * everything into the Function. Types are checked during parsing, and the Compiler's symbol table
 * of declared variables is consulted by both parsing and code emission.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObviTo
{
	/// <summary>
	/// One expression node. A NOP op marks a literal whose value is in the b, i, f or s field
	/// chosen by resultType, and AST_SYMBOL marks a variable named by s. Any other op takes its
	/// operands from lhs, and also from rhs when the op is binary.
	/// </summary>
	public class AstNode {
		public DraranorScript.ValueType resultType;
		public DraranorScript.Op op;
		public bool b;
		public int i;
		public float f;
		public string s;
		public AstNode lhs;
		public AstNode rhs;
		
		public bool IsReference() {
			return op == DraranorScript.Op.AST_SYMBOL;
		}

		public static AstNode Bool(bool value) {
			AstNode node = new AstNode();
			node.resultType = DraranorScript.ValueType.Bool;
			node.b = value;
			return node;
		}

		public static AstNode Int(int value) {
			AstNode node = new AstNode();
			node.resultType = DraranorScript.ValueType.Int;
			node.i = value;
			return node;
		}

		public static AstNode Float(float value) {
			AstNode node = new AstNode();
			node.resultType = DraranorScript.ValueType.Float;
			node.f = value;
			return node;
		}

		public static AstNode String(string value) {
			AstNode node = new AstNode();
			node.resultType = DraranorScript.ValueType.String;
			node.s = value;
			return node;
		}

		public static AstNode Unary(DraranorScript.ValueType resultType, DraranorScript.Op op, AstNode arg) {
			AstNode node = new AstNode();
			node.resultType = resultType;
			node.op = op;
			node.lhs = arg;
			return node;
		}

		public static AstNode Binary(DraranorScript.ValueType resultType, DraranorScript.Op op, AstNode lhs, AstNode rhs) {
			AstNode node = Unary(resultType, op, lhs);
			node.rhs = rhs;
			return node;
		}

		public static AstNode SymbolRef(DraranorScript.ValueType resultType, string name) {
			AstNode node = new AstNode();
			node.op = DraranorScript.Op.AST_SYMBOL;
			node.resultType = resultType;
			node.s = name;
			return node;
		}

		/// <summary>
		/// Folds constants in place: a wholly constant tree collapses into a single literal node,
		/// otherwise only its constant subtrees do. The VM here only serves as an evaluation stack,
		/// so a fresh one per call starts empty.
		/// </summary>
		public void Optimize()
		{
			DraranorScript.VM vm = new DraranorScript.VM(null);
			if (Eval(vm,true)) {
				PopFold(vm);
			}
		}
		
		/// <summary>
		/// Returns true only when this node's value is constant, in which case exactly one value of
		/// resultType is left on the VM stack for that type. On false the stack is left as it was
		/// found. With foldChildren set, constant operands of a non-constant node are collapsed in
		/// place along the way.
		/// </summary>
		bool Eval (DraranorScript.VM vm, bool foldChildren)
		{
			if (op == DraranorScript.Op.NOP) {
				if (resultType == DraranorScript.ValueType.Bool) {
					// Pre-increment keeps each stack pointer on the top element, which PopFold
					// reads and then decrements.
					vm.stack.b[++vm.spb] = b;
				} else if (resultType == DraranorScript.ValueType.Int) {
					vm.stack.i[++vm.spi] = i;
				} else if (resultType == DraranorScript.ValueType.Float) {
					vm.stack.f[++vm.spf] = f;
				} else if (resultType == DraranorScript.ValueType.String) {
					vm.stack.s[++vm.sps] = s;
				}
				// const
				return true;
			} else if (op == DraranorScript.Op.AST_SYMBOL) {
				// may not be const
				return false;
			} else if (op == DraranorScript.Op.V_STORE) {
				if (foldChildren && rhs != null && rhs.Eval(vm, true)) {
					rhs.PopFold(vm);
				}
				// doesn't count as const, though it could be 'folded'
				return false;
				
			}
			
			// A non-constant left side pushed nothing, but the right side may still fold on its
			// own: in x + 2 * 3 the right side becomes the literal 6.
			if (!lhs.Eval(vm, foldChildren)) {
				if (foldChildren && rhs != null && rhs.Eval(vm, true)) {
					rhs.PopFold(vm);
				}
				return false;
			}
			// The left value is already on the stack here. It is taken off again, folded into a
			// literal when asked, so that returning false leaves the stack balanced.
			if (rhs != null && !rhs.Eval(vm, foldChildren)) {
				if (foldChildren) {
					lhs.PopFold(vm);
				} else {
					vm.StackPop(lhs.resultType);
				}
				return false;
			}
			
			// The returned expression is folded, but the RETURN node itself reports non-constant
			// so it is still emitted.
			if (op == DraranorScript.Op.RETURN) {
				if (foldChildren) {
					lhs.PopFold(vm);
				} else {
					vm.StackPop(lhs.resultType);
				}
				return false;
			}
			
			// Both operand values sit on the stack in order, so running just this node's opcode
			// leaves the result where PopFold takes it. For 2 * 3, Eval pushes 2 and 3 and then
			// runs I_MUL.
			byte[] code = new byte[] {(byte)op};
			vm.Execute(code, null);
			return true;
		}
		
		/// <summary>
		/// Removes the value Eval left on the stack. A node that is already a literal just pops it;
		/// any other node becomes a literal holding that value and drops its operands.
		/// </summary>
		void PopFold(DraranorScript.VM vm)
		{
			if (op == DraranorScript.Op.NOP) {
				vm.StackPop(resultType);
			} else {
				lhs = null;
				rhs = null;
				op = DraranorScript.Op.NOP;
				
				if (resultType == DraranorScript.ValueType.Bool) {
					b = vm.stack.b[vm.spb--];
				} else if (resultType == DraranorScript.ValueType.Int) {
					i = vm.stack.i[vm.spi--];
				} else if (resultType == DraranorScript.ValueType.Float) {
					f = vm.stack.f[vm.spf--];
				} else if (resultType == DraranorScript.ValueType.String) {
					s = vm.stack.s[vm.sps--];
				}
			}
		}
		
		/// <summary>
		/// Emits in postfix order, operands before operator, so the VM finds operands on its
		/// stacks. Throws on a name missing from the symbol table or on assigning a value of a
		/// different type.
		/// </summary>
		public void EmitCode(Compiler compiler, CodeBuilder builder)
		{
			if (op == DraranorScript.Op.AST_SYMBOL) {
				Symbol sym;
				if (!compiler.symbols.TryGetValue(s, out sym)) {
					throw new System.Exception("Unresolved symbol: '" + s + "'");
				}
				// Re-reading the type from the symbol table is what FromSource relies on when it
				// decides whether to pop a statement's value.
				resultType = sym.type;
				// The load opcode is chosen by the variable's type, and its argument is the
				// variable's slot among variables of that type.
				builder.AddOpArg(CodeBuilder.Op4Type(DraranorScript.Op.B_LOAD, sym.type), sym.index);
			} else if (op == DraranorScript.Op.V_STORE) {
				// The value is emitted before the store so the store finds it on the stack.
				rhs.EmitCode(compiler, builder);
				Symbol sym;
				if (!compiler.symbols.TryGetValue(lhs.s, out sym)) {
					throw new System.Exception("Unresolved symbol: '" + lhs.s + "'");
				}
				if (sym.type != rhs.resultType) {
					throw new System.Exception(string.Format("Can't assign {0} to variable '{1}' of type {2}", rhs.resultType.ToString(), sym.name, sym.type.ToString()));
				}
				builder.AddOpArg(CodeBuilder.Op4Type(DraranorScript.Op.B_STORE, sym.type), sym.index);
				// resultType == void
			} else if (op != DraranorScript.Op.NOP) {
				lhs.EmitCode(compiler, builder);
				if (rhs != null) {
					rhs.EmitCode(compiler, builder);
				}
				builder.AddOp(op);
			} else {
				switch (resultType) {
				case DraranorScript.ValueType.Bool:
					builder.AddOp(b ? DraranorScript.Op.B_TRUE : DraranorScript.Op.B_FALSE);
					break;
				case DraranorScript.ValueType.Int:
					// Ints from 0 to 254 go inline as the one-byte argument of I_U8, e.g. 7.
					// Others, such as 300 or -1, are placed in the int pool, and I_CONST carries
					// the pool index.
					if (i >= 0 && i < 255) {
						builder.AddOpArg(DraranorScript.Op.I_U8, i);
					} else {
						builder.AddOpArg(DraranorScript.Op.I_CONST, builder.IntConst(i));
					}
					break;
				case DraranorScript.ValueType.Float:
					builder.AddOpArg(DraranorScript.Op.F_CONST, builder.FloatConst(f));
					break;
				case DraranorScript.ValueType.String:
					builder.AddOpArg(DraranorScript.Op.S_CONST, builder.StringConst(s));
					break;
				}
			}
		}
		
	};
	
	/// <summary>
	/// index is the slot among mutable variables of the same type, or -1 for a const.
	/// </summary>
	public class Symbol {
		public string name;
		public bool isConst; // else a mutable variable
		public DraranorScript.ValueType type;
		public int index;
		public AstNode ast; // only for consts
	}
	
	/// <summary>
	/// Collects opcode bytes plus int, float and string constant pools. Each pool and its lookup
	/// table are created on first use and stay null when a function needs none.
	/// </summary>
	public class CodeBuilder {
		public List<byte> op = new List<byte>();
		public List<int> iConst = null;
		public Dictionary<int, int> iLookup = null;
		public List<float> fConst = null;
		public Dictionary<float, int> fLookup = null;
		public List<string> sConst = null;
		public Dictionary<string, int> sLookup = null;
		
		public void AddOp(DraranorScript.Op opCode) {
			op.Add((byte)opCode);
		}
		
		/// <summary>
		/// The opcode takes one byte and the argument one more, and the byte cast keeps only the
		/// argument's low eight bits.
		/// </summary>
		public void AddOpArg(DraranorScript.Op opCode, int arg) {
			op.Add((byte)opCode);
			op.Add((byte)arg);
		}
		
		/// <summary>
		/// Typed variants of an op sit consecutively after the base op, ordered by type value from
		/// 1. Type value 1 gives baseOp itself, value 2 gives baseOp + 1, and so on.
		/// </summary>
		public static DraranorScript.Op Op4Type(DraranorScript.Op baseOp, DraranorScript.ValueType type) {
			return (DraranorScript.Op)((byte)baseOp + ((int)type - 1));
		}
		
		/// <summary>
		/// Returns the pool index for value, adding the value only the first time. On an empty
		/// pool, IntConst(5) returns 0, a later IntConst(9) returns 1, and IntConst(5) again
		/// returns 0.
		/// </summary>
		public int IntConst(int value) {
			int index = -1;
			if (iConst == null) {
				iConst = new List<int>();
				iLookup = new Dictionary<int, int>();
			}
			if (!iLookup.TryGetValue(value, out index))
			{
				index = iConst.Count;
				iLookup.Add(value, index);
				iConst.Add(value);
			}
			return index;
		}
		
		/// <summary>
		/// Works the same way as IntConst, with floats matched by the dictionary's equality.
		/// </summary>
		public int FloatConst(float value) {
			int index = -1;
			if (fConst == null) {
				fConst = new List<float>();
				fLookup = new Dictionary<float, int>();
			}
			if (!fLookup.TryGetValue(value, out index))
			{
				index = fConst.Count;
				fLookup.Add(value, index);
				fConst.Add(value);
			}
			return index;
		}
		
		public int StringConst(string value) {
			int index = -1;
			if (sConst == null) {
				sConst = new List<string>();
				sLookup = new Dictionary<string, int>();
			}
			if (!sLookup.TryGetValue(value, out index))
			{
				index = sConst.Count;
				sLookup.Add(value, index);
				sConst.Add(value);
			}
			return index;
		}
		
		/// <summary>
		/// Only non-empty pools are copied. consts is left unassigned when all pools are empty, and
		/// so is each array whose pool is empty.
		/// </summary>
		public DraranorScript.Function MakeFunction(DraranorScript.ValueType resultType) {
			DraranorScript.Function f = new DraranorScript.Function();
			f.resultType = resultType;
			f.op = op.ToArray();
			if (iConst != null && iConst.Count > 0 || fConst != null && fConst.Count > 0 || sConst != null && sConst.Count > 0) {
				f.consts = new DraranorScript.ValueSet();
				if (iConst != null && iConst.Count > 0) {
					f.consts.i = iConst.ToArray();
				}
				if (fConst != null && fConst.Count > 0) {
					f.consts.f = fConst.ToArray();
				}
				if (sConst != null && sConst.Count > 0) {
					f.consts.s = sConst.ToArray();
				}
			}
			return f;
		}
	};
	
	/// <summary>
	/// One instance compiles one source and owns the symbol table, the per-type variable counts and
	/// the token cursor tp.
	/// </summary>
	public class Compiler {
		/// <summary>
		/// The levels run from loosest to tightest, and ParseExpression compares their numeric
		/// values.
		/// </summary>
		public enum Precedence {
			None,
			Grouping, // ()
			Assignment, // =
			Or, // ||
			And, // &&
			Equality, // == != 
			Comparison, // > <
			AddSub, // + -
			MulDiv, // */
			Prefix, // - (negation), ! (boolean)
		};
	
		public Dictionary<string, Symbol> symbols = new Dictionary<string, Symbol>();
		/// <summary>
		/// Holds one counter per declarable type, indexed by type value minus 1. Each counter ends
		/// as the number of variables declared with that type.
		/// </summary>
		int[] localCounts = new int[7];

		public Symbol NewSymbol(DraranorScript.ValueType type, string name, AstNode constAst = null)
		{
			Symbol sym = new Symbol();
			sym.name = name;
			sym.type = type;
			sym.isConst = constAst != null;
			// Variables take the next free slot of their own type, so int a; int b; float c; gives
			// a 0, b 1 and c 0. Reusing a name throws from Dictionary.Add.
			sym.index = sym.isConst ? -1 : localCounts[(int)type - 1]++;
			sym.ast = constAst;
			symbols.Add(name, sym);
			return sym;
		}
		
		string[] token;
		int tp;

		/// <summary>
		/// Splits into numbers, identifiers, quoted strings kept with their quotes, two-character
		/// comparisons ending in '=', "&&" and "||", and single characters otherwise.
		/// </summary>
		static string[] Tokenize(string statement)
		{
			List<string> tok = new List<string>();
			statement = statement.Trim();
			
			// For example, x>=1.5&&s=="a b" yields x, >=, 1.5, &&, s, == and "a b".
			for (int s = 0; s < statement.Length; ) {
				int e = s + 1;
				if (char.IsDigit(statement, s)) {
					for (; e < statement.Length && char.IsDigit(statement, e);) {
						e++;
					}
					// A '.' right after the digits continues the number along with any digits
					// after it, so 12.50 stays one token.
					if (e < statement.Length && statement[e] == '.'){
						do {
							e++;
						} while (e < statement.Length && char.IsDigit(statement, e));
					}
				} else if (char.IsLetter(statement, s)) {
					for (; e < statement.Length && (char.IsLetterOrDigit(statement, e) || statement[e] == '_'); ) {
						e++;
					}
				} else if (statement[s] == '"') {
					for (; e < statement.Length && statement[e] != '"';) {
						e++;
					}
					if (e == statement.Length) {
						throw new System.Exception("mis-matched string quotes");
					}
					e++;
				} else if (e < statement.Length && (statement[s] == '&' || statement[s] == '|') && statement[e] == statement[s]) {
					e++;
				} else if (e < statement.Length && statement[e] == '=') {
					foreach (char otherSym in "<>=!") {
						if (statement[s] == otherSym) {
							e++;
							break;
						}
					}
				}

				string substr = statement.Substring(s, e - s);
				tok.Add(substr);
				s = e;
				
				// Skipping whitespace after each token keeps spaces out of every token except
				// quoted strings.
				for (; s < statement.Length && char.IsWhiteSpace(statement, s);) {
					s++;
				}
			}
			
			return tok.ToArray();
		}
		
		/// <summary>
		/// Precedence climbing. One operand is parsed first, then each binary operator that binds
		/// tighter than pcd is absorbed, its right side parsed at the operator's own level. Equal
		/// levels stop the inner call, so 1 - 2 - 3 groups as (1 - 2) - 3. tp is left on whatever
		/// token stopped the loop.
		/// </summary>
		AstNode ParseExpression(Precedence pcd)
		{
			// An operand is required at this point, and these four tokens only ever end an
			// expression.
			if (tp >= token.Length || token[tp] == ")" || token[tp] == "}" || token[tp] == "," || token[tp] == ";") {
				throw new System.Exception("Unexpected terminator (mismatched braces?)");
			}

			AstNode expr = null;
			
			if (token[tp] == "(") {
				tp++;
				expr = ParseExpression(Precedence.None);
				if (token[tp] != ")") {
					throw new System.Exception("Mismatched brackets");
				}
				tp++;
			} else if (token[tp][0] == '"') {
				// The token still has its quotes, so they are cut off here.
				expr = AstNode.String(token[tp].Substring(1, token[tp].Length-2));
				tp++;
			} else if (char.IsLetter(token[tp], 0)) {
				if (token[tp] == "true") {
					expr = AstNode.Bool(true);
				} else if (token[tp] == "false") {
					expr = AstNode.Bool(false);
				} else {
					Symbol sym;
					if (!symbols.TryGetValue(token[tp], out sym)) {
						throw new System.Exception("Reference error: " + token[tp] + " is not defined");
					}
					// The reference carries the declared type so operators can type-check during
					// parsing.
					expr = AstNode.SymbolRef(sym.type, sym.name);
				}
				tp++;
			} else if (char.IsDigit(token[tp], 0)) {
				if (token[tp].Contains(".")) {
					expr = AstNode.Float(float.Parse(token[tp], System.Globalization.CultureInfo.InvariantCulture));
				} else {
					expr = AstNode.Int(int.Parse(token[tp]));
				}
				tp++;
			} else if (token[tp] == "!") {
				tp++;
				// Prefix is the tightest level, so in -a * b only a is negated.
				AstNode subexpr = ParseExpression(Precedence.Prefix);
				if (subexpr.resultType != DraranorScript.ValueType.Bool) {
					throw new System.Exception("'!' operator used on " + subexpr.resultType);
				}
				expr = AstNode.Unary(DraranorScript.ValueType.Bool, DraranorScript.Op.B_NOT, subexpr);
			} else if (token[tp] == "-") {
				tp++;
				AstNode subexpr = ParseExpression(Precedence.Prefix);
				if (subexpr.resultType != DraranorScript.ValueType.Int && subexpr.resultType != DraranorScript.ValueType.Float) {
					throw new System.Exception("'-' operator used on " + subexpr.resultType);
				}
				DraranorScript.Op operation = subexpr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_NEG : DraranorScript.Op.F_NEG;
				expr = AstNode.Unary(subexpr.resultType, operation, subexpr);
			} else {
				throw new System.Exception("Unexpected token: " + token[tp]);
			}
			
			// Terminators are left in place for the caller to check.
			while (tp < token.Length && token[tp] != ")" && token[tp] != "}" && token[tp] != "," && token[tp] != ";") {
				DraranorScript.Op op = DraranorScript.Op.NOP;
				bool inv = false; // invert result once computed
				Precedence myPcd = Precedence.None;
				DraranorScript.ValueType type = DraranorScript.ValueType.Void;
				
				// && || == != > < + - * / =
				if (token[tp] == "&&") {
					op = DraranorScript.Op.B_AND;
					myPcd = Precedence.And;
					type = DraranorScript.ValueType.Bool;
				} else if (token[tp] == "||") {
					op = DraranorScript.Op.B_OR;
					myPcd = Precedence.Or;
					type = DraranorScript.ValueType.Bool;
				} else if (token[tp].Length == 2 && token[tp][1] == '=') {
					if (token[tp][0] == '=') {
						// The comparison op is picked from the left operand's type, and the right
						// side must match it.
						op = expr.resultType == DraranorScript.ValueType.String ? DraranorScript.Op.S_EQ :
							expr.resultType == DraranorScript.ValueType.Bool ? DraranorScript.Op.B_EQ :
							expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_EQ :
							DraranorScript.Op.F_EQ;
						myPcd = Precedence.Equality;
					} else if (token[tp][0] == '!') {
						op = expr.resultType == DraranorScript.ValueType.String ? DraranorScript.Op.S_EQ :
							expr.resultType == DraranorScript.ValueType.Bool ? DraranorScript.Op.B_EQ :
							expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_EQ :
							DraranorScript.Op.F_EQ;
						// != is built as the negation of ==.
						inv = true;
						myPcd = Precedence.Equality;
					} else if (token[tp][0] == '<') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						// a <= b is built as !(a > b): for 3 <= 5, I_GT gives false and B_NOT
						// turns it into true.
						op = expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_GT : DraranorScript.Op.F_GT;
						inv = true;
						myPcd = Precedence.Comparison;
					} else if (token[tp][0] == '>') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						// a >= b is built as !(a < b).
						op = expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_LT : DraranorScript.Op.F_LT;
						inv = true;
						myPcd = Precedence.Comparison;
					} else {
						throw new System.Exception("Unexpected token: " + token[tp]);
					}
					type = DraranorScript.ValueType.Bool;
				} else if (token[tp].Length == 1) {
					if (token[tp][0] == '=') {
						if (!expr.IsReference()) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						// Assignment returns before the precedence check. Its right side is parsed
						// at Assignment level, so in x = 1 + 2 the whole 1 + 2 becomes the value.
						op = DraranorScript.Op.V_STORE;
						myPcd = Precedence.Assignment; // right to left assoc, recurse a virtual expression
						type = DraranorScript.ValueType.Void; // hmm, the assignment statement's value is expected to be ignored, but should be representable somehow
						tp++;
						AstNode valueExpr = ParseExpression(myPcd);
						return AstNode.Binary(type, op, expr, valueExpr);
					} else if (token[tp][0] == '*') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						op = expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_MUL : DraranorScript.Op.F_MUL;
						myPcd = Precedence.MulDiv;
						type = expr.resultType;
					} else if (token[tp][0] == '/') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						op = expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_DIV : DraranorScript.Op.F_DIV;
						myPcd = Precedence.MulDiv;
						type = expr.resultType;
					} else if (token[tp][0] == '+') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float && expr.resultType != DraranorScript.ValueType.String) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						op = expr.resultType == DraranorScript.ValueType.String ? DraranorScript.Op.S_ADD :
							expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_ADD :
							DraranorScript.Op.F_ADD;
						myPcd = Precedence.AddSub;
						type = expr.resultType;
					} else if (token[tp][0] == '-') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						op = expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_SUB : DraranorScript.Op.F_SUB;
						myPcd = Precedence.AddSub;
						type = expr.resultType;
					} else if (token[tp][0] == '<' || token[tp][0] == '>') {
						if (expr.resultType != DraranorScript.ValueType.Int && expr.resultType != DraranorScript.ValueType.Float) {
							throw new System.Exception("Bad LHS type for operator: " + token[tp]);
						}
						op = token[tp][0] == '<'
							? (expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_LT : DraranorScript.Op.F_LT)
							: (expr.resultType == DraranorScript.ValueType.Int ? DraranorScript.Op.I_GT : DraranorScript.Op.F_GT);
						myPcd = Precedence.Comparison;
						type = DraranorScript.ValueType.Bool;
					} else {
						throw new System.Exception("Unexpected token: " + token[tp]);
					}
				} else {
					throw new System.Exception("Unexpected token: " + token[tp]);
				}
				
				// An operator at or below the caller's level belongs to an outer call, so this
				// call stops and leaves tp on it.
				if (myPcd <= pcd) {
					break;
				}
				
				string pop = token[tp];
				tp++;

				AstNode nextExpr = ParseExpression(myPcd);
				// There is no implicit conversion, so 1 + 2.0 throws here.
				if (expr.resultType != nextExpr.resultType) {
					throw new System.Exception(string.Format("Mismatched types to operator: {0} {1} {2}", expr.resultType, pop, nextExpr.resultType));
				}
				expr = AstNode.Binary(type, op, expr, nextExpr);
				
				// The negation wraps the finished comparison, so any later operator applies to the
				// negated result.
				if (inv) {
					expr = AstNode.Unary(DraranorScript.ValueType.Bool, DraranorScript.Op.B_NOT, expr);
				}
			}
			
			return expr;
		}
		
		/// <summary>
		/// Parses one statement, which must end in ';'. It is a declaration, a return or a plain
		/// expression; a declaration without an initializer returns null.
		/// </summary>
		AstNode ParseStatement()
		{
			if (tp >= token.Length) {
				throw new System.Exception("unexpected end of file");
			}

			AstNode expr = null;
						
			string[] basicTypes = new string[] {"bool", "int", "float", "string", "object", "array", "var"};
			int typeIndex = System.Array.FindIndex(basicTypes, delegate(string tok) { return tok == token[tp]; });
			if (typeIndex >= 0) {
				// The type words map to values 1 to 7 in list order, which are also the
				// localCounts slots plus one.
				DraranorScript.ValueType type = (DraranorScript.ValueType)(1 + typeIndex);

				tp++;
				// The name is registered before any initializer, so the store built from the
				// initializer can resolve it.
				NewSymbol(type, token[tp], null);
				
				// With an initializer, parsing restarts at the name, so int x = 5 becomes the
				// assignment x = 5. Without one, only the name is skipped.
				if (token[tp + 1] == "=") {
					expr = ParseExpression(Precedence.None);
				} else {
					tp++;
				}
			} else if (token[tp] == "return") {
				tp++;
				expr = ParseExpression(Precedence.None);
				// A Void result means FromSource never emits a pop after a return.
				expr = AstNode.Unary(DraranorScript.ValueType.Void, DraranorScript.Op.RETURN, expr);
			} else {
				expr = ParseExpression(Precedence.None);
			}
			
			if (tp >= token.Length || token[tp] != ";") {
				throw new System.Exception("Expected ';'");
			}
			tp++;
			
			return expr;
		}

		AstNode[] ParseStatementList(CodeBuilder builder)
		{
			List<AstNode> exprs = new List<AstNode>();
			// Parsing stops at a closing brace or at the end of the tokens, and declarations that
			// returned null are not kept.
			while (tp < token.Length && token[tp] != "}") {
				AstNode expr = ParseStatement();
				if (expr != null) {
					exprs.Add(expr);
				}
			}
			return exprs.ToArray();
		}
		
		/// <summary>
		/// Every statement is parsed before any is optimized or emitted. The value of each non-Void
		/// statement except the last is popped, so only the last statement can leave a value
		/// behind.
		/// </summary>
		public static DraranorScript.Function FromSource(string src)
		{
			Compiler compiler = new Compiler();
			CodeBuilder builder = new CodeBuilder();
			
			compiler.token = Tokenize(src);
			AstNode[] exprs = compiler.ParseStatementList(builder);
			for (int i = 0; i < exprs.Length; i++) {
				exprs[i].Optimize();
			}
			for (int i = 0; i < exprs.Length; i++) {
				exprs[i].EmitCode(compiler, builder);
				if (i < exprs.Length-1 && exprs[i].resultType != DraranorScript.ValueType.Void) {
					builder.AddOp(CodeBuilder.Op4Type(DraranorScript.Op.B_POP, exprs[i].resultType));
				}
			}
			// The function's result type is always String here. localCounts gives the number of
			// variables declared of each type.
			DraranorScript.Function function = builder.MakeFunction(DraranorScript.ValueType.String);
			function.localCounts = compiler.localCounts;
			return function;
		}
	}
}
