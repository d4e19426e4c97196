/*
 * Supplies the shared skeleton for visitors that turn query expression trees into text. Every
 * Visit method throws by default, so a derived visitor handles only the expression kinds it
 * overrides, and any other kind fails at once instead of producing partial output. Derived
 * visitors write into the single Output buffer through the indented write helpers, which put two
 * spaces per IndentLevel before the text. IncreaseIndent and DecreaseIndent must be called in
 * matched pairs around nested blocks so that later lines return to the right depth. The buffer is
 * created once per instance and is never cleared here, so one instance accumulates everything it
 * visits.
 */
using System;
using System.Linq;
using System.Text;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Visitors;

/// <summary>
/// Base class for query expression visitors.
/// Provides implementation of the visitor pattern for query expressions.
/// </summary>
internal abstract class QueryExpressionVisitorBase : IQueryExpressionVisitor
{
	/// <summary>
	/// Gets or sets the current indent level for formatting.
	/// </summary>
	protected int IndentLevel
	{
		// Starts at zero. It changes through IncreaseIndent and DecreaseIndent, or directly
		// through the protected setter, and WriteIndent reads it on every indented write.
		get;
		set;
	}

	/// <summary>
	/// Writes text with the current indentation to the output StringBuilder.
	/// </summary>
	/// <param name="text">The text to write.</param>
	protected void WriteIndented(string text)
	{
		// Indentation is written before the text and no newline follows, so a caller can continue
		// the same line with plain Output.Append calls.
		WriteIndent();
		this.Output.Append(text);
	}

	/// <summary>
	/// Writes the current indentation to the output StringBuilder.
	/// </summary>
	private void WriteIndent()
	{
		// Emits two spaces per level, so IndentLevel 3 yields six spaces. A zero or negative level
		// writes nothing because the loop body never runs.
		for (int i = 0; i < IndentLevel; i++)
		{
			this.Output.Append("  ");
		}
	}

	/// <summary>
	/// Writes text with indentation and a newline to the output StringBuilder.
	/// </summary>
	/// <param name="text">The text to write.</param>
	protected void WriteIndentedLine(string text)
	{
		WriteIndented(text);
		// The parameterless StringBuilder.AppendLine appends Environment.NewLine, so the line
		// ending follows the host platform.
		this.Output.AppendLine();
	}

	/// <summary>
	/// Increases the indentation level by one.
	/// </summary>
	protected void IncreaseIndent()
	{
		// No upper bound is enforced. Each call must be balanced by a DecreaseIndent once the
		// nested block has been written.
		IndentLevel++;
	}

	/// <summary>
	/// Decreases the indentation level by one.
	/// </summary>
	protected void DecreaseIndent()
	{
		// No lower bound is enforced. The level may go below zero, and it then produces no
		// indentation until it climbs back above zero.
		IndentLevel--;
	}

	/// <summary>
	/// Visits a query collection expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The query collection expression to visit.</param>
	public virtual void VisitQueryCollection(QueryExpressionCollection expression)
	{
		// The message uses GetType().Name, so it names the runtime derived visitor rather than
		// this base class and shows which visitor lacks the override.
		throw new NotSupportedException(GetType().Name + " does not support visiting QueryExpressionCollection");
	}

	/// <summary>
	/// Visits a query expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The query expression to visit.</param>
	public virtual void VisitQuery(QueryExpression expression)
	{
		// This is the same default as the other Visit methods: an unsupported expression kind
		// throws NotSupportedException instead of being silently skipped.
		throw new NotSupportedException(GetType().Name + " does not support visiting QueryExpression");
	}

	/// <summary>
	/// Visits a field expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The field expression to visit.</param>
	public virtual void VisitField(FieldExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting FieldExpression");
	}

	/// <summary>
	/// Visits an autocomplete expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The autocomplete expression to visit.</param>
	public virtual void VisitAutocomplete(AutocompleteBlockExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting AutocompleteBlockExpression");
	}

	/// <summary>
	/// Visits an equality filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The equality filter expression to visit.</param>
	public virtual void VisitEquals(EqualityFilterExpression expression)
	{
		// Filter defaults such as this one only throw. Nothing in the base class walks child
		// expressions, so an override is responsible for any recursion it needs.
		throw new NotSupportedException(GetType().Name + " does not support visiting EqualityFilterExpression");
	}

	/// <summary>
	/// Visits a match filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The match filter expression to visit.</param>
	public virtual void VisitMatch(MatchFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting MatchFilterExpression");
	}

	/// <summary>
	/// Visits a not filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The not filter expression to visit.</param>
	public virtual void VisitNot(NotFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting NotFilterExpression");
	}

	/// <summary>
	/// Visits a comparison filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The comparison filter expression to visit.</param>
	public virtual void VisitComparison(ComparisonFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting ComparisonFilterExpression");
	}

	/// <summary>
	/// Visits a contains filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The contains filter expression to visit.</param>
	public virtual void VisitContains(ContainsFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting ContainsFilterExpression");
	}

	/// <summary>
	/// Visits an in filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The in filter expression to visit.</param>
	public virtual void VisitIn(InFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting InFilterExpression");
	}

	/// <summary>
	/// Visits a starts with filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The starts with filter expression to visit.</param>
	public virtual void VisitStartsWith(StartsWithFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting StartsWithFilterExpression");
	}

	/// <summary>
	/// Visits an ends with filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The ends with filter expression to visit.</param>
	public virtual void VisitEndsWith(EndsWithFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting EndsWithFilterExpression");
	}

	/// <summary>
	/// Visits a factor filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The factor filter expression to visit.</param>
	public virtual void VisitFactor(FactorFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting FactorFilterExpression");
	}

	/// <summary>
	/// Visits an 'and' relation expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The 'and' relation expression to visit.</param>
	public virtual void VisitAnd(AndExpression expression)
	{
		// And and Or relations are composite expressions. Because the base never descends into
		// them, a visitor that overrides these methods must visit their operands itself.
		throw new NotSupportedException(GetType().Name + " does not support visiting AndExpression");
	}

	/// <summary>
	/// Visits an 'or' relation expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The 'or' relation expression to visit.</param>
	public virtual void VisitOr(OrExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting OrExpression");
	}

	/// <summary>
	/// Visits a verbatim expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The verbatim expression to visit.</param>
	public virtual void VisitVerbatim(VerbatimExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting VerbatimExpression");
	}

	/// <summary>
	/// Visits a full-text search expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The full-text search expression to visit.</param>
	public virtual void VisitFullText(FullTextSearchExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting FullTextSearchExpression");
	}

	/// <summary>
	/// Visits a field search (_fulltext) expression.
	/// FieldSearchExpression is handled by the projection visitor and should not be visited by where clause visitors.
	/// </summary>
	/// <param name="expression">The field search expression to visit.</param>
	public virtual void VisitFieldSearch(FieldSearchExpression expression)
	{
		// Unlike the other defaults, this one throws InvalidOperationException with a fixed
		// message. Code that catches NotSupportedException to detect an unhandled kind will not
		// catch it. Visitors that do render field search, such as the WHERE clause visitor,
		// replace it.
		throw new InvalidOperationException("FieldSearchExpression should not be visited in this context");
	}

	/// <summary>
	/// Visits a decay filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The decay filter expression to visit.</param>
	public virtual void VisitDecay(DecayFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting DecayFilterExpression");
	}

	/// <summary>
	/// Visits a like filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The like filter expression to visit.</param>
	public virtual void VisitLike(LikeFilterExpression expression)
	{
		throw new NotSupportedException(GetType().Name + " does not support visiting LikeFilterExpression");
	}

	/// <summary>
	/// Visits an exist filter expression.
	/// Derived classes must override this method.
	/// </summary>
	/// <param name="expression">The exist filter expression to visit.</param>
	public virtual void VisitExist(ExistFilterExpression expression)
	{
		// Exist is the last expression kind with a default here. A new expression kind needs its
		// own virtual method that follows the same throwing pattern.
		throw new NotSupportedException(GetType().Name + " does not support visiting ExistFilterExpression");
	}

	/// <summary>
	/// Gets the buffer that accumulates the generated output.
	/// </summary>
	protected StringBuilder Output { get; } = new StringBuilder();
}
