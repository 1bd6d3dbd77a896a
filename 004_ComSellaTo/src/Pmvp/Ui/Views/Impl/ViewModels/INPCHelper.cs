/*
 * Reads a member name out of a lambda such as () => ViewModel.AllControlsEnabled, which gives
 * "AllControlsEnabled". This is used for property-changed names and comparisons. Both overloads
 * accept a plain member access or a member access wrapped in a Convert node. Any other body, such
 * as a method call, throws an Exception naming the node type found.
 */
using System;
using System.Linq.Expressions;
using Com.SellaTo.Utils;


namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels
{
	public static class INPCHelper
	{
		public static string GetPropertyName<T> (Expression<Func<T>> propertyExpression)
		{
			propertyExpression.ThrowIfNull ("propertyExpression");

			if (propertyExpression.Body.NodeType == ExpressionType.MemberAccess)
			{
				var memberExpression = (MemberExpression)propertyExpression.Body;
				return memberExpression.Member.Name;
			}
			// A Convert node appears when the member's value is cast or boxed to the lambda's
			// return type, for example an int property in a lambda returning object.
			if (propertyExpression.Body.NodeType == ExpressionType.Convert &&
				propertyExpression.Body is UnaryExpression && ((UnaryExpression)propertyExpression.Body).Operand.NodeType == ExpressionType.MemberAccess)
			{
				var memberExpression = (MemberExpression)((UnaryExpression)propertyExpression.Body).Operand;
				return memberExpression.Member.Name;
			}

			string msg = "Expected MemberAccess expression, got {0}".FormatWith (
				propertyExpression.Body.NodeType);
			throw new Exception (msg);
		}



		/// <summary>
		/// Same rules for a lambda over an instance, for example x =&gt; x.Count, where the boxing
		/// of Count to object adds the Convert node.
		/// </summary>
		public static string GetPropertyName<T> (Expression<Func<T, object>> propertyExpression)
		{
			propertyExpression.ThrowIfNull ("propertyExpression");

			if (propertyExpression.Body.NodeType == ExpressionType.MemberAccess)
			{
				var memberExpression = (MemberExpression)propertyExpression.Body;
				return memberExpression.Member.Name;
			}
			if (propertyExpression.Body.NodeType == ExpressionType.Convert &&
			    propertyExpression.Body is UnaryExpression && ((UnaryExpression)propertyExpression.Body).Operand.NodeType == ExpressionType.MemberAccess)
			{
				var memberExpression = (MemberExpression)((UnaryExpression)propertyExpression.Body).Operand;
				return memberExpression.Member.Name;
			}

			string msg = "Expected MemberAccess expression, got {0}".FormatWith (
				propertyExpression.Body.NodeType);
			throw new Exception (msg);
		}
	}
}
