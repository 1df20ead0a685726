/*
 * Collects layer view models and re-raises each item's client display name change as the
 * collection's own PropertyChanged, so a binding on the collection itself sees a layer being
 * renamed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalriTia.ViewModel
{
    public class JallenexLayerCollection : ObservableCollection<JallenexLayerViewModel>
    {
        protected override void InsertItem(int index, JallenexLayerViewModel item)
        {
            item.PropertyChanged += OnItemPropertyChanged;

            base.InsertItem(index, item);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JallenexLayerViewModel.ClientDisplayNamePropertyName)
            {
                OnPropertyChanged(e);
            }
        }
    }
}
