/*
 * Builds a static about screen and handles its buttons. Construct lays out four controls from
 * named config entries and adds each to ChildControls: a back button, a version caption, and two
 * buttons that open a browser. Construct then sets the localized title.
 */
using System.Windows.Forms;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
  public sealed class AboutScreen : BaseScreen, IScreen
  {
    #region Constructor
    public const string ABOUT_SCREEN_ID = "About";

    public AboutScreen(IForm _form, IBusinessLogicProvider _business) :base(_form, _business)
    {
    }
    #endregion Constructor

    #region IScreen Members

    public string ID
    {
      get { return ABOUT_SCREEN_ID; }
    }

    public void Construct(ScreenConfig _config, ControlBuilder _builder)
    {
      LabelButton exitBtn = _builder.CreateNavButton(_config.GetControlConfig("back"));
      exitBtn.Label = GetLocalizedString("back");
      exitBtn.OnClick += exitBtn_OnClick;
      this.ChildControls.Add(exitBtn);

      var captionLabel = _builder.CreateLabel(_config.GetControlConfig("row1"));
      captionLabel.Label = "moneyharp version 0.9";
      this.ChildControls.Add(captionLabel);

      // Despite its variable name, this button opens the fixed bug-report page through erep rather
      // than showing a version.
      LabelButton versionLabel = _builder.CreateNavButton(_config.GetControlConfig("row5"));
      versionLabel.Label = GetLocalizedString( "report error");
      versionLabel.OnClick += erep;
      this.ChildControls.Add(versionLabel);

      LabelButton langLabel = _builder.CreateNavButton(_config.GetControlConfig("row6"));
      // The label text is also the destination, because navSite opens whatever this label holds,
      // so editing the text changes where the click goes.
      langLabel.Label = "http://www.expense-tracker.example";
      langLabel.OnClick += navSite;
      this.ChildControls.Add(langLabel);

      // set screen's title
      SetTitle(this.GetLocalizedString("about"));
    }

    private void erep(IControl _sender)
    {
      ShowBrowser("http://www.expense-tracker.example/Home/BugReport");
    }

    public void Init()
    {
    }

    private void navSite(IControl _sender)
    {
      // The cast relies on this handler being attached only to a LabelButton, which is the row6
      // button in Construct.
      ShowBrowser(((LabelButton)_sender).Label);
    }

    private void exitBtn_OnClick(IControl _sender)
    {
      NavigateBack();
    }
    
    protected override void ScreenDispose()
    {
    }
    #endregion IScreen Members
  }
}
