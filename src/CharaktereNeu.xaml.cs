/*
 * Modal dialog that creates a character for the signed-in user. It copies Username and UserId from
 * SessionState when constructed, serves as its own binding source, and posts the trimmed character
 * name with both values to the create endpoint. A reply with "ok" true sets DialogResult to true
 * so the opener can reload. Any other reply, a transport error or an unreadable body keeps the
 * dialog open with a message.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows;
using static Pen_Paper_Main.SessionState;

namespace Pen_Paper_Main
{
    public partial class CharaktereNeu : Window
    {
        public string Username { get; }
        public int UserId { get; }

        public CharaktereNeu()
        {
            InitializeComponent();
            // The values are captured once, so a later change in SessionState does not reach this
            // open dialog.
            Username = SessionState.Username;
            UserId = SessionState.UserId;
            DataContext = this;
            Title = "Neuer Charakter – " + Username;
            ApplyLanguage(LanguageCode);
            LanguageChanged += OnLanguageChanged;
            Unloaded += (_, __) => LanguageChanged -= OnLanguageChanged;
        }
        private void OnLanguageChanged(string code) =>
            Dispatcher.Invoke(() => ApplyLanguage(code));

        private void ApplyLanguage(string code)
        {
            bool en = code == "en-US";
            Title = en ? "New character – " + Username : "Neuer Charakter – " + Username;
            RunUserLabel.Text = en ? "User: " : "Benutzer: ";
            LblCharName.Text = en ? "Character name" : "Charaktername";
            BtnSave.Content = en ? "Save" : "Speichern";
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            var name = TxtChar.Text.Trim();
            // The login check comes before the name check, so a signed-out user sees only the
            // sign-in prompt.
            if (!SessionState.IsLoggedIn)
            {
                MessageBox.Show("Bitte zuerst anmelden.");
                return;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("Charaktername fehlt.");
                return;
            }

            try
            {
                var body = await Api.PostJsonAsync(
                    Api.Base + "/characters.php?action=create",
                    new { user_id = UserId, username = Username, name = name }
                );
                using var doc = JsonDocument.Parse(body);
                var r = doc.RootElement;
                if (r.TryGetProperty("ok", out var okProp) && okProp.GetBoolean())
                {
                    DialogResult = true; Close();
                }
                else
                {
                    // The server message is read from "msg" first, then from "error"; a property
                    // holding null shows "Fehler: " with nothing after it.
                    var msg = r.TryGetProperty("msg", out var m) ? m.GetString()
                            : r.TryGetProperty("error", out var eProp) ? eProp.GetString()
                            : "Unbekannter Fehler";
                    MessageBox.Show("Fehler: " + msg);
                }
            }
            catch (HttpRequestException ex) { MessageBox.Show("Fehler beim Speichern:\n" + ex.Message); }
            catch { MessageBox.Show("Ungültige Antwort vom Server."); }
        }
    }
}
