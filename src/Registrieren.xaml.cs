/*
 * Registration window that checks the username and the password entered twice, then posts them as
 * JSON to the register action through Api. It reads the "ok" and "error" fields of the reply. On
 * success it moves to the login window, and the back button returns to the start window. Labels
 * follow SessionState.LanguageCode and refresh when it changes.
 */
using System;
using System.Text.Json;
using System.Windows;

namespace Pen_Paper_Main
{
    public partial class Registrieren : Window
    {
        public Registrieren()
        {
            InitializeComponent();
            // Initial Sprache setzen
            ApplyLanguage(SessionState.LanguageCode);

            SessionState.LanguageChanged += OnLanguageChanged;
            // Event Handler später saubermachen (detach)
            Unloaded += (_, __) => SessionState.LanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// Marshals the relabelling onto the UI thread, since the language event fires on the
        /// thread that set the code.
        /// </summary>
        private void OnLanguageChanged(string code)
            => Dispatcher.Invoke(() => ApplyLanguage(code));

        private void ApplyLanguage(string code)
        {
            // Only "en-US" gives English texts, and any other code gives German.
            if (code == "en-US")
            {
                Title = "Register";
                TxtHeader.Text = "Create new account";
                TxtSub.Text = "Choose a username and a password.";
                LblUser.Text = "Username";
                LblPw.Text = "Password";
                LblPw2.Text = "Repeat password";
                BtnBack.Content = "Back";
                BtnRegister.Content = "Register";
            }
            else
            {
                Title = "Registrieren";
                TxtHeader.Text = "Neuen Account erstellen";
                TxtSub.Text = "Wähle einen Benutzernamen und ein Passwort.";
                LblUser.Text = "Benutzername";
                LblPw.Text = "Passwort";
                LblPw2.Text = "Passwort wiederholen";
                BtnBack.Content = "Zurück";
                BtnRegister.Content = "Registrieren";
            }
        }

        /// <summary>
        /// Shows the target first, makes it the application's main window and then closes this one.
        /// Back and a successful registration both go through here.
        /// </summary>
        private void Navigate(Window next)
        {
            next.Show();
            Application.Current.MainWindow = next;
            Close();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Navigate(new MainWindow());
        }

        private async void Registrieren_Click(object sender, RoutedEventArgs e)
        {
            // The username is trimmed, so a name made only of spaces counts as empty. Passwords
            // are taken unchanged, so spaces in them count.
            var u = (BenutzernameInput.Text ?? "").Trim();
            var p1 = PasswortBox.Password ?? "";
            var p2 = PasswortBoxConfirm.Password ?? "";

            if (u.Length == 0 || p1.Length == 0) { MessageBox.Show("Bitte Benutzername und Passwort eingeben."); return; }
            // The comparison is exact and case-sensitive. For example, "abc" and "abc " differ and
            // stop before any request is sent.
            if (p1 != p2) { MessageBox.Show("Passwörter stimmen nicht überein."); return; }

            try
            {
                // If the request itself fails, it throws into the outer catch, which shows only
                // the exception message.
                var body = await Api.PostJsonAsync("users.php?action=register", new { benutzername = u, passwort = p1 });

                // JSON robust prüfen
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    var root = doc.RootElement;
                    // A missing "ok" counts as failure. An "ok" that is not a JSON boolean makes
                    // GetBoolean throw, and the inner catch then shows the raw body as an
                    // unexpected reply.
                    if (root.TryGetProperty("ok", out var okProp) && okProp.GetBoolean())
                    {
                        MessageBox.Show("Registriert. Bitte melde dich jetzt an.");
                        Navigate(new Anmeldung());
                    }
                    else
                    {
                        // The server's "error" text is used when it is present. JSON null becomes
                        // "Fehler", and a missing field becomes "Unbekannter Fehler". A non-string
                        // value makes GetString throw into the inner catch.
                        var err = root.TryGetProperty("error", out var errProp) ? (errProp.GetString() ?? "Fehler") : "Unbekannter Fehler";
                        MessageBox.Show("Registrieren fehlgeschlagen: " + err);
                    }
                }
                catch
                {
                    // Reached when the body is not JSON or its fields have unexpected types, and
                    // the raw text is shown as it came.
                    MessageBox.Show("Unerwartete Server-Antwort:\n" + body);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Netzwerk-/Clientfehler:\n" + ex.Message);
            }
        }
    }
}
