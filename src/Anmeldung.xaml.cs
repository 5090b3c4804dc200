/*
 * Sign-in window that posts the trimmed username and password as JSON to the users login endpoint.
 * On a reply with "ok" true, it stores user_id and username in SessionState, marks the session
 * logged in and replaces itself with the Lobby window. Its captions follow
 * SessionState.LanguageCode at construction and are re-applied whenever LanguageChanged fires,
 * until the window unloads.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows;
using static Pen_Paper_Main.SessionState;

namespace Pen_Paper_Main
{
    public partial class Anmeldung : Window
    {
        public Anmeldung()
        {
            InitializeComponent();
            ApplyLanguage(LanguageCode);
            LanguageChanged += OnLanguageChanged;
            // The handler is removed on Unloaded so the shared static event stops holding a
            // reference to this window once it leaves the screen.
            Unloaded += (_, __) => LanguageChanged -= OnLanguageChanged;
        }
        private void OnLanguageChanged(string code) =>
        Dispatcher.Invoke(() => ApplyLanguage(code));

        private void ApplyLanguage(string code)
        {
            // Only the exact code "en-US" selects English; any other value falls back to German.
            if (code == "en-US")
            {
                Title = "Sign in";
                TxtHeader.Text = "Welcome back";
                TxtSub.Text = "Sign in with your account.";
                LblUser.Text = "Username";
                LblPw.Text = "Password";
                BtnBack.Content = "Back";
                BtnLogin.Content = "Sign in";
            }
            else
            {
                Title = "Anmeldung";
                TxtHeader.Text = "Willkommen zurück";
                TxtSub.Text = "Melde dich mit deinem Account an.";
                LblUser.Text = "Benutzername";
                LblPw.Text = "Passwort";
                BtnBack.Content = "Zurück";
                BtnLogin.Content = "Anmelden";
            }
        }
        private void Navigate(Window next)
        {
            // The next window is shown and made MainWindow before this one closes, so when Close
            // runs the application already has another open main window.
            next.Show();
            Application.Current.MainWindow = next;
            this.Close(); // close login
        }
        private async void Anmelden_Click(object sender, RoutedEventArgs e)
        {
            var u = (BenutzernameInput.Text ?? "").Trim();
            var p = PasswortBox.Password ?? "";
            var en = LanguageCode == "en-US";

            // A whitespace-only username counts as empty because of the Trim above; the password
            // is not trimmed.
            if (u.Length == 0 || p.Length == 0)
            {
                MessageBox.Show(en ? "Please enter username and password." : "Bitte Benutzername und Passwort eingeben.");
                return;
            }

            try
            {
                var body = await Api.PostJsonAsync("users.php?action=login", new
                {
                    username = u,
                    password = p
                });

                // The inner try keeps replies that are not the expected JSON shape (unparsable
                // body, non-boolean "ok", missing or non-numeric user_id) apart from transport
                // failures, which reach the outer catch; for these replies the raw body is shown.
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    var root = doc.RootElement;

                    if (root.TryGetProperty("ok", out var okProp) && okProp.GetBoolean())
                    {
                        SessionState.UserId = root.GetProperty("user_id").GetInt32();
                        // A null username in the reply falls back to the name that was typed.
                        SessionState.Username = root.GetProperty("username").GetString() ?? u;
                        SessionState.IsLoggedIn = true;
                        Navigate(new Lobby());
                        return;
                    }

                    // An "error" property holding null yields the generic "Error"; no "error"
                    // property at all yields "Unknown error".
                    string err = root.TryGetProperty("error", out var eprop)
                        ? (eprop.GetString() ?? (en ? "Error" : "Fehler"))
                        : (en ? "Unknown error" : "Unbekannter Fehler");

                    MessageBox.Show((en ? "Login failed: " : "Login fehlgeschlagen: ") + err);
                }
                catch
                {
                    MessageBox.Show((en ? "Unexpected server response:\n" : "Unerwartete Server-Antwort:\n") + body);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show((en ? "Network/client error:\n" : "Netzwerk-/Clientfehler:\n") + ex.Message);
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Navigate(new MainWindow());
        }
    }
}
