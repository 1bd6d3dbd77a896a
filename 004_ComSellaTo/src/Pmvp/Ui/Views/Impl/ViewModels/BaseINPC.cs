/*
 * Base for view models that raise PropertyChanged from a lambda naming the property, so renames
 * stay checked by the compiler.
 */
using System;
using System.ComponentModel;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels
{
	public abstract class BaseINPC: INotifyPropertyChanged
	{
		#region ================================================== methods =

		/// <summary>
		/// The empty delegate means the event is never null, so raising needs no check.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		private void RaisePropertyChanged (string property)
		{
			PropertyChanged (this, new PropertyChangedEventArgs (property));
		}
		#endregion methods



		/// <summary>
		/// For example, RaisePropertyChanged (() =&gt; AllControlsEnabled) raises the event with
		/// "AllControlsEnabled".
		/// </summary>
		protected void RaisePropertyChanged<T> (System.Linq.Expressions.Expression<Func<T>> propertyExpression)
		{
			RaisePropertyChanged (INPCHelper.GetPropertyName (propertyExpression));
		}


		#region ================================================== events =
		#endregion events

		#region ================================================== fields and properties =
		#endregion fields and properties
	}
}
