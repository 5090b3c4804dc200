/*
 * Hub window that shows the signed-in user and opens the app's other windows. Labels follow
 * SessionState's language through the same change event, which is unsubscribed on Unloaded. The
 * character, campaign and campaign-list buttons require SessionState.IsLoggedIn, while dice and
 * settings open without it. Logout clears the session, opens the login window and closes the
 * lobby.
 */
using System.Windows;

namespace Pen_Paper_Main
{
    public partial class Lobby : Window
    {
        public Lobby()
        {
            InitializeComponent();
            Loaded += Lobby_Loaded;

            ApplyLanguage(SessionState.LanguageCode);
            SessionState.LanguageChanged += OnLanguageChanged;
            Unloaded += (_, __) => SessionState.LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(string code)
            => Dispatcher.Invoke(() => ApplyLanguage(code));

        private void ApplyLanguage(string code)
        {
            if (code == "en-US")
            {
                Title = "Lobby";
                // A signed-in user is shown as "name (#id)", built from the session.
                TxtBenutzer.Text = SessionState.IsLoggedIn ? $"{SessionState.Username} (#{SessionState.UserId})" : "Not signed in";
                BtnCharaktere.Content = "🧙 Characters";
                BtnKampagne.Content = "📂 Campaign";
                BtnKampagnen.Content = "📋 Campaigns";
                BtnWuerfeln.Content = "🎲 Roll";
                BtnSettings.Content = "⚙ Settings";
                BtnLogout.Content = "Logout";
            }
            else
            {
                Title = "Lobby";
                TxtBenutzer.Text = SessionState.IsLoggedIn ? $"{SessionState.Username} (#{SessionState.UserId})" : "Nicht angemeldet";
                BtnCharaktere.Content = "🧙 Charaktere";
                BtnKampagne.Content = "📂 Kampagne";
                BtnKampagnen.Content = "📋 Kampagnen";
                BtnWuerfeln.Content = "🎲 Würfeln";
                BtnSettings.Content = "⚙ Einstellungen";
                BtnLogout.Content = "Logout";
            }
        }
        /// <summary>
        /// Runs after the constructor's ApplyLanguage and rewrites the same label, so for a
        /// signed-out German session the label ends up as "Unbekannt".
        /// </summary>
        private void Lobby_Loaded(object sender, RoutedEventArgs e)
        {
            TxtBenutzer.Text = SessionState.IsLoggedIn
                ? $"{SessionState.Username} (#{SessionState.UserId})"
                : SessionState.LanguageCode == "en-US" ? "Not signed in" : "Unbekannt";
        }

        private void Charaktere_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionState.IsLoggedIn)
            {
                MessageBox.Show("Bitte zuerst anmelden.");
                return;
            }

            var win = new CharakterListe { Owner = this };
            win.Show();
        }

        private void Kampagne_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionState.IsLoggedIn)
            {
                MessageBox.Show("Bitte anmelden.");
                return;
            }
            // Opened modally with the session username as owner, so the lobby waits until the
            // campaign window closes.
            var details = new KampangenDetails(SessionState.Username)
            {
                Owner = this
            };
            details.ShowDialog();
        }

        private void Kampagnen_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionState.IsLoggedIn)
            {
                MessageBox.Show("Bitte zuerst anmelden.");
                return;
            }

            // Opened modeless with the lobby as owner, unlike the campaign details dialog.
            new Kampange { Owner = this }.Show();
        }

        private void Wuerfeln_Click(object sender, RoutedEventArgs e)
        {
            var win = new Würfel { Owner = this };
            win.ShowDialog();
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            // The session is cleared before the login window opens, so that window starts signed
            // out.
            SessionState.Clear();
            var login = new MainWindow();
            login.Show();
            Close();
        }

        private void Einstellungen_Click(object sender, RoutedEventArgs e)
        {
            // Opened without an Owner, so it is not tied to the lobby window.
            var win = new Einstellungen();
            win.Show();
        }
    }
}
