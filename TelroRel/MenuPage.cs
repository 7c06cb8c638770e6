/*
 * Builds the side menu page and turns a JSON layout into visible menu entries. LoadMenu
 * deserializes the layout into App.layout, applies its colors and config, keeps the items that
 * MenuSichtbar accepts for the current App.token, and binds them to the list. Tapping an entry
 * passes its caption and action to App.masterMainPage.ExecuteCommand and then clears the
 * selection. The badge methods edit the items in place and rebind the list so the changes show.
 * Errors are sent to a webservice and shown as an alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TelroRel
{
	public class MenuPage: ContentPage
	{
		/// <summary>
		/// Null until LoadMenu runs, so LoadMenu must be called before either badge method.
		/// </summary>
		public List<MenuItem> menu;
		ListView listView;
		MenuItem selected;
		public MenuPage ()
		{
			try
			{
				this.Title = "Menü";
				this.BackgroundColor = AppColors.MenuBack;
				if (Common.iOS)
					this.IconImageSource = "hamburger.png";

				listView = new ListView
				{
					SeparatorVisibility = SeparatorVisibility.None,
					Margin = new Thickness(0),
					HasUnevenRows = true,
					ItemTemplate = new MenuTemplateSelector ()
				};
				listView.ItemSelected += (sender, e) =>
				{
					// The reset below raises the event again with null, which keeps the highlight.
					if (e.SelectedItem == null)
						return;
					if (selected != null)
						selected.selectedcolor = AppColors.MenuBack;

					selected = e.SelectedItem as MenuItem;
					if (selected != null)
					{
						// Entries with action "-" or "#" run nothing and stay unhighlighted.
						if (selected.action != "-" && selected.action != "#")
						{
							selected.selectedcolor = AppColors.MenuTextSelected;
							App.masterMainPage.ExecuteCommand (selected.caption, selected.action);
						}
						else
							selected.selectedcolor = AppColors.MenuBack;

						// Clearing the selection lets the same entry be tapped again.
						listView.SelectedItem = null;
					}
				};
			
				var stack = new StackLayout ();
				stack.Children.Add (listView);

				Content = stack;
		}
			catch (Exception ex)
			{
				Common.CallWebservice ("exeption:" + ex.Message + "\r\n" + ex.StackTrace);
				var interf = DependencyService.Get<ITelroRel> ();
				if (interf != null)
					interf.Alert ("Fehler", ex.Message);
				}
		}
		public bool LoadMenu(string json)
		{
			try
			{
				App.layout = Newtonsoft.Json.JsonConvert.DeserializeObject<Layout> (json);
				AppColors.Reset ();
			
				if (App.layout.colors != null)
				{
					foreach (KeyValItem i in App.layout.colors)
					{
						AppColors.Add (i.key.ToLower (), Color.FromHex (i.val));
					}
				}
				var interf = DependencyService.Get<ITelroRel> ();
				if (interf != null) 
					interf.SetStatusColor (AppColors.BarBack);

				if (App.layout.config != null)
					foreach (KeyValItem i in App.layout.config)
						Common.SetProperty (i.key, i.val);
				// Runs after the config loop, so auth.txt gets the value that was just loaded.
				Common.Write ("auth.txt", Common.GetProperty ("auth"));
			
				this.menu = new List<MenuItem> ();
				foreach (MenuItem item in App.layout.menu)
				{
					if (MenuSichtbar(item.sichtbar))
					{ 
						item.selectedcolor = AppColors.MenuBack;
						menu.Add (item);
					}
				}
				listView.ItemsSource = menu;

				listView.SelectedItem = null;
				listView.BackgroundColor = AppColors.MenuBack;
				selected = null;
				return true;
	}
			catch (Exception ex)
			{
				Common.CallWebservice ("exeption:" + ex.Message + "\r\n" + ex.StackTrace);
				var interf = DependencyService.Get<ITelroRel> ();
				if (interf != null) 
					interf.Alert ("Fehler", ex.Message);
				return false;
			}
		}
		/// <summary>
		/// An empty value always shows the item; with an empty token only "extern" items show,
		/// otherwise only "intern" ones, so a null token is treated like a set one.
		/// </summary>
		public static bool MenuSichtbar(string sichtbar)
		{
			if (String.IsNullOrEmpty(sichtbar))
				return true;

			if (App.token == "")
				return sichtbar == "extern";
			else
				return sichtbar == "intern";
		}
		public void RefreshMenuBadges(MainPage mainpage)
		{
			foreach (MenuItem item in menu)
			{
				// A null badge keeps the item's current badge.
				var badge = mainpage.GetBadge (item.action);
				if (badge != null)
					item.badge = badge;
			}
			// Setting null first forces the list to rebind the items edited in place.
			listView.ItemsSource = null;
			listView.ItemsSource = menu;
		}
		public void SetStartBadge(string badge)
		{
			foreach (MenuItem item in menu)
			{
				if (item.action == "start")
					item.badge = badge;
			}
			listView.ItemsSource = null;
			listView.ItemsSource = menu;
		}
	}
}
