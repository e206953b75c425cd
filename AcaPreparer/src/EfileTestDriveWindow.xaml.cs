/*
 * Runs a modal test-drive dialog whose three page grids share one window, with Vm.Page deciding
 * which grid shows. ShowDialog(bool) creates the view model, picks the starting page and sets
 * DataContext. After that the handlers move Vm.Page: sending the test email goes to the e-file
 * confirmation, skipping goes to the non-e-file confirmation, and Finish closes the window.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AcaPreparer
{
  public partial class EfileTestDriveWindow : Window
  {
    public enum Page
    {
      EfileLogin,
      EfileConfirmation,
      NonEfileConfirmation
    }

    public class ViewModel : DependencyObject
    {
      public static readonly DependencyProperty PageProperty = DependencyProperty.Register("Page", typeof(Page), typeof(ViewModel));
      public static readonly DependencyProperty UsernameProperty = DependencyProperty.Register("Username", typeof(string), typeof(ViewModel));
      public static readonly DependencyProperty EmailProperty = DependencyProperty.Register("Email", typeof(string), typeof(ViewModel));

      public Page Page
      {
        get { return (Page)GetValue(PageProperty); }
        set { SetValue(PageProperty, value); }
      }

      public string Username
      {
        get { return (string)GetValue(UsernameProperty); }
        set { SetValue(UsernameProperty, value); }
      }

      public string Email
      {
        get { return (string)GetValue(EmailProperty); }
        set { SetValue(EmailProperty, value); }
      }
    }

    public ViewModel Vm { get; set; }

    public EfileTestDriveWindow()
    {
      InitializeComponent();

      SetWindowIcon.Run(this);

      HelpIntegration.HookUiHelp(this, true);

      // Each grid binds to Vm.Page relative to DataContext, with its own Page value as the
      // converter parameter. The bindings have no source until ShowDialog(bool) sets DataContext.
      EfileLoginPage.SetBinding(Grid.VisibilityProperty, new Binding("Vm.Page")
      {
        Converter = new ValueMatchToVisibilityConverter(),
        ConverterParameter = Page.EfileLogin
      });

      EfileConfirmationPage.SetBinding(Grid.VisibilityProperty, new Binding("Vm.Page")
      {
        Converter = new ValueMatchToVisibilityConverter(),
        ConverterParameter = Page.EfileConfirmation
      });

      NonEfileConfirmationPage.SetBinding(Grid.VisibilityProperty, new Binding("Vm.Page")
      {
        Converter = new ValueMatchToVisibilityConverter(),
        ConverterParameter = Page.NonEfileConfirmation
      });
    }

    /// <summary>
    /// Overloads Window.ShowDialog() and blocks until the window closes. Vm must be assigned before
    /// DataContext = this, because Vm raises no change notice and the bindings read it when the
    /// data context is set; later Page changes flow through the dependency property.
    /// </summary>
    public void ShowDialog(bool forEfile)
    {
      Vm = new ViewModel();

      if (forEfile)
      {
        Vm.Page = Page.EfileLogin;
      }
      else
      {
        Vm.Page = Page.NonEfileConfirmation;
        Title = "Test Drive Complete";
      }

      DataContext = this;
      ShowDialog();
    }

    private void SendEmailButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        validate();
        // validate() runs first, so a bad address throws before any service call. Dashes are
        // stripped from the EIN, so 12-3456789 is sent as 123456789. Any exception shows a message
        // box and leaves the current page in place.
        var service = new AcaPreparer.com.bratalin.soapregcode.SecureRegcodeServer();
        service.sendTestEmail("ATX000", BratalinSettings.ConfigIni.Ein.Replace("-", ""), PasswordTextbox.Password, Vm.Email);
        Vm.Page = Page.EfileConfirmation;
        Title = "Test Drive Complete";
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Send Email", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void validate()
    {
      try
      {
        var addr = new System.Net.Mail.MailAddress(Vm.Email);
        if (addr.Address != Vm.Email)
        {
          throw new Exception("Invalid email address");
        }
      }
      catch
      {
        throw new Exception("Invalid email address");
      }
    }

    private void SkipButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Vm.Page = Page.NonEfileConfirmation;
        Title = "Test Drive Complete";
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Skip eFile Demo", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Every Image wired to this handler needs a non-null Tag, or ToString throws.
      HelpIntegration.OpenIdUrl(((Image)sender).Tag.ToString());
    }
  }
}
