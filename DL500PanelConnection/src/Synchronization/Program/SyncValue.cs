/*
 * Models typed expressions that the synchronization program evaluates at run time. Each node fixes
 * its SyncDataType when it is built, and Eval returns a boxed bool, int or string, or null,
 * reading its inputs through the SyncEvaluator it is given. Leaf nodes take a constant, a column
 * of the evaluator's data reader, a property or identifier of a panel response, a scalar query
 * result, a stored variable, the current panel identifier or the current record index. Relation,
 * ArithmeticFunction and LogicFunction combine the results of their children, so a whole condition
 * or computed value is a tree evaluated depth first, left child before right.
 */
namespace DL500.Panel.Connection.Synchronization.Program
{
    using System;
    using System.Collections;
    using System.Data.Common;
    using Ace;

    internal abstract class SyncValue
    {
        /// <summary>
        /// Fixed at construction; parent nodes read their children's DataType, as Relation does to
        /// choose a comparer.
        /// </summary>
        private readonly SyncDataType dataType;

        /// <summary>
        /// Implementations return a value matching DataType, or null; Variable, ArithmeticFunction
        /// and LogicFunction unbox their children's results directly, so the children they use must
        /// not yield null.
        /// </summary>
        internal abstract object Eval(SyncEvaluator evaluator);

        protected internal SyncValue(SyncDataType type)
        {
            this.dataType = type;
        }


        /// <summary>
        /// Panel, Index and Always each return one shared instance, because these nodes hold no
        /// state of their own.
        /// </summary>
        internal static SyncValue Panel
        {
            get
            {
                return StaticPanel.Instance;
            }
        }

        internal static SyncValue Index
        {
            get
            {
                return StaticIndex.Instance;
            }
        }

        internal static SyncValue Always
        {
            get
            {
                return StaticAlways.Instance;
            }
        }


        internal SyncDataType DataType
        {
            get { return this.dataType; }
        }

        /// <summary>
        /// Holds a literal whose constructor overload fixes the type: bool gives Bit, int gives Int
        /// and string gives Text.
        /// </summary>
        internal sealed class Const : SyncValue
        {
            private readonly object value;

            internal Const(bool value)
                : base(SyncDataType.Bit)
            {
                this.value = value;
            }

            internal Const(int value)
                : base(SyncDataType.Int)
            {
                this.value = value;
            }

            /// <summary>
            /// A null string is kept as it is, and Eval then returns null.
            /// </summary>
            internal Const(string value)
                : base(SyncDataType.Text)
            {
                this.value = value;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                return this.value;
            }
        }

        /// <summary>
        /// Reads one column of the current row of evaluator.DataReader and converts it according to
        /// DataType.
        /// </summary>
        internal sealed class Select : SyncValue
        {
            private readonly string column;

            /// <summary>
            /// With no column name, Eval reads the first column, ordinal 0.
            /// </summary>
            internal Select(SyncDataType type)
                : base(type)
            {
            }

            internal Select(SyncDataType type, string column)
                : base(type)
            {
                this.column = column;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                DbDataReader reader = evaluator.DataReader;

                int ordinal = 0;
                // Column text that parses as an integer is used as the ordinal itself, and any
                // other text is looked up by name: "2" reads ordinal 2, while "NAME" goes through
                // GetOrdinal.
                if ((this.column != null) && (!Int32.TryParse(this.column, out ordinal)))
                {
                    ordinal = reader.GetOrdinal(this.column);
                }

                // A database null becomes null whatever the DataType, before any typed getter is
                // tried.
                bool nullOrEmpty = reader.IsDBNull(ordinal);
                if (nullOrEmpty)
                {
                    return null;
                }

                switch (this.DataType)
                {
                    case SyncDataType.Bit:
                        try
                        {
                            return reader.GetBoolean(ordinal);
                        }
                        catch (InvalidCastException)
                        {
                            reader.GetInt32(ordinal);
                            // A Bit column stored as an integer is accepted when it holds 0 or 1;
                            // any other integer rethrows the InvalidCastException raised by
                            // GetBoolean.
                            switch (reader.GetInt32(ordinal))
                            {
                                case 0:
                                    return false;
                                case 1:
                                    return true;
                                default:
                                    throw;
                            }
                        }
                    case SyncDataType.Int:
                        return reader.GetInt32(ordinal);
                    case SyncDataType.Text:
                        return reader.GetString(ordinal);
                    // Data types not handled above yield null rather than throwing.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Evaluates, as Text, to the identifier of the response the evaluator holds for the given
        /// message.
        /// </summary>
        internal sealed class ResponseName : SyncValue
        {
            private readonly SyncMessage message;

            internal ResponseName(SyncMessage message)
                : base(SyncDataType.Text)
            {
                this.message = message;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                return evaluator.GetResponse(this.message).Info.Id;
            }
        }

        /// <summary>
        /// Reads a named property, at position 0, from the response the evaluator holds for the
        /// given message.
        /// </summary>
        internal sealed class Property : SyncValue
        {
            private readonly SyncMessage message;
            private readonly string property;
            private readonly Type valueType;

            internal Property(SyncDataType type, SyncMessage message, string property)
                : base(type)
            {
                this.message = message;
                this.property = property;
                // The CLR type requested from GetProperty follows the node's data type; for any
                // other data type the request passes null.
                switch (type)
                {
                    case SyncDataType.Bit:
                        this.valueType = typeof(bool);
                        break;
                    case SyncDataType.Int:
                        this.valueType = typeof(int);
                        break;
                    case SyncDataType.Text:
                        this.valueType = typeof(string);
                        break;
                    default:
                        this.valueType = null;
                        break;
                }
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                IMessage response = evaluator.GetResponse(this.message);
                response.GetPropertyStatus(this.property, 0);
                // Unsupported and Disabled properties evaluate to null rather than raising an
                // error, and any status outside the three handled ones throws
                // NotSupportedException.
                switch (response.GetPropertyStatus(this.property, 0))
                {
                    case PropertyStatus.Unsupported:
                    case PropertyStatus.Disabled:
                        return null;
                    case PropertyStatus.Enabled:
                        return response.GetProperty(this.property, 0, this.valueType);
                    default:
                        throw new NotSupportedException("The property status is unknown.");
                }
            }
        }

        /// <summary>
        /// Tests a response property with one of the static predicates below, or any delegate of
        /// the same shape, and yields a Bit.
        /// </summary>
        internal sealed class PropertyCondition : SyncValue
        {
            private readonly ConditionDelegate condition;
            private readonly SyncMessage message;
            private readonly string property;

            internal PropertyCondition(ConditionDelegate condition, SyncMessage message, string property)
                : base(SyncDataType.Bit)
            {
                this.condition = condition;
                this.message = message;
                this.property = property;
            }

            /// <summary>
            /// A property counts as unknown when GetPropertyStatus throws an exception of any type.
            /// </summary>
            internal static bool Unknown(IMessage response, string property)
            {
                try
                {
                    response.GetPropertyStatus(property, 0);
                    return false;
                }
                catch (Exception)
                {
                    return true;
                }
            }

            internal static bool Disabled(IMessage response, string property)
            {
                return response.GetPropertyStatus(property, 0) == PropertyStatus.Disabled;
            }

            internal static bool Enabled(IMessage response, string property)
            {
                return response.GetPropertyStatus(property, 0) == PropertyStatus.Enabled;
            }

            /// <summary>
            /// Null and NotNull ask GetProperty for the value with no requested type and test only
            /// whether the result is null.
            /// </summary>
            internal static bool Null(IMessage response, string property)
            {
                return (response.GetProperty(property, 0, null) == null);
            }

            internal static bool NotNull(IMessage response, string property)
            {
                return !(response.GetProperty(property, 0, null) == null);
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                IMessage response = evaluator.GetResponse(this.message);
                return this.condition(response, this.property);
            }

            internal delegate bool ConditionDelegate(IMessage response, string property);
        }

        /// <summary>
        /// Runs a SyncCommand and yields its single scalar result.
        /// </summary>
        internal sealed class Query : SyncValue
        {
            private readonly SyncCommand query;

            internal Query(SyncDataType type, SyncCommand query)
                : base(type)
            {
                this.query = query;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                // The evaluator supplies the prepared command and then binds the query's
                // parameters; the result of ExecuteScalar is returned as it is, without conversion
                // to DataType.
                DbCommand command = evaluator.PrepareCommand(this.query);
                evaluator.SetupCommand(command, this.query.Parameters);

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reads an element of a stored variable, taking its DataType from the variable.
        /// </summary>
        internal sealed class Variable : SyncValue
        {
            private readonly SyncVariable variable;
            private readonly SyncValue index;

            internal Variable(SyncVariable variable, SyncValue index)
                : base(variable.Type)
            {
                this.variable = variable;
                this.index = index;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                // The index node is evaluated first and unboxed to int, so it must yield an Int
                // value; with SyncValue.Index, for example, the offset passed to GetVariable is
                // the evaluator's current RecordIndex.
                int offset = (int)this.index.Eval(evaluator);
                return evaluator.GetVariable(this.variable, offset);
            }
        }

        /// <summary>
        /// Compares two child values and yields a Bit by passing the comparison result to a
        /// predicate such as Less or Same.
        /// </summary>
        internal sealed class Relation : SyncValue
        {
            private static readonly IComparer boolComparer = new BoolComparer();
            private static readonly IComparer intComparer = new IntComparer();
            private static readonly IComparer textComparer = new TextComparer();

            private readonly SyncValue left;
            private readonly SyncValue right;
            private readonly Predicate<int> relation;

            private readonly IComparer comparer;

            /// <summary>
            /// The comparer is chosen from the left operand's type alone, so both operands are
            /// expected to share that type; only a Bit, Int or Text left operand gets a comparer.
            /// </summary>
            internal Relation(SyncValue left, SyncValue right, Predicate<int> relation)
                : base(SyncDataType.Bit)
            {
                this.left = left;
                this.right = right;
                this.relation = relation;

                switch (left.DataType)
                {
                    case SyncDataType.Bit:
                        this.comparer = boolComparer;
                        break;
                    case SyncDataType.Int:
                        this.comparer = intComparer;
                        break;
                    case SyncDataType.Text:
                        this.comparer = textComparer;
                        break;
                    default:
                        break;
                }
            }

            internal static bool Less(int comparisonResult)
            {
                return (comparisonResult < 0);
            }

            internal static bool LessOrEqual(int comparisonResult)
            {
                return (comparisonResult <= 0);
            }

            internal static bool Greater(int comparisonResult)
            {
                return (comparisonResult > 0);
            }

            internal static bool GreaterOrEqual(int comparisonResult)
            {
                return (comparisonResult >= 0);
            }

            internal static bool Same(int comparisonResult)
            {
                return (comparisonResult == 0);
            }

            internal static bool Different(int comparisonResult)
            {
                return !(comparisonResult == 0);
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                // Left is evaluated before right. For example, left Const(3), right Const(5) and
                // Less give IntComparer 3 - 5 = -2, and Less(-2) is true.
                return this.relation(this.comparer.Compare(this.left.Eval(evaluator), this.right.Eval(evaluator)));
            }

            private class BoolComparer : IComparer
            {
                public int Compare(object x, object y)
                {
                    // Maps false to 0 and true to 1, so true compares greater than false.
                    return ((bool)x ? 1 : 0) - ((bool)y ? 1 : 0);
                }
            }

            private class IntComparer : IComparer
            {
                public int Compare(object x, object y)
                {
                    return (int)x - (int)y;
                }
            }

            private class TextComparer : IComparer
            {
                public int Compare(object x, object y)
                {
					// A null and an empty string count as equal here; every other pair uses
					// ordinal, case-sensitive comparison.
					if (string.IsNullOrEmpty((string)x) && string.IsNullOrEmpty((string)y))
                    {
                        return 0;
                    }
                    return StringComparer.Ordinal.Compare(x, y);
                }
            }
        }

        /// <summary>
        /// Combines two Int children with an operator such as Addition or Multiplication; both
        /// results are unboxed to int, so neither child may yield null.
        /// </summary>
        internal sealed class ArithmeticFunction : SyncValue
        {
            internal static int Addition(int left, int right)
            {
                return left + right;
            }

            internal static int Multiplication(int left, int right)
            {
                return left * right;
            }

            internal delegate int Operator(int left, int right);

            private readonly SyncValue left;
            private readonly SyncValue right;
            private readonly Operator operation;

            internal ArithmeticFunction(Operator operation, SyncValue left, SyncValue right)
                : base(SyncDataType.Int)
            {
                this.operation = operation;
                this.left = left;
                this.right = right;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                // Left is evaluated before right, which only matters when evaluating a child has
                // effects of its own.
                return this.operation((int)this.left.Eval(evaluator), (int)this.right.Eval(evaluator));
            }
        }

        /// <summary>
        /// Combines two Bit children with an operator such as And or Xor.
        /// </summary>
        internal sealed class LogicFunction : SyncValue
        {
            internal static bool Or(bool left, bool right)
            {
                return (left || right);
            }

            internal static bool And(bool left, bool right)
            {
                return (left && right);
            }

            internal static bool Xor(bool left, bool right)
            {
                return (left != right);
            }

            internal static bool NotOr(bool left, bool right)
            {
                return !(left || right);
            }

            internal static bool NotAnd(bool left, bool right)
            {
                return !(left && right);
            }

            internal static bool NotXor(bool left, bool right)
            {
                return (left == right);
            }

            internal delegate bool Operator(bool left, bool right);

            private readonly SyncValue left;
            private readonly SyncValue right;
            private readonly Operator operation;

            internal LogicFunction(Operator operation, SyncValue left, SyncValue right)
                : base(SyncDataType.Bit)
            {
                this.operation = operation;
                this.left = left;
                this.right = right;
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                // Both children are evaluated before the operator runs, so unlike C#'s && and ||
                // there is no short-circuit: the right child is evaluated even when the left one
                // already decides the result.
                return this.operation((bool)this.left.Eval(evaluator), (bool)this.right.Eval(evaluator));
            }
        }

        /// <summary>
        /// Yields the evaluator's PanelIdentifier as an Int, and can be reached only through
        /// SyncValue.Panel.
        /// </summary>
        private sealed class StaticPanel : SyncValue
        {
            private static readonly StaticPanel singleton = new StaticPanel();

            private StaticPanel()
                : base(SyncDataType.Int)
            {
            }

            internal static SyncValue Instance
            {
                get
                {
                    return singleton;
                }
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                return evaluator.PanelIdentifier;
            }
        }

        /// <summary>
        /// Yields the evaluator's RecordIndex as an Int, and can be reached only through
        /// SyncValue.Index.
        /// </summary>
        private sealed class StaticIndex : SyncValue
        {
            private static readonly StaticIndex singleton = new StaticIndex();

            private StaticIndex()
                : base(SyncDataType.Int)
            {
            }

            internal static SyncValue Instance
            {
                get
                {
                    return singleton;
                }
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                return evaluator.RecordIndex;
            }
        }

        /// <summary>
        /// Yields true on every evaluation, and can be reached only through SyncValue.Always.
        /// </summary>
        private sealed class StaticAlways : SyncValue
        {
            private static readonly StaticAlways singleton = new StaticAlways();

            private StaticAlways()
                : base(SyncDataType.Bit)
            {
            }

            internal static SyncValue Instance
            {
                get
                {
                    return singleton;
                }
            }

            internal override object Eval(SyncEvaluator evaluator)
            {
                return true;
            }
        }
    }
}
