/*
 * Builds a static information screen. Construct adds a back button that returns to the previous
 * screen, three fixed text labels, and one button that opens its own label text in a browser, then
 * sets the localized title. Init and ScreenDispose are empty, so the screen holds no state beyond
 * the child controls added in Construct.
 */
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class AboutScreen : BaseScreen, IScreen
	{
		public AboutScreen( IForm _form, IBusinessLogicProvider _business ) : base( _form, _business )
		{
		}

		public const string ABOUT_SCREEN_ID = "About";

		public string ID
		{
			get { return AboutScreen.ABOUT_SCREEN_ID; }
		}

		

		#region IScreen Members

		public void Construct( ScreenConfig _config,  ControlBuilder _builder )
		{
			LabelButton exit_btn = _builder.CreateNavButton( _config.GetControlConfig( "back" ) );
			exit_btn.Label = GetLocalizedString( "back" );
			exit_btn.OnClick += new OnControlEvent( exitBtn_OnClick );
			ChildControls.Add( exit_btn );

			StaticLabel row1 = _builder.CreateLabel( _config.GetControlConfig("row1") );
			row1.Label = "galsatro v1";
			ChildControls.Add( row1 );
			
			row1 = _builder.CreateLabel( _config.GetControlConfig("row2") );
			row1.Label = "Developed by John Smith";
			ChildControls.Add( row1 );

			row1 = _builder.CreateLabel( _config.GetControlConfig("row3") );
			row1.Label = "support@vendor.example";
			ChildControls.Add( row1 );


			LabelButton web_btn = _builder.CreateNavButton( _config.GetControlConfig("row6") );
			web_btn.Label = "http://www.vendor.example";
			web_btn.OnClick += new OnControlEvent( navSite );
			ChildControls.Add( web_btn );
			

			SetTitle( GetLocalizedString( "about" ) );

		}

		public void Init()
		{
		}

		/// <summary>
		/// The address opened is read back from the clicked button's Label, so the text shown on
		/// the button is also the target; changing one changes the other.
		/// </summary>
		private void navSite( IControl _sender )
		{
			ShowBrowser( ((LabelButton)_sender).Label );
		}

		private void exitBtn_OnClick( IControl _sender )
		{
			NavigateBack();
		}

		protected override void ScreenDispose()
		{
		}

		#endregion
	}
}
