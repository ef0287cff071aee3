// Stand-in for the host interface of the AutoMate.ExpressionBuilder library: what the expression
// builder asks of the program that opens it.

namespace AutoMate.ExpressionBuilder
{
    /// <summary>
    /// The program that opens the expression builder.
    /// </summary>
    public interface IExpressionBuilderProvider
    {
        /// <summary>
        /// Gets the expressions the builder offers, as XML: ExpressionGroup elements holding
        /// Expression elements whose text is the expression.
        /// </summary>
        string GetExpressionBuilderXML();
    }
}
