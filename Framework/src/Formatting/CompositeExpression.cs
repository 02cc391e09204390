using System.Collections.Generic;

namespace Framework.Formatting
{
    /// <summary>
    /// Represents a composite expression that contains zero or more nested expressions.
    /// </summary>
    internal class CompositeExpression : Expression
    {
        #region Properties

        /// <summary>
        /// Gets the number of nested expressions contained in the <see cref="CompositeExpression"/>. This property is read-only.
        /// </summary>
        /// <value>The number of expressions contained in the <see cref="CompositeExpression"/>.</value>
        public int Count
        {
            get { return this.expressions.Count; }
        }

        /// <summary>
        /// Appends an expression to the composite expression.
        /// </summary>
        /// <param name="expression">The expression to append to the composite expression.</param>
        public void Add(Expression expression)
        {
            this.expressions.Add(expression);
        }

        /// <summary>
        /// Returns the nested expression located at the specified index.
        /// </summary>
        /// <param name="index">The zero based index of the expression to retrieve.</param>
        /// <returns>The expression at the specified index.</returns>
        public Expression this[int index]
        {
            get { return this.expressions[index]; }
        }

        /// <summary>
        /// Gets a collection containing all the nested expressions contained in the
        /// <see cref="CompositeExpression"/>. This property is read-only.
        /// </summary>
        public IEnumerable<Expression> Expressions
        {
            get { return this.expressions; }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Kept in insertion order, which is the order ProcessElement concatenates the nested
        /// results.
        /// </summary>
        private readonly List<Expression> expressions = new List<Expression>();
        #endregion
    }
}
