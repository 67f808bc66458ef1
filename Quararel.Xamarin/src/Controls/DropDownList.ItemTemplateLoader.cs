/*
 * Builds in code the item cell for the drop-down list. The cell's grid stacks a text label above a
 * description label, bound to each item's Text and DescriptionText. Both labels take their font
 * size, line limit and line-break mode from the element named "this". Names and static resources
 * are looked up through parentValues, and resources fall back to the application's resources.
 */
using System.Linq;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
	public partial class DropDownList : PrimaryControlBase {
		private sealed partial class ItemTemplateLoader {
			internal object LoadDataTemplate() {
				var root = FindReference("this");

				var cell = new ExtendedViewCell();
				cell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.FromRgba(241, 122, 0, 255));

				var grid = new Grid();
				grid.SetBinding(VisualElement.BackgroundColorProperty, "Color");
				grid.RowSpacing = 0d;
				// The first row sizes to the text label, and the description row takes the
				// remaining height.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

				var textLabel = new Label();
				textLabel.SetBinding(Label.TextProperty, "Text");
				textLabel.Style = (Style)FindStaticResource("DropDownListViewItemLabelStyle");
				textLabel.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: root));
				textLabel.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: root));
				textLabel.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: root));
				grid.Children.Add(textLabel);

				var descriptionLabel = new Label();
				Grid.SetRow(descriptionLabel, 1);
				descriptionLabel.SetBinding(Label.TextProperty, "DescriptionText");
				descriptionLabel.Style = (Style)FindStaticResource("DropDownListViewItemLabelStyle");
				descriptionLabel.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: root));
				descriptionLabel.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: root));
				descriptionLabel.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: root));
				grid.Children.Add(descriptionLabel);

				cell.View = grid;

				return cell;
			}

			private object FindReference(string name) {
				// Parents are checked in parentValues order, and the first name scope that knows
				// the name wins. Otherwise the result is null.
				foreach (var parent in parentValues.OfType<BindableObject>()) {
					var found = global::Xamarin.Forms.Internals.NameScope.GetNameScope(parent)?.FindByName(name);
					if (found != null)
						return found;
				}
				return null;
			}

			private object FindStaticResource(string key) {
				foreach (var parent in parentValues.OfType<VisualElement>()) {
					// The first parent whose own Resources contain the key supplies the value.
					if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
						return value;
				}
				object applicationValue = null;
				// If there is no current Application or the key is missing, applicationValue stays
				// null, so the Style cast gives a null style.
				Application.Current?.Resources?.TryGetValue(key, out applicationValue);
				return applicationValue;
			}
		}
	}
}
