/*
 * Builds Xamarin.Forms DataTemplates for list items, and each template's factory lambda creates a
 * fresh view tree every time content is made from it. Two templates have fixed layouts: a rounded
 * card with an image above caption and details, and a full-bleed image. The two table templates
 * read a pipe-separated spec of "kind:width" segments. A first pass turns the widths into grid
 * columns, and a second pass places one control per segment, bound to "extra" plus the segment's
 * 1-based position. The grid variant returns a bare Grid, and when a command is given but the spec
 * has no button, it makes the whole row tappable.
 */
using Plugin.Badge;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelroRel
{
	public class ListViewTemplates
	{
		/// <summary>
		/// Stacks image, caption and details top to bottom inside a clipped, rounded Frame, binding
		/// "icon", "caption", "captioncolor", "details" and "detailscolor" on each item.
		/// </summary>
		static public DataTemplate ListViewBoxTemplate(ControlItem ctl)
		{

			return new DataTemplate(() =>
			{
				var stackLayout = new StackLayout();
				var labelCaption = new Label();

				// The caption is forced bold only when Config.Font is the empty string; in every
				// case Common.SetFont runs afterwards.
				if (Config.Font == "")
					labelCaption.FontAttributes = FontAttributes.Bold;

				labelCaption.VerticalOptions = LayoutOptions.Start;
				labelCaption.Margin = new Thickness(10, 6, 10, 0);
				labelCaption.SetBinding(Label.TextProperty, "caption");
				labelCaption.SetBinding(Label.TextColorProperty, "captioncolor");
				Common.SetFont(labelCaption);

				var labelDetails = new Label { FontSize = 12 };
				labelDetails.VerticalOptions = LayoutOptions.StartAndExpand;
				labelDetails.Margin = new Thickness(10, 0, 10, 10);
				labelDetails.SetBinding(Label.TextProperty, "details");
				labelDetails.SetBinding(Label.TextColorProperty, "detailscolor");
				Common.SetFont(labelDetails);

				// FillAndExpand lets the image take the vertical space left over, while the
				// caption and details keep their Start and StartAndExpand placement below it.
				var imgImage = new ImageFit();
				imgImage.Margin = new Thickness(0, 0, 0, 6);
				imgImage.Aspect = Aspect.AspectFit;
				imgImage.SetBinding(Image.SourceProperty, "icon");
				imgImage.VerticalOptions = LayoutOptions.FillAndExpand;

				stackLayout.Children.Add(imgImage);
				stackLayout.Children.Add(labelCaption);
				stackLayout.Children.Add(labelDetails);

				var frameMain = new Frame { Content = stackLayout };
				frameMain.BorderColor = Color.Gray;
				frameMain.BackgroundColor = Color.White;
				frameMain.Margin = 8;
				frameMain.Padding = 0;
				frameMain.HasShadow = true;
				frameMain.CornerRadius = 8;
				// Clipping makes the children follow the 8-unit CornerRadius, so the image does
				// not poke out past the rounded corners.
				frameMain.IsClippedToBounds = true;
				frameMain.VerticalOptions = LayoutOptions.FillAndExpand;

				return new ViewCell { View = frameMain };
			});
		}
		static public DataTemplate ListViewImageTemplate(ControlItem ctl)
		{
			return new DataTemplate(() =>
			{
				var imgImage = new ImageFit();
				// With no ControlItem the margin is 0,0,0,6; otherwise "marginitem" is read from
				// ctl, with that same string passed as the default.
				imgImage.Margin = (ctl == null) ? new Thickness(0,0,0,6) : ctl.GetConfigThickness("marginitem", "0,0,0,6");
				imgImage.Aspect = Aspect.AspectFill;
				imgImage.SetBinding(Image.SourceProperty, "icon");
				imgImage.HorizontalOptions = LayoutOptions.FillAndExpand;
				imgImage.VerticalOptions = LayoutOptions.FillAndExpand;

				return new ViewCell { View = imgImage };
			});
		}
		/// <summary>
		/// The spec is segments joined by '|', each "kind:width", and the width is "*", "auto" or
		/// an integer in absolute units. For example, "image40:auto|label:*|button:80" gives three
		/// columns: a 40-high image bound to extra1, a label bound to extra2 and a button bound to
		/// extra3.
		/// </summary>
		static public DataTemplate ListViewTableTemplate(string value, ICommand command)
		{
			return new DataTemplate(() =>
			{
				// The split runs inside the lambda, so the spec is parsed again for every cell. A
				// segment without ':' throws IndexOutOfRangeException at x[1], and a width that is
				// not an integer throws FormatException.
				var list = value.Split('|');

				// If any segment starts with "label2", a second Auto row is added, and every other
				// control then spans both rows.
				var hasLabel2 = false;
				foreach (var item in list)
				{
					if (item.StartsWith("label2"))
						hasLabel2 = true;
				}
				var grid = new Grid();

				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				if (hasLabel2)
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				foreach (var item in list)
				{
					var x = item.Split(':');

					ColumnDefinition col;
					if (x[1] == "*")
						col = new ColumnDefinition { Width = GridLength.Star };
					else if (x[1] == "auto")
						col = new ColumnDefinition { Width = GridLength.Auto };
					else
						col = new ColumnDefinition { Width = new GridLength(Convert.ToInt32(x[1])) };

					grid.ColumnDefinitions.Add(col);

				}
				// i becomes the 1-based position of the segment: it picks column i-1 and the
				// binding path "extra"+i. A kind matching no branch still uses up a column and an
				// index but adds no child.
				var i = 0;
				foreach (var item in list)
				{
					var x = item.Split(':');
					i++;

					// This branch has to come before the StartsWith("label") test, because
					// "label2" also starts with "label". Its lower label always binds "extra5",
					// whatever the segment's position.
					if (x[0] == "label2")
					{
						var label = new Label();
						label.FontAttributes = FontAttributes.Bold;
						label.TextColor = Color.Black;
						label.VerticalOptions = LayoutOptions.Start;
						label.Margin = new Thickness(0, 6, 0, 0);
						label.SetBinding(Label.TextProperty, "extra" + i.ToString());
						Common.SetFont(label);
						grid.Children.Add(label, i - 1, 0);

						var label2 = new Label();
						label2.TextColor = Color.Black;
						label2.VerticalOptions = LayoutOptions.Start;
						label2.Margin = new Thickness(0, 0, 0, 0);
						label2.SetBinding(Label.TextProperty, "extra5");
						Common.SetFont(label2);
						grid.Children.Add(label2, i - 1, 1);
					}
					else if (x[0].StartsWith("label"))
					{
						var label = new Label();
						// Only the exact kind "labelbold" is bold; "label" or any other "label…"
						// prefix stays normal weight.
						label.FontAttributes = (x[0] == "labelbold" ? FontAttributes.Bold : FontAttributes.None);
						label.VerticalOptions = LayoutOptions.Start;
						label.Margin = new Thickness(0, 6, 0, 0);
						label.SetBinding(Label.TextProperty, "extra" + i.ToString());
						Common.SetFont(label);
						grid.Children.Add(label, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(label, 2);
					}
					else if (x[0].StartsWith("image"))
					{
						// A bare "image" asks for a height of 50, while "image32" asks for 32; a
						// suffix that is not a number throws FormatException.
						var h = (x[0].Length == 5 ? 50 : Convert.ToInt32(x[0].Substring(5)));
						var img = new Image();
						img.Margin = new Thickness(7, 6, 15, 6);
						img.Aspect = Aspect.AspectFit;
						img.HeightRequest = h;
						img.VerticalOptions = LayoutOptions.Start;
						img.SetBinding(Image.SourceProperty, "extra" + i.ToString());
						grid.Children.Add(img, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(img, 2);
					}
					else if (x[0] == "button")
					{
						// CommandParameter is bound to the item's "id", so the shared command gets
						// the clicked row's id. Visibility and colours also come from the item.
						var button = LayoutPage.GetButton("", null);
						button.HeightRequest = 5;
						button.SetBinding(Button.TextProperty, "extra" + i.ToString());
						button.SetBinding(Button.TextColorProperty, "captioncolor");
						button.SetBinding(Button.BackgroundColorProperty, "backgroundcolor");
						button.SetBinding(Button.IsVisibleProperty, "isvisible");
						button.SetBinding(Button.CommandParameterProperty, "id");
						button.Margin = new Thickness(10);
						button.Command = command;
						button.FontSize =  Device.GetNamedSize(NamedSize.Small, typeof(Button)); 
						grid.Children.Add(button, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(button, 2);
					}
					else if (x[0] == "date")
					{
						var dp = new DateFrame();
						dp.SetBinding(DateFrame.DateValueProperty, "extra" + i.ToString());
						grid.Children.Add(dp, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(dp, 2);
					}
					else if (x[0] == "badge")
					{
						// The badge binds the item's "badge" property rather than extraN, so
						// several badge segments would all show the same value.
						var badge = new Badge(20, 10, AppColors.BadgeColor);
						badge.SetBinding(Badge.TextProperty, "badge");
						grid.Children.Add(badge, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(badge, 2);
					}

				}
				return new ViewCell { View = grid };
			});
		}
		/// <summary>
		/// Follows ListViewTableTemplate, with these differences: label2 text keeps the default
		/// colour, buttons ask for height 20, the result is a Grid rather than a ViewCell, and a
		/// row-wide tap can be added.
		/// </summary>
		static public DataTemplate ListViewTableTemplateGrid(string value, ICommand command = null)
		{
			return new DataTemplate(() =>
			{
				var list = value.Split('|');

				var hasLabel2 = false;
				foreach (var item in list)
				{
					if (item.StartsWith("label2"))
						hasLabel2 = true;
				}

				var grid = new Grid();

				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				if (hasLabel2)
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				foreach (var item in list)
				{
					var x = item.Split(':');

					ColumnDefinition col;
					if (x[1] == "*")
						col = new ColumnDefinition { Width = GridLength.Star };
					else if (x[1] == "auto")
						col = new ColumnDefinition { Width = GridLength.Auto };
					else
						col = new ColumnDefinition { Width = new GridLength(Convert.ToInt32(x[1])) };

					grid.ColumnDefinitions.Add(col);

				}
				var i = 0;
				// The test needs the "button:" prefix with its colon, which matches the exact
				// "button" kind dispatched below.
				var hasButton = false;
				foreach (var item in list)
				{
					if (item.StartsWith("button:"))
						hasButton = true;
				}

				foreach (var item in list)
				{
					var x = item.Split(':');
					i++;

					if (x[0] == "label2")
					{
						var label = new Label();
						label.FontAttributes = FontAttributes.Bold;
						label.VerticalOptions = LayoutOptions.Start;
						label.Margin = new Thickness(0, 6, 0, 0);
						label.SetBinding(Label.TextProperty, "extra" + i.ToString());
						Common.SetFont(label);
						grid.Children.Add(label, i - 1, 0);

						var label2 = new Label();
						label2.VerticalOptions = LayoutOptions.Start;
						label2.Margin = new Thickness(0, 0, 0, 0);
						label2.SetBinding(Label.TextProperty, "extra5");
						Common.SetFont(label2);
						grid.Children.Add(label2, i - 1, 1);
					}
					else if (x[0].StartsWith("label"))
					{
						var label = new Label();
						label.FontAttributes = (x[0] == "labelbold" ? FontAttributes.Bold : FontAttributes.None);
						label.VerticalOptions = LayoutOptions.Start;
						label.Margin = new Thickness(0, 6, 0, 0);
						label.SetBinding(Label.TextProperty, "extra" + i.ToString());
						Common.SetFont(label);
						grid.Children.Add(label, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(label, 2);
					}
					else if (x[0].StartsWith("image"))
					{
						var h = (x[0].Length == 5 ? 50 : Convert.ToInt32(x[0].Substring(5)));
						var img = new Image();
						img.Margin = new Thickness(7, 6, 15, 6);
						img.Aspect = Aspect.AspectFit;
						img.HeightRequest = h;
						img.VerticalOptions = LayoutOptions.Start;
						img.SetBinding(Image.SourceProperty, "extra" + i.ToString());
						grid.Children.Add(img, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(img, 2);
					}
					else if (x[0] == "button")
					{
						var button = LayoutPage.GetButton("", null);
						button.HeightRequest = 20;
						button.SetBinding(Button.TextProperty, "extra" + i.ToString());
						button.SetBinding(Button.TextColorProperty, "captioncolor");
						button.SetBinding(Button.BackgroundColorProperty, "backgroundcolor");
						button.SetBinding(Button.IsVisibleProperty, "isvisible");
						button.SetBinding(Button.CommandParameterProperty, "id");
						button.Margin = new Thickness(10);
						button.Command = command;
						button.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
						grid.Children.Add(button, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(button, 2);
					}
					else if (x[0] == "date")
					{
						var dp = new DateFrame();
						dp.SetBinding(DateFrame.DateValueProperty, "extra" + i.ToString());
						grid.Children.Add(dp, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(dp, 2);
					}
					else if (x[0] == "badge")
					{
						var badge = new Badge(20, 10, AppColors.BadgeColor);
						badge.SetBinding(Badge.TextProperty, "badge");
						grid.Children.Add(badge, i - 1, 0);
						if (hasLabel2)
							Grid.SetRowSpan(badge, 2);
					}

				}
				// When there is no button and a command is supplied, a tap anywhere on the grid
				// runs the command with the item's "id" as parameter. If a button is present, the
				// command is reached only through the button.
				if (!hasButton && command != null)
				{
					var tg = new TapGestureRecognizer();
					tg.Command = command;
					tg.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
					grid.GestureRecognizers.Add(tg);

				}
				// Unlike the other three templates, this one yields a View, not a ViewCell.
				return grid;
			});
		}
	}
}
