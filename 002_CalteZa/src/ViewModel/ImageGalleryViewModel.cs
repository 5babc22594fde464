/*
 * Turns a list of file sources into anonymous gallery items, each with a path, its position and a
 * gray color, and tracks which item is current. A pan command steps the current index one place
 * forward or back within the item range, and bound views follow through the change notification.
 * The parameterless constructor leaves Items and the command null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using CalteZa.Models;


namespace CalteZa.ViewModel
{
    public class ImageGalleryViewModel : INotifyPropertyChanged
    {
        public ICommand PanPositionChangedCommand { get; }

        int _currentIndex = 0;

        public int CurrentIndex
        {
            set
            {
                _currentIndex = value;
                // Raises the notification on every set, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentIndex)));
            }
            get => _currentIndex;
        }

    
        public ObservableCollection<object> Items { get; }

        public ImageGalleryViewModel()
        {
        }

        public ImageGalleryViewModel(List<FileSource> imageUrls)
        {
            Items = new ObservableCollection<object>();

            int index = 0;
            foreach (FileSource imageUrl in imageUrls)
            {
                var item = new { Source = imageUrl.path, Index = index++, Color = Color.Gray };
                Items.Add(item);
            }

            PanPositionChangedCommand = new Command((v) =>
            {
                // The parameter must be a bool: true steps forward, false steps back. For example,
                // at index 0 with false, newIndex is -1 and the index stays 0.
                var newIndex = CurrentIndex + ((bool)v ? 1 : -1);
                if (newIndex >= 0 && newIndex < Items.Count)
                {
                    CurrentIndex = newIndex;
                }
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
