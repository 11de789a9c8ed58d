using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElmeTia.ViewModel
{
	public class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Sets <paramref name="storage"/> to <paramref name="value"/> and raises property changed for <paramref name="propertyName"/>.
		/// </summary>
		protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			// object.Equals compares reference types without their own Equals by reference. Equal
			// values raise nothing and return false.
			if (object.Equals(storage, value))
			{
				return false;
			}
			storage = value;
			// Raise the PropertyChanged event, passing the name of the property whose value has changed.
			this.RaisePropertyChangedEvent(propertyName);
			return true;
		}

		/// <summary>
		/// Raises the property changed event for this <see cref="IViewModel"/> instance.
		/// </summary>
		/// <param name="propertyName">Name of the property that is changing.</param>
		protected void RaisePropertyChangedEvent(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Forwards the property changed event for the <paramref name="sender"/>
		/// </summary>
		protected void PropogatePropertyChangedEvent(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChangedEvent(e.PropertyName);
		}

		/// <summary>
		/// Returns true if this <see cref="ObservableObject"/> has a property <paramref name="propertyName"/>.
		/// </summary>
		protected bool HasProperty(string propertyName)
		{
			// Looks up public properties by exact, case-sensitive name on the runtime type, so
			// properties of derived classes count.
			return GetType().GetProperty(propertyName) != null;
		}

		/// <summary>
		/// Automatically forwards model property changed events for all other properties onto the view.
		/// </summary>
		protected virtual void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only names this object also exposes are forwarded, e.g. a model "Name" change
			// reaches the view only if this class has a Name property.
			if (HasProperty(e.PropertyName))
			{
				RaisePropertyChangedEvent(e.PropertyName);
			}
		}
	}
}
