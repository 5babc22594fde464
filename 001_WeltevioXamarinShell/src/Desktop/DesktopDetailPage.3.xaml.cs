using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace Weltevio.Xamarin.Shell.Desktop {
	public partial class DesktopDetailPage : ContentPage {
		sealed partial class o
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid { BackgroundColor = Color.Transparent };
				// Each template instance gets its own name scope, so the BtnMenuItemN and
				// LblMenuItemN names do not clash between instances.
				var nameScope = new NameScope();
				NameScope.SetNameScope (grid, nameScope);

				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
				// Each tile takes two rows: an image row that shares the leftover height with the
				// other image rows, and a fixed 70-unit row for its title underneath.
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (70) });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (70) });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (70) });

				var desktopDetail = FindByName ("DesktopDetail");
				var labelStyle = (Style)FindResource ("DesktopLabelStyle");

				// Tiles fill each row from the rightmost column to the leftmost.
				for (var index = 0; index < 9; index++)
					AddMenuItem (grid, nameScope, index + 1, index / 3 * 2, 2 - index % 3, desktopDetail, labelStyle);

				return grid;
			}

			/// <summary>
			/// Row is the tile's image row and its label goes in row + 1. For example, index 4
			/// gives Item5 at row 2, column 1, with its label in row 3.
			/// </summary>
			void AddMenuItem (Grid grid, INameScope nameScope, int number, int row, int column, object desktopDetail, Style labelStyle)
			{
				var item = "Item" + number;

				var image = new Image {
					Margin = new Thickness (15, 15, 15, 0),
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.EndAndExpand
				};
				nameScope.RegisterName ("BtnMenuItem" + number, image);
				if (image.StyleId == null)
					image.StyleId = "BtnMenuItem" + number;
				Grid.SetRow (image, row);
				Grid.SetColumn (image, column);
				image.SetBinding (Image.SourceProperty, new Binding (item + ".ImageName"));

				var tapGestureRecognizer = new TapGestureRecognizer ();
				// The command comes from the DesktopDetail element's BindingContext rather than
				// the tile's. The parameter is bound to the tile's own context, so a tap passes
				// that ItemN object.
				tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.MenuItemTappedCommand", source: desktopDetail));
				tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("." + item));
				image.GestureRecognizers.Add (tapGestureRecognizer);
				grid.Children.Add (image);

				var label = new Label ();
				nameScope.RegisterName ("LblMenuItem" + number, label);
				if (label.StyleId == null)
					label.StyleId = "LblMenuItem" + number;
				Grid.SetRow (label, row + 1);
				Grid.SetColumn (label, column);
				label.SetBinding (Label.TextProperty, new Binding (item + ".Title"));
				label.Style = labelStyle;
				grid.Children.Add (label);
			}

			object FindByName (string name)
			{
				// The first entry in parentValues whose name scope holds the name wins. If none
				// does, the result is null.
				foreach (var value in parentValues) {
					if (value is BindableObject bindable) {
						var scope = NameScope.GetNameScope (bindable);
						var found = scope?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				return null;
			}

			object FindResource (string key)
			{
				foreach (var value in parentValues) {
					if (value is VisualElement element && element.Resources.TryGetValue (key, out var resource))
						return resource;
				}
				// Application resources are searched only after every entry in parentValues. A
				// missing key returns null.
				if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var applicationResource))
					return applicationResource;
				return null;
			}
		}
	}
}
