/*
 * Start window that sets its title, header and two button labels from SessionState.LanguageCode
 * and relabels them whenever the language changes. Its buttons hand over to the login or the
 * registration window.
 */
using System.Windows;
namespace Pen_Paper_Main
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Initial Sprache setzen
            ApplyLanguage(SessionState.LanguageCode);

            // Subscribing to the static event keeps this window reachable from SessionState until
            // the Unloaded handler removes the subscription.
            SessionState.LanguageChanged += OnLanguageChanged;
            // Event Handler später saubermachen (detach)
            Unloaded += (_, __) => SessionState.LanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// The event runs on whatever thread sets LanguageCode, so Dispatcher.Invoke moves the
        /// relabelling onto this window's UI thread.
        /// </summary>
        private void OnLanguageChanged(string code)
            => Dispatcher.Invoke(() => ApplyLanguage(code));

        private void ApplyLanguage(string code)
        {
            // Only the exact code "en-US" selects English, and every other value, null included,
            // gets the German texts.
            if (code == "en-US")
            {
                Title = "Pen and Paper Manager";
                TxtHeader.Text = "Pen and Paper Manager";
                TxtSub.Text = "Welcome to Pen and Paper!";
                BtnLogin.Content = "Sign in";
                BtnRegister.Content = "Register";
            }
            else
            {
                Title = "Pen and Paper Manager";
                TxtHeader.Text = "Pen and Paper Manager";
                TxtSub.Text = "Willkommen bei Pen and Paper!";
                BtnLogin.Content = "Anmelden";
                BtnRegister.Content = "Registrieren";
            }
        }
        private void OpenLogin_Click(object sender, RoutedEventArgs e)
        {
            var login = new Anmeldung();
            login.Show();
            // The new window is shown and made Application.Current.MainWindow before this one
            // closes, so an open main window exists throughout the switch.
            Application.Current.MainWindow = login;
            this.Close();
        }
        private void OpenRegister_Click(object sender, RoutedEventArgs e)
        {
            var register = new Registrieren();
            register.Show();
            Application.Current.MainWindow = register;
            this.Close();
        }
    }

}
