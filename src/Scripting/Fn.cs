/*
 * Defines the state records and the vocabulary tables of a BASIC-style interpreter. Bounds, DefFn,
 * ForLoop and GosubReturn are mutable property bags with no behaviour of their own. They record
 * places in a program as interpreter, line, statement and token indices, alongside the values each
 * construct needs. Basic is a static catalogue of keyword, function, command, variable, operator
 * and symbol lists plus two fixed dialect flags. Every list getter builds a new list on each read,
 * so a caller can change what it receives without affecting later reads.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace DALSATIX.Scripting
{
    /// <summary>
    /// Holds Lower and Upper as shorts, so each ranges from -32,768 to 32,767. Both start at 0, and
    /// nothing here keeps Lower at or below Upper.
    /// </summary>
    internal class Bounds
    {
        private short _Lower;
        public short Lower
        {
            get
            {
                return _Lower;
            }

            set
            {
                _Lower = value;
            }
        }

        private short _Upper;
        public short Upper
        {
            get
            {
                return _Upper;
            }

            set
            {
                _Upper = value;
            }
        }

        public Bounds()
        {
        }
    }

    /// <summary>
    /// Describes a user-defined function: its name, its parameter names in order, and where its
    /// expression begins.
    /// </summary>
    internal class DefFn
    {
        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole list; the constructor gives a non-null empty one to start.
        /// </summary>
        private List<string> _Parameters;
        public List<string> Parameters
        {
            get
            {
                return _Parameters;
            }

            set
            {
                _Parameters = value;
            }
        }

        /// <summary>
        /// The three nullable indices together locate the start of the function's expression as
        /// line, statement and token. Null means a position has not been assigned.
        /// </summary>
        private int? _ExpressionLineIndex;
        public int? ExpressionLineIndex
        {
            get
            {
                return _ExpressionLineIndex;
            }

            set
            {
                _ExpressionLineIndex = value;
            }
        }

        private int? _ExpressionStatementIndex;
        public int? ExpressionStatementIndex
        {
            get
            {
                return _ExpressionStatementIndex;
            }

            set
            {
                _ExpressionStatementIndex = value;
            }
        }

        private int? _ExpressionTokenIndex;
        public int? ExpressionTokenIndex
        {
            get
            {
                return _ExpressionTokenIndex;
            }

            set
            {
                _ExpressionTokenIndex = value;
            }
        }

        private bool _IsParamArray;
        public bool IsParamArray
        {
            get
            {
                return _IsParamArray;
            }

            set
            {
                _IsParamArray = value;
            }
        }

        /// <summary>
        /// Nullable like the expression indices; it stays null until a caller sets it.
        /// </summary>
        private int? _OptionalOffset;
        public int? OptionalOffset
        {
            get
            {
                return _OptionalOffset;
            }

            set
            {
                _OptionalOffset = value;
            }
        }

        /// <summary>
        /// Parameters starts empty so callers can Add without a null check. Name and the nullable
        /// fields start null, and IsParamArray starts false.
        /// </summary>
        public DefFn()
        {
            Parameters = new List<string>();
        }
    }

    /// <summary>
    /// Records one FOR loop's control variable name, its end and step values, and a position as
    /// interpreter, statement and token indices.
    /// </summary>
    internal class ForLoop
    {
        private string _Identifier;
        public string Identifier
        {
            get
            {
                return _Identifier;
            }

            set
            {
                _Identifier = value;
            }
        }

        /// <summary>
        /// End and step are doubles, so fractional and negative steps such as -0.5 fit. With no
        /// constructor, every number starts at 0 and Identifier starts at null.
        /// </summary>
        private double _EndValue;
        public double EndValue
        {
            get
            {
                return _EndValue;
            }

            set
            {
                _EndValue = value;
            }
        }

        private double _StepValue;
        public double StepValue
        {
            get
            {
                return _StepValue;
            }

            set
            {
                _StepValue = value;
            }
        }

        /// <summary>
        /// Position fields use plain int, unlike DefFn's nullable ones, so an unset position reads
        /// as 0, which cannot be told apart from a real index 0.
        /// </summary>
        private int _InterpreterIndex;
        public int InterpreterIndex
        {
            get
            {
                return _InterpreterIndex;
            }

            set
            {
                _InterpreterIndex = value;
            }
        }

        private int _StatementIndex;
        public int StatementIndex
        {
            get
            {
                return _StatementIndex;
            }

            set
            {
                _StatementIndex = value;
            }
        }

        private int _TokenIndex;
        public int TokenIndex
        {
            get
            {
                return _TokenIndex;
            }

            set
            {
                _TokenIndex = value;
            }
        }
    }

    /// <summary>
    /// Holds the position a GOSUB returns to, the interpreter index of the GOSUB itself, and the
    /// FOR, WHILE and DO loop stack depths captured with them.
    /// </summary>
    internal class GosubReturn
    {
        private int _ReturnInterpreterIndex;
        public int ReturnInterpreterIndex
        {
            get
            {
                return _ReturnInterpreterIndex;
            }

            set
            {
                _ReturnInterpreterIndex = value;
            }
        }

        private int _ReturnStatementIndex;
        public int ReturnStatementIndex
        {
            get
            {
                return _ReturnStatementIndex;
            }

            set
            {
                _ReturnStatementIndex = value;
            }
        }

        private int _ReturnTokenIndex;
        public int ReturnTokenIndex
        {
            get
            {
                return _ReturnTokenIndex;
            }

            set
            {
                _ReturnTokenIndex = value;
            }
        }

        private int _GosubInterpreterIndex;
        public int GosubInterpreterIndex
        {
            get
            {
                return _GosubInterpreterIndex;
            }

            set
            {
                _GosubInterpreterIndex = value;
            }
        }

        /// <summary>
        /// The three depths are only stored here; the class itself neither reads nor enforces them.
        /// </summary>
        private int _ForLoopStackDepth;
        public int ForLoopStackDepth
        {
            get
            {
                return _ForLoopStackDepth;
            }

            set
            {
                _ForLoopStackDepth = value;
            }
        }

        private int _WhileLoopStackDepth;
        public int WhileLoopStackDepth
        {
            get
            {
                return _WhileLoopStackDepth;
            }

            set
            {
                _WhileLoopStackDepth = value;
            }
        }

        private int _DoLoopStackDepth;
        public int DoLoopStackDepth
        {
            get
            {
                return _DoLoopStackDepth;
            }

            set
            {
                _DoLoopStackDepth = value;
            }
        }
    }

    /// <summary>
    /// Static vocabulary with no instance state; every member is a getter.
    /// </summary>
    internal class Basic
    {
        /// <summary>
        /// Includes multi-word entries such as LINE INPUT and ON ERROR GOTO, and entries ending in
        /// '#', so an exact comparison against a single word never matches those.
        /// </summary>
        public static List<string> Keywords
        {
            get
            {
                // A fresh list per call: additions or removals by one caller are gone on the next
                // read.
                return new List<string>() {
                        "BEEP",
                        "CALL",
                        "CHAIN",
                        "CLOSE",
                        "CLS",
                        "COMMON",
                        "DATA",
                        "DEF",
                        "DEFINT",
                        "DEFSNG",
                        "DEFDBL",
                        "DEFSTR",
                        "DIM",
                        "END",
                        "ENVIRON",
                        "ERASE",
                        "ERROR",
                        "FIELD",
                        "FOR",
                        "TO",
                        "STEP",
                        "NEXT",
                        "GET",
                        "GOSUB",
                        "GOTO",
                        "IF",
                        "THEN",
                        "ELSE",
                        "INPUT",
                        "INPUT#",
                        "LET",
                        "LINE",
                        "LINE INPUT",
                        "LINE INPUT#",
                        "LOCK",
                        "LSET",
                        "RSET",
                        "ON",
                        "ON TIMER",
                        "ON ERROR GOTO",
                        "OPEN",
                        "OPTION",
                        "PRINT",
                        "PRINT USING",
                        "PRINT#",
                        "PRINT# USING",
                        "PUT",
                        "RANDOMIZE",
                        "READ",
                        "REM",
                        "RESTORE",
                        "RESUME",
                        "RETURN",
                        "SHELL",
                        "SOUND",
                        "STOP",
                        "SWAP",
                        "UNLOCK",
                        "WAIT",
                        "WHILE",
                        "WEND",
                        "WRITE"};
            }
        }

        /// <summary>
        /// Names keep their '$' suffix, so an exact comparison treats CHR$ and CHR as different
        /// words.
        /// </summary>
        public static List<string> Functions
        {
            get
            {
                return new List<string>() { "ABS", "ASC", "ATN", "CDBL", "CHR$", "CINT", "COS", "CSNG", "CVI", "CVS", "CVD", "ENVIRON$", "EOF", "EXP", "EXTERR", "FIX", "HEX$", "INPUT$", "INSTR", "INT", "LCASE$", "LEFT$", "LEN", "LOF", "LOG", "MID$", "MKI$", "MKS$", "MKD$", "OCT$", "PLAY", "RIGHT$", "RND", "SGN", "SIN", "SPACE$", "SPC", "SQR", "STR$", "STRING$", "TAB", "TAN", "TIMER", "UCASE$", "VAL", "LTRIM$", "RTRIM$" };
            }
        }

        /// <summary>
        /// Stored apart from Keywords but merged with them in ReservedWords.
        /// </summary>
        public static List<string> Commands
        {
            get
            {
                return new List<string>() { "CHDIR", "CLEAR", "CONT", "DELETE", "FILES", "KILL", "MERGE", "MKDIR", "NAME", "RENUM", "RESET", "RMDIR", "RUN", "TRON", "TROFF" };
            }
        }

        /// <summary>
        /// Some names appear both with and without '$', such as ERDEV and ERDEV$, as separate
        /// entries.
        /// </summary>
        public static List<string> Variables
        {
            get
            {
                return new List<string>() { "DATE$", "ERDEV", "ERDEV$", "ERR", "ERL", "INKEY$", "TIME$" };
            }
        }

        /// <summary>
        /// Word operators only; the character operators live in the char lists below.
        /// </summary>
        public static List<string> Operators
        {
            get
            {
                return new List<string>() { "NOT", "AND", "OR", "XOR", "EQV", "IMP", "MOD" };
            }
        }

        /// <summary>
        /// Single characters only. The two-character comparisons are in RelationalOperators, and
        /// the backslash appears only in ArithmaticOperators.
        /// </summary>
        public static List<char> Symbols
        {
            get
            {
                return new List<char>() { '+', '-', '*', '/', '^', '=', '(', ')', '<', '>', ',', ';', ':', '\'', '"' };
            }
        }

        public static List<char> GroupingOperators
        {
            get
            {
                return new List<char>() { '(', ')' };
            }
        }

        /// <summary>
        /// Contains the backslash alongside the four usual signs and '^'; all six are single
        /// characters.
        /// </summary>
        public static List<char> ArithmaticOperators
        {
            get
            {
                return new List<char>() { '+', '-', '*', '/', '\\', '^' };
            }
        }

        /// <summary>
        /// Lists both orders of each two-character comparison, &lt;= with =&lt; and &gt;= with
        /// =&gt;, so eight entries in all.
        /// </summary>
        public static List<string> RelationalOperators
        {
            get
            {
                return new List<string>() { "=", "<>", "<", "<=", ">", ">=", "=<", "=>" };
            }
        }

        /// <summary>
        /// Three numeric suffix characters; StringSuffix holds the lone '$'.
        /// </summary>
        public static List<char> NumericSuffix
        {
            get
            {
                return new List<char>() { '%', '!', '#' };
            }
        }

        public static List<char> StringSuffix
        {
            get
            {
                return new List<char>() { '$' };
            }
        }

        /// <summary>
        /// Concatenates Keywords, Functions, Commands, Variables and Operators in that order. Each
        /// getter is read once, so five fresh lists are built per read. Entries are appended as
        /// they are, with no deduplication, and the char lists are not included.
        /// </summary>
        public static List<string> ReservedWords
        {
            get
            {
                List<string> ReservedWords = new List<string>();
                foreach (string Keyword in Keywords)
                    ReservedWords.Add(Keyword);
                foreach (string Function in Functions)
                    ReservedWords.Add(Function);
                foreach (string Command in Commands)
                    ReservedWords.Add(Command);
                foreach (string Variable in Variables)
                    ReservedWords.Add(Variable);
                foreach (string Operator in Operators)
                    ReservedWords.Add(Operator);
                return ReservedWords;
            }
        }

        /// <summary>
        /// A constant false: whitespace is reported as significant on every read.
        /// </summary>
        public static bool IgnoreAllWhiteSpace
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A constant true: labels are reported as supported on every read.
        /// </summary>
        public static bool SupportsLabels
        {
            get
            {
                return true;
            }
        }
    }
}
